using System.Collections.Generic;
using ToolBox.Serialization;
using UnityEngine;
using Worldmap;

namespace Map
{
    /// <summary>
    /// The names of the map data left in one of the map controller's pools. Saved under the key
    /// plus the pool's suffix, which loads prepend again.
    /// </summary>
    public class RemainingNodesSaveData : SaveObjectData
    {
        public static readonly string REMAINING_NODES_SAVE_KEY = "RemainingNodes";

        [SerializeField] private string _suffix;
        [SerializeField] private List<string> _mapNameList;
        [SerializeField] private int _mapType;

        public override string Name => REMAINING_NODES_SAVE_KEY + _suffix;
        public List<string> MapNameList => _mapNameList;
        public MapDataType MapType => (MapDataType)_mapType;

        public RemainingNodesSaveData(string suffix, List<string> mapNames, MapDataType mapType)
            : base(true, DataSerializer.SaveType.RUN)
        {
            _suffix = suffix;
            _mapNameList = mapNames;
            _mapType = (int)mapType;
        }
    }
}
