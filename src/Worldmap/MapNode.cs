using DG.Tweening;
using Map;
using Data;
using Data.Scenarios;
using ToolBox.Serialization;
using UnityEngine;

namespace Worldmap
{
    /// <summary>
    /// A node of the map: its room type, its children, and the map data rolled for it. Saves find
    /// nodes by their GameObject name, so node names must be unique in the map scene.
    /// </summary>
    public class MapNode : MonoBehaviour
    {
        public MapNode[] ChildNodes = new MapNode[0];
        public MapNode secretTunnelConnection;
        [Tooltip("Fixed nodes keep their room type and data when the map is post-processed.")]
        public bool isFixedNode = false;
        public bool isFinalNode = false;
        public bool canBeMiniboss = true;
        [SerializeField] private RoomType _roomType = RoomType.BATTLE;
        [Tooltip("When set, the node's data is picked from these instead of the map controller's pools.")]
        public MapData[] potentialMapData = new MapData[0];
        public Sprite activeIcon;
        [Tooltip("Icons indexed by RoomType.")]
        [SerializeField] private Sprite[] _roomIcons = new Sprite[0];
        [Tooltip("One line to each child, in the order of ChildNodes.")]
        [SerializeField] private LineRenderer[] _childLines = new LineRenderer[0];

        private RoomState _state = RoomState.HIDDEN;

        /// <summary>
        /// Chance that GenerateRoomType picks an elite when the node may hold one.
        /// </summary>
        private const float MINIBOSS_CHANCE = 0.15f;
        /// <summary>
        /// Of the rest, the share of battles; the other rolls are unknown rooms.
        /// </summary>
        private const float BATTLE_CHANCE = 0.6f;

        public RoomType RoomType
        {
            get => _roomType;
            set => _roomType = value;
        }

        public MapData MapData { get; set; }
        public MapDataType MapDataType { get; set; }

        /// <summary>
        /// The last child is the right-hand path.
        /// </summary>
        public MapNode RightChild => ChildNodes[ChildNodes.Length - 1];

        public static Color GetColorForNodeType(RoomType type)
        {
            switch (type)
            {
                case RoomType.BATTLE: return new Color(0.85f, 0.3f, 0.25f);
                case RoomType.MINI_BOSS: return new Color(0.6f, 0.25f, 0.75f);
                case RoomType.BOSS: return new Color(0.55f, 0.05f, 0.05f);
                case RoomType.TREASURE: return new Color(0.95f, 0.8f, 0.2f);
                case RoomType.STORE: return new Color(0.3f, 0.8f, 0.35f);
                case RoomType.SCENARIO: return new Color(0.3f, 0.55f, 0.9f);
                case RoomType.PEG_MINIGAME: return new Color(0.25f, 0.8f, 0.8f);
                default: return Color.white;
            }
        }

        /// <summary>
        /// Shows the node in the given state. The node's own save is written only when save is set.
        /// </summary>
        public void SetActiveState(RoomState state, bool updateVisuals, bool save)
        {
            _state = state;
            if (updateVisuals)
            {
                var spriteRenderer = GetComponent<SpriteRenderer>();
                if (spriteRenderer != null)
                {
                    spriteRenderer.color = state == RoomState.TRAVERSED || state == RoomState.UNAVAILABLE
                        ? Color.gray
                        : Color.white;
                }
            }
            if (save)
            {
                SaveNode();
            }
        }

        /// <summary>
        /// Picks the node's data once: from its potential data when it has some, else from the map
        /// controller's pools. Data already rolled or loaded is kept.
        /// </summary>
        public void GenerateMapData()
        {
            if (MapData != null)
            {
                return;
            }
            if (potentialMapData.Length > 0)
            {
                MapData = potentialMapData[Random.Range(0, potentialMapData.Length)];
                MapDataType = TypeOfPotentialData(MapData);
                return;
            }
            MapController.instance.GenerateRandomMapData(this);
        }

