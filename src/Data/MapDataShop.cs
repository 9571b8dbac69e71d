/*
 * A map node that opens a shop; it adds no data and reports STORE.
 */
using UnityEngine;
using Worldmap;

namespace Data
{
    [CreateAssetMenu(fileName = "New Shop", menuName = "Scenarios/Shop")]
    public class MapDataShop : MapData
    {
        public override SceneType GetSceneType()
        {
            return SceneType.STORE;
        }
    }
}
