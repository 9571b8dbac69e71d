using UnityEngine;
using Worldmap;

namespace Data
{
    [CreateAssetMenu(fileName = "New Treasure", menuName = "Scenarios/Treasure")]
    public class MapDataTreasure : MapData
    {
        /// <summary>
        /// Chance, from 0 to 1, that the chest offers a rare relic.
        /// </summary>
        public float rareChance = 0.25f;
        public GameObject[] scenarioDoodads;

        public override SceneType GetSceneType()
        {
            return SceneType.TREASURE;
        }
    }
}