        private MapDataType TypeOfPotentialData(MapData data)
        {
            switch (data)
            {
                case MapDataBattle _: return RoomType == RoomType.MINI_BOSS ? MapDataType.ELITE_BATTLE : MapDataType.RANDOM_BATTLE;
                case MapDataTreasure _: return MapDataType.TREASURE;
                case MapDataShop _: return MapDataType.STORE;
                case MapDataScenario _: return MapDataType.RANDOM_SCENARIO;
                case MapDataPegMinigame _: return MapDataType.PEG_MINIGAME;
                default: return MapDataType.NONE;
            }
        }

        /// <summary>
        /// Rolls a new room type for a node that is neither fixed nor final: an elite only when the
        /// node may hold one, else a battle or an unknown room.
        /// </summary>
        public void GenerateRoomType()
        {
            if (isFixedNode || isFinalNode)
            {
                return;
            }
            if (canBeMiniboss && Random.value < MINIBOSS_CHANCE)
            {
                RoomType = RoomType.MINI_BOSS;
            }
            else
            {
                RoomType = Random.value < BATTLE_CHANCE ? RoomType.BATTLE : RoomType.UNKNOWN;
            }
        }

        /// <summary>
        /// Shows the icon of the node's room type.
        /// </summary>
        public void GenerateIcon()
        {
            if ((int)RoomType < _roomIcons.Length && _roomIcons[(int)RoomType] != null)
            {
                activeIcon = _roomIcons[(int)RoomType];
            }
            var spriteRenderer = GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                spriteRenderer.sprite = activeIcon;
            }
        }

        /// <summary>
        /// Colours the line to the chosen child over the given time.
        /// </summary>
        public void AnimateNextLine(int childIndex, float time)
        {
            if (childIndex < 0 || childIndex >= _childLines.Length || _childLines[childIndex] == null)
            {
                return;
            }
            var line = _childLines[childIndex];
            Color from = line.startColor;
            Color to = GetColorForNodeType(ChildNodes[childIndex].RoomType);
            float progress = 0f;
            DOTween.To(() => progress, (float x) =>
            {
                progress = x;
                line.startColor = Color.Lerp(from, to, x);
                line.endColor = Color.Lerp(from, to, x);
            }, 1f, time);
        }

        /// <summary>
        /// The player has reached this node: the map controller loads its room.
        /// </summary>
        public void ActivateNode()
        {
            MapController.instance.ResolveNode(this);
        }

        public void SaveNode()
        {
            var data = new MapNodeSaveData(gameObject.name, RoomType, _state, MapData != null ? MapData.name : "", MapDataType);
            data.Save();
        }

        /// <summary>
        /// Restores the node's room type, state and data from the run save, if it was saved.
        /// </summary>
        public void LoadNode()
        {
            var data = (MapNodeSaveData)DataSerializer.Load<SaveObjectData>(MapNodeSaveData.KEY + gameObject.name, DataSerializer.SaveType.RUN);
            if (data == null)
            {
                return;
            }
            RoomType = data.RoomType;
            SetActiveState(data.State, true, false);
            if (!string.IsNullOrEmpty(data.MapDataName))
            {
                MapDataType = data.MapDataType;
                MapData = System.Array.Find(potentialMapData, x => x.name == data.MapDataName)
                          ?? MapController.instance.GetMapDataByName(data.MapDataName, data.MapDataType);
            }
            GenerateIcon();
        }

        private class MapNodeSaveData : SaveObjectData
        {
            public static readonly string KEY = "MapNode";

            [SerializeField] private string _nodeName;
            [SerializeField] private int _roomType;
            [SerializeField] private int _state;
            [SerializeField] private string _mapDataName;
            [SerializeField] private int _mapDataType;

            public override string Name => KEY + _nodeName;
            public RoomType RoomType => (RoomType)_roomType;
            public RoomState State => (RoomState)_state;
            public string MapDataName => _mapDataName;
            public MapDataType MapDataType => (MapDataType)_mapDataType;

            public MapNodeSaveData(string nodeName, RoomType roomType, RoomState state, string mapDataName, MapDataType mapDataType)
                : base(true, DataSerializer.SaveType.RUN)
            {
                _nodeName = nodeName;
                _roomType = (int)roomType;
                _state = (int)state;
                _mapDataName = mapDataName;
                _mapDataType = (int)mapDataType;
            }
        }
    }
}
