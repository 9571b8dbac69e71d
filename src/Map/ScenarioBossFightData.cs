using System.Collections.Generic;
using Data;
using UnityEngine;

namespace Map
{
    /// <summary>
    /// The boss battles a scenario may start; kept beside the map controller.
    /// </summary>
    public class ScenarioBossFightData : MonoBehaviour
    {
        public List<MapDataBattle> availableBossFights = new List<MapDataBattle>();
    }
}
