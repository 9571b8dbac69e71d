/*
 * Keeps a snapshot of the map controller's run state as a save object with the RUN save type. The
 * constructor copies twelve values into private serialized fields, and read-only properties expose
 * them, so an instance cannot change after it is built. Name returns one fixed key for every
 * instance.
 */
using ToolBox.Serialization;
using UnityEngine;

namespace Map
{
    /// <summary>
    /// The map controller's run state: where the player stands on the map and the run's counters.
    /// </summary>
    public class MapControllerSaveData : SaveObjectData
    {
        /// <summary>
        /// Every instance returns this same key as its Name. RemainingNodesSaveData instead appends
        /// a suffix so that several of its records can exist side by side.
        /// </summary>
        public static readonly string MAP_CONTROLLER_SAVE_KEY = "MapController";
        /// <summary>
        /// Saved as the previous node's name before the first node is resolved.
        /// </summary>
        public static readonly string STARTING_NODE = "StartingNode";

        /// <summary>
        /// The fields are private and assigned only in the constructor. SerializeField marks them
        /// for serialization all the same.
        /// </summary>
        [SerializeField] private string _sceneName;
        [SerializeField] private string _previousNodeName;
        [SerializeField] private int _chosenNextNodeIndex;
        [SerializeField] private int _backgroundIndex;
        [SerializeField] private int _currentRoomCount;
        [SerializeField] private int _bombChestsOpened;
        [SerializeField] private int _numEasyBattles;
        [SerializeField] private bool _achievementsOn;
        [SerializeField] private int _floorCount;
        [SerializeField] private int _goldAmount;
        [SerializeField] private int _totalFloorCount;
        [SerializeField] private int _shopOrbRemovedCount;

        /// <summary>
        /// Returns the constant key rather than anything held in the instance.
        /// </summary>
        public override string Name => MAP_CONTROLLER_SAVE_KEY;
        public string SceneName => _sceneName;
        public string PreviousNodeName => _previousNodeName;
        public int ChosenNextNodeIndex => _chosenNextNodeIndex;
        public int BackgroundIndex => _backgroundIndex;
        public int CurrentRoomCount => _currentRoomCount;
        public int BombChestsOpened => _bombChestsOpened;
        public int NumEasyBattles => _numEasyBattles;
        public bool AchievementsOn => _achievementsOn;
        public int FloorCount => _floorCount;
        public int GoldAmount => _goldAmount;
        public int TotalFloorCount => _totalFloorCount;
        public int ShopOrbRemovedCount => _shopOrbRemovedCount;

        /// <summary>
        /// The arguments follow the field order. Nine of them are ints in a row, so swapping two of
        /// those still compiles but files the values under the wrong properties. Check the order at
        /// every call site when adding a field.
        /// </summary>
        public MapControllerSaveData(string sceneName, string previousNodeName, int chosenNextNodeIndex,
            int backgroundIndex, int currentRoomCount, int bombChestsOpened, int numEasyBattles, bool achievementsOn,
            int floorCount, int goldAmount, int totalFloorCount, int shopOrbRemovedCount)
            : base(true, DataSerializer.SaveType.RUN)
        {
            _sceneName = sceneName;
            _previousNodeName = previousNodeName;
            _chosenNextNodeIndex = chosenNextNodeIndex;
            _backgroundIndex = backgroundIndex;
            _currentRoomCount = currentRoomCount;
            _bombChestsOpened = bombChestsOpened;
            _numEasyBattles = numEasyBattles;
            _achievementsOn = achievementsOn;
            _floorCount = floorCount;
            _goldAmount = goldAmount;
            _totalFloorCount = totalFloorCount;
            _shopOrbRemovedCount = shopOrbRemovedCount;
        }
    }
}
