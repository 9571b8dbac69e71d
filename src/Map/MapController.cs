/*
 * Runs the map scene of a run. A single instance persists across scene loads and either builds
 * fresh map state or restores it from the run save. It then walks the player token to the next
 * node, using a fade, a camera pan and a walk that each start the next step when they complete. It
 * also picks map data for each node from pools of battles and scenarios, and loads the matching
 * scene. Start or OnSceneLoaded begin the chain IntroFade, IntroCameraPan, PrePanWait on the first
 * load only, PostFadeInit, StartGoblinWalk and WalkFinished; a selected node comes back through
 * ResolveNode and NodeSelected to LoadSceneFromMapData. StaticGameData fields carry the chosen
 * node index, the data to load and the scene overrides between scenes, and SaveData writes the run
 * whenever SaveManager asks for a save.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using ToolBox.Serialization;
using Battle;
using Cruciball;
using Data;
using Data.Scenarios;
using DG.Tweening;
using Peglin.Achievements;
using Relics;
using Saving;
using Peglin.ClassSystem;
using Scenarios;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Worldmap;
using Random = UnityEngine.Random;
using Map.BackgroundScrollers;

namespace Map {
  public class MapController : MonoBehaviour {
    
    public int Act = 1;

    /// <summary>
    /// Translated once in Awake into _mapName; NodeSelected translates it again each time a node is
    /// chosen.
    /// </summary>
    public string mapNameLocKey = "";
    
    [Header("SceneNames")]
    public string battleSceneName = "Battle";

    public string textScenarioName = "TextScenario"; 
    
    public string treasureScenarioName = "Treasure";
    
    public string pegMinigameScenarioName = "PegMinigame";

    public string shopScenarioName = "ShopScenario";

    /// <summary>
    /// ProceedAfterBattle treats the default value, FINAL_WIN_SCENE_INDEX, as a won game and
    /// deletes the run save before loading it.
    /// </summary>
    [Tooltip("Build index loaded after this act's boss is beaten: the next act's map, or the final win scene.")]
    public int nextSceneIndexAfterBoss = FINAL_WIN_SCENE_INDEX;
    
    
    /// <summary>
    /// Delay in seconds before the first-load camera pan starts.
    /// </summary>
    public float prePanWaitTime = 1f;
    
    /// <summary>
    /// Full pan duration in seconds; PrePanWait scales it by how much of the initial vertical span
    /// is left, never below 20 percent of it.
    /// </summary>
    public float initialCameraPanTime = 8f;
    
    /// <summary>
    /// Delay in seconds after the fade-in before the player starts walking to the next node.
    /// </summary>
    public float preWalkWaitTime = 1.25f;
    
    /// <summary>
    /// Delay in seconds between reaching a selected node and the start of the fade-out.
    /// </summary>
    public float postWalkWaitTime = 1f;
    
    /// <summary>
    /// Duration passed to AnimateNextLine when the previous node has more than one child.
    /// </summary>
    public float nextLineColorTime = 1f;

    /// <summary>
    /// Duration of the tween that moves the player to the next node, on both the normal and the
    /// tunnel route.
    /// </summary>
    public float walkTime = 1f;
    
    /// <summary>
    /// Alpha fade from 1 to 0 on the curtain image when the map appears.
    /// </summary>
    public float fadeInTime = 0.4f;
    
    /// <summary>
    /// Length of the manual fade-out loop in NodeSelected before the next scene loads.
    /// </summary>
    public float fadeOutTime = 0.8f;

    /// <summary>
    /// Replaced by the follow point's yOffset on the first load, then added to the player's y to
    /// give the pan target.
    /// </summary>
    private float _cameraYOffset = 0.5f;

    /// <summary>
    /// Raised with the current background index each time a map scene loads after the first load,
    /// so listeners can match the backdrop.
    /// </summary>
    public delegate void MapReturnEvent(int backgroundIndex);
    /// <summary>
    /// Carries the translated map name, the floor count on this map and the cruciball level. It is
    /// raised on a new game, after a restore, on every scene load and when a node is selected.
    /// </summary>
    public static NodeSelectionEvent OnNodeSelectionEvent;
    public delegate void NodeSelectionEvent(string mapName, int floor, int cruciballLevel);
    public static MapReturnEvent OnMapReturnEvent;
    
    
    /// <summary>
    /// At most this many battles per controller come from the easy pool before ChooseRandomBattle
    /// draws from the random pool; the counter is saved and restored.
    /// </summary>
    private const int EASY_BATTLES_PER_AREA = 2;

    /// <summary>
    /// Each suffix is appended to RemainingNodesSaveData.REMAINING_NODES_SAVE_KEY on load. The same
    /// suffix is passed to RemainingNodesSaveData when saving, so both sides must stay paired.
    /// </summary>
    private static readonly string EASY_BATTLES_SAVE_KEY = "EasyBattles";
    private static readonly string RANDOM_BATTLES_SAVE_KEY = "RandomBattles";
    private static readonly string SCENARIOS_SAVE_KEY = "Scenarios";
    private static readonly string VISITED_SCENARIOS_SAVE_KEY = "VisitedScenarios";
    /// <summary>
    /// Build index that ProceedAfterBattle compares against to decide that the whole game was won.
    /// </summary>
    private const int FINAL_WIN_SCENE_INDEX = 8;
    /// <summary>
    /// Scene loaded after a battle when there is neither a next scene index nor a victory scene
    /// override.
    /// </summary>
    private const string FINAL_SCENE_NAME = "FinalWinScene";

    [Header("Scriptable Object Vars")]
    [SerializeField] private CruciballManager _cruciballManager;
    [SerializeField] private DeckManager _deckManager;
    [SerializeField] private RelicManager _relicManager;
    [SerializeField] private MapDataTreasure _treasureMapData;
    [SerializeField] private MapDataShop _shopMapData;
    [SerializeField] private LoadMapData _loadMapData;
    [SerializeField] private FloatVariable _playerHealth;
    [SerializeField] private FloatVariable _playerMaxHealth;
    [Header("Debug parameters")]
    [SerializeField] public Class debugClass;

    [Header("AnimationParams")]
    public AnimationCurve walkCurve;

    /// <summary>
    /// Battles drawn from the easy pool so far, compared with EASY_BATTLES_PER_AREA.
    /// </summary>
    private int _numEasyBattles = 0;

    [Header("Backgrounds and Pegboard Frame")]
    public BackgroundData[] backgroundData;
    public GameObject[] battlePegboardFrame;
    public GameObject[] scenarioPegboardFrame;
    public GameObject[] pegMinigamePegboardFrame;
    /// <summary>
    /// Rooms counted against the current background's lengthOfRooms; reset to 0 when
    /// backgroundIndex advances.
    /// </summary>
    private int currentRoomCount = 0;
    private int backgroundIndex = 0;
    /// <summary>
    /// Nodes selected on this map; StaticGameData.totalFloorCount keeps the count across maps.
    /// </summary>
    private int floorCount = 0;

    public int ShopRemovedOrbCount = 0;

    /// <summary>
    /// Set when a map scene loads and when the fade-out begins.
    /// </summary>
    [HideInInspector]
    public bool inputBlocked = false;

 
    /// <summary>
    /// First node of the map, used whenever there is no previous node yet.
    /// </summary>
    public MapNode rootNode;
    /// <summary>
    /// Destination of the next walk, chosen from the previous node's children or from the tunnel
    /// override.
    /// </summary>
    private MapNode _nextNode;
    /// <summary>
    /// Last node selected. It is saved by game object name and becomes StaticGameData.currentNode
    /// when a scene loads.
    /// </summary>
    private MapNode _previousNode;

    [Header("Scenario Data")] 
    [SerializeField] private List<MapDataBattle> _potentialEasyBattles;
    [SerializeField] private List<MapDataBattle> _potentialRandomBattles;
    [SerializeField] private List<MapDataBattle> _potentialEliteBattles;
    [SerializeField] private List<MapDataScenario> _potentialRandomScenarios;
    /// <summary>
    /// Scenarios already drawn this run, saved under VisitedScenarios so that later maps drop them
    /// from their remaining pool.
    /// </summary>
    [SerializeField] private List<MapDataScenario> _visitedScenarios;
    [SerializeField] private List<MapDataPegMinigame> _potentialPegMinigameScenarios;
    //Determines if scenarios like Monk or Langton are on the table more than once
    public bool allowRepeatScenarios = false;

    /// <summary>
    /// Working copies for the current map. Draws remove entries here, and SaveRemainingNodesData
    /// persists what is left.
    /// </summary>
    private List<MapDataBattle> _remainingEasyBattles;
    private List<MapDataBattle> _remainingRandomBattles;
    private List<MapDataScenario> _remainingRandomScenarios;
    
    [Header("Mapgen Params")]
    [Tooltip("This number includes the treasure nodes that are on the map by default.")]
    public int minTreasureNodes = 2;
    public int minEliteNodes = 2;
    public int minShopNodes = 2;
    
    /// <summary>
    /// Cached in Awake by the first instance only.
    /// </summary>
    private GameObject _player;
    private Vector3 _playerInitialPosition;
    private Vector3 _playerDefaultScale;
    private CameraFollowPoint _cameraFollowPoint;

    /// <summary>
    /// Stays true until IntroCameraPan first runs. It selects the long camera pan and makes
    /// OnSceneLoaded skip its return-to-map steps.
    /// </summary>
    private bool _firstLoad = true;

    /// <summary>
    /// Every MapNode found at Awake; saved, loaded and post-processed as a group.
    /// </summary>
    private MapNode[] _nodes;

    /// <summary>
    /// Map scene name recorded in Awake. It is set as the victory override so that battles started
    /// from scenarios return to this map.
    /// </summary>
    private string _activeMapScene;

    private string _mapName;

    public static MapController instance = null;

    /// <summary>
    /// When the map scene loads again, the persisting instance re-enables its first child, which
    /// OnSceneLoaded hid on leaving the map, and the new copy destroys itself. Only the first
    /// instance caches the player, the nodes and the map name.
    /// </summary>
    void Awake() {
        if (instance != null) {
            instance.transform.GetChild(0).gameObject.SetActive(true);
            Destroy(gameObject);
        }
        else {
            instance = this;
            DontDestroyOnLoad(this);
            _player = GameObject.FindGameObjectWithTag("Player");
            _playerInitialPosition = _player.transform.position;
            _playerDefaultScale = _player.transform.localScale;
            _nodes = FindObjectsOfType<MapNode>();
            _mapName = LocalizationManager.GetTranslation(mapNameLocKey);
        }
        // These checks run on both the surviving instance and the copy being destroyed.
        if (_playerHealth == null) {
            Debug.LogError("MapController::Player health ScriptableObject is null");
        }
        if (_playerMaxHealth == null) {
            Debug.LogError("MapController::Player max health ScriptableObject is null");
        }
        _activeMapScene = SceneManager.GetActiveScene().name;
    }
    
    private void OnEnable()
    {
        // A duplicate from a reload of the map scene is destroyed at the end of the frame; it must
        // not answer the scene load or save its empty state over the run.
        if (instance != this) {
            return;
        }
        // Paired with the removals in OnDisable, so that a disabled controller neither reacts to
        // scene loads nor writes saves.
        SceneManager.sceneLoaded += OnSceneLoaded;
        SaveManager.OnSaveRequested += SaveData;
    }

    /// <summary>
    /// Chooses among a new game, a continued run, or neither flag set, which is set up like a new
    /// game but also drops scenarios visited earlier in the run. The flags are cleared at the end
    /// so that later reads see neither request.
    /// </summary>
    void Start() {
        _cameraFollowPoint = GetComponent<CameraFollowPoint>();
        // True when the map is entered with neither a new-game nor a continue request.
        var initializeNewGame = !_loadMapData.NewGame && !_loadMapData.ContinueGame; 
        if (_loadMapData.NewGame | initializeNewGame) {
            _firstLoad = true;
            CreateMapDataLists();
            rootNode.SetActiveState(RoomState.NEXT, true, true);
            ChestScenarioController.bombChestsOpened = 0;
            // Runs before the nodes are saved below, so the adjusted room types are the ones
            // written.
            PostProcessMap();

            // Houston, we have a problem
            if (_playerMaxHealth.Value == 0) {
                // A max health of zero means the health values were never set, so both are reset
                // to their defaults.
                _playerHealth.Reset();
                _playerMaxHealth.Reset();
            }

            // If we're running called "NewGame" via the debug menu
            // We want to make sure we remove all the scenarios we've hit
            // So we don't show the same scenarios again
            if (initializeNewGame) {
                RemoveVisitedScenariosFromPreviousMaps();
            }

            // Gold and the run-wide counters are reset only on a real new game, not on the path
            // where neither flag is set.
            if (_loadMapData.NewGame) {
                Currency.CurrencyManager.Instance.ClearGold();
                Currency.CurrencyManager.Instance.AddGold(_cruciballManager.GetStartingGold(), starting: true);
                StaticGameData.totalFloorCount = 0;
                StaticGameData.StoreNumberOfOrbsRemoved = 0;
            }
            
            // A fresh map always reports floor 1.
            OnNodeSelectionEvent?.Invoke(
                _mapName,
                1, 
                _cruciballManager.currentCruciballLevel);
        }
        else if (_loadMapData.ContinueGame) {
            // A missing map controller save falls back to the fresh-map setup in the else branch.
            var mapControllerSaveData = (MapControllerSaveData)DataSerializer.Load<SaveObjectData>(MapControllerSaveData.MAP_CONTROLLER_SAVE_KEY, DataSerializer.SaveType.RUN);
            if (mapControllerSaveData != null) {
                // Controller state is restored first, then the shared save is loaded and each node
                // reads its own saved state.
                RebuildDataFromMapControllerSave(mapControllerSaveData);
                SaveManager.RequestLoad();
                foreach (var node in _nodes) {
                    node.LoadNode();
                }
            } else {
                Debug.LogError("MapController::Start(): Attempted to load saved data but there was none. Starting the scene from the top.");
                
                CreateMapDataLists();
                rootNode.SetActiveState(RoomState.NEXT, true, true);
                _firstLoad = true;
            }
        }

        // Runs on every path. For a restored run with a previous node, this is where the next node
        // is picked and given data.
        SetUpPreviousAndNextNodes();
        // A continued run has just loaded its nodes, so only new maps save the nodes and request a
        // run save.
        if (!_loadMapData.ContinueGame) {
            foreach (var node in _nodes) {
                node.SaveNode();
            }
            SaveManager.RequestSave();
        }
        
        // Starts the fade, pan and walk chain.
        IntroFade();
        
        _loadMapData.NewGame = false;
        _loadMapData.ContinueGame = false;
    }

    /// <summary>
    /// Loads the visited scenario names saved in the run and resolves them against the full
    /// scenario pool. It then removes those scenarios from the remaining pool. With no save, the
    /// visited list starts empty. Example: remaining {A, B, C} with visited names {B} leaves {A,
    /// C}. The removal is a second pass because removing from a List inside its own foreach would
    /// throw.
    /// </summary>
    private void RemoveVisitedScenariosFromPreviousMaps() {
        var visitedScenarios = (RemainingNodesSaveData)DataSerializer.Load<SaveObjectData>(RemainingNodesSaveData.REMAINING_NODES_SAVE_KEY + VISITED_SCENARIOS_SAVE_KEY, DataSerializer.SaveType.RUN);
        if (visitedScenarios == null) {
            _visitedScenarios = new List<MapDataScenario>();
            return;
        }
        _visitedScenarios = FindMapsAndPopulate(_potentialRandomScenarios, visitedScenarios.MapNameList);
        var scenariosToRemove = new List<MapDataScenario>();
        foreach (var scenario in _remainingRandomScenarios) {
            if (_visitedScenarios.Contains(scenario)) {
                scenariosToRemove.Add(scenario);
            }
        }

        foreach (var s in scenariosToRemove) {
            _remainingRandomScenarios.Remove(s);
        }
    }


    /// <summary>
    /// Restores state in order: controller fields such as the previous node, background and gold;
    /// then relics, player health, scenario pools, deck and cruciball data; and finally the floor
    /// counts that the event reports.
    /// </summary>
    private void RebuildDataFromMapControllerSave(MapControllerSaveData mapControllerSaveData) {
        LoadMapControllerData(mapControllerSaveData);
        _relicManager.LoadRelicData();
        var playerSaveData = (Battle.PlayerHealthController.PlayerStatsSaveData)DataSerializer.Load<SaveObjectData>(Battle.PlayerHealthController.PlayerStatsSaveData.KEY, DataSerializer.SaveType.RUN);
        LoadPlayerData(playerSaveData);
        RebuildScenarioData();
        _deckManager.LoadDeckData();
        _cruciballManager.LoadCruciballData();
        floorCount = mapControllerSaveData.FloorCount;
        StaticGameData.totalFloorCount = mapControllerSaveData.TotalFloorCount;
        OnNodeSelectionEvent?.Invoke(
            _mapName,
            floorCount, 
            _cruciballManager.currentCruciballLevel);
    }

    /// <summary>
    /// Loads the three remaining-name lists with the same key suffixes used when saving, then
    /// strips scenarios already visited in the run.
    /// </summary>
    private void RebuildScenarioData() {
        var easyBattlesSaveData = (RemainingNodesSaveData)DataSerializer.Load<SaveObjectData>(RemainingNodesSaveData.REMAINING_NODES_SAVE_KEY + EASY_BATTLES_SAVE_KEY, DataSerializer.SaveType.RUN);
        var randomBattleSaveData = (RemainingNodesSaveData)DataSerializer.Load<SaveObjectData>(RemainingNodesSaveData.REMAINING_NODES_SAVE_KEY + RANDOM_BATTLES_SAVE_KEY, DataSerializer.SaveType.RUN);
        var randomScenariosData = (RemainingNodesSaveData)DataSerializer.Load<SaveObjectData>(RemainingNodesSaveData.REMAINING_NODES_SAVE_KEY + SCENARIOS_SAVE_KEY, DataSerializer.SaveType.RUN);
        LoadRemaningScenarios(new RemainingNodesSaveData[] { easyBattlesSaveData, randomBattleSaveData, randomScenariosData });
        RemoveVisitedScenariosFromPreviousMaps();
    }

    /// <summary>
    /// The lists are copied so that draws remove entries from the copies and leave the inspector
    /// pools intact.
    /// </summary>
    private void CreateMapDataLists() {
        _remainingEasyBattles = new List<MapDataBattle>(_potentialEasyBattles);
        _remainingRandomBattles = new List<MapDataBattle>(_potentialRandomBattles);
        _remainingRandomScenarios = new List<MapDataScenario>(_potentialRandomScenarios);
    }

    /// <summary>
    /// Only the three pools that SaveRemainingNodesData writes are handled; any other type is
    /// logged.
    /// </summary>
    private void PopulateRemainingMapDataFromSave(List<string> maps, MapDataType type) {
        switch (type) {
            case MapDataType.EASY_BATTLE:
                _remainingEasyBattles = FindMapsAndPopulate(_potentialEasyBattles, maps);
                break;
            case MapDataType.RANDOM_BATTLE:
                _remainingRandomBattles = FindMapsAndPopulate(_potentialRandomBattles, maps);
                break;
            case MapDataType.RANDOM_SCENARIO:
                _remainingRandomScenarios = FindMapsAndPopulate(_potentialRandomScenarios, maps);
                PrintRemainingScenarios();
                break;
            default:
                Debug.LogError($"Requested populate {type} but we don't have any lists for that");
                break;
        }
    }
    
    /// <summary>
    /// The output follows the order of mapNames rather than the pool. A name that matches nothing
    /// is skipped, and a name listed twice adds its asset twice. Example: names ["B", "A"] against
    /// the pool [A, B, C] give [B, A].
    /// </summary>
    private List<T> FindMapsAndPopulate<T>(List<T> mapDataList, List<string> mapNames) where T : MapData {
        var remainingMapData = new List<T>();
        foreach (var name in mapNames) {
            foreach (var map in mapDataList) {
                if (map.name == name) {
                    remainingMapData.Add(map);
                }
            }
        }
        return remainingMapData;
    }

    /// <summary>
    /// Inverse of FindMapsAndPopulate: asset names in list order, the form in which pools are
    /// saved.
    /// </summary>
    private List<string> GetMapNames<T>(List<T> mapDataList) where T : MapData {
        var remainingMapDataNames = new List<string>();
        foreach (var map in mapDataList) {
            remainingMapDataNames.Add(map.name);
        }
        return remainingMapDataNames;
    }

    /// <summary>
    /// Handles every loaded scene. A scene whose name contains "Map" blocks input and, after the
    /// first load, runs the return-to-map steps. Any other scene hides the map visuals and stops
    /// camera following. The node selection event fires in every case.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
        if (scene.isLoaded) {
            if (scene.name.Contains("Map")) {
                // Stop input while we're here
                inputBlocked = true;
                
                if (!_firstLoad) {
                    // -1 keeps ProceedAfterBattle's greater-than-zero check from firing on later
                    // battles unless a boss node sets the index again.
                    StaticGameData.loadNextSceneIndex = -1;
                    // If we're loading to the map, we shouldn't be able to see the map anymore
                    GetComponent<MinimapView.MapPreviewOpenClose>()?.CloseMapUI();

                    if (backgroundData != null) {
                        OnMapReturnEvent?.Invoke(backgroundIndex);
                    }
                    
                    // Make sure the camera is in the right spot going into the Map
                    var playerPosition = _player.transform.position;
                    // Only x and y follow the player; the camera keeps its own depth.
                    playerPosition.z = Camera.main.transform.position.z;
                    Camera.main.transform.position = playerPosition;
                    _cameraFollowPoint.enabled = true;
                    // Picks the node to walk to before the fade-in starts the walk chain.
                    SetUpPreviousAndNextNodes();
                    
                    // Fade back in
                    IntroFade();
                    
                    
                    // Save our node after we've loaded
                    foreach (var node in _nodes) {
                        // Saved after SetUpPreviousAndNextNodes so that the new states of the
                        // previous and next nodes are written.
                        node.SaveNode();
                    }
                    SaveManager.RequestSave();
                }
            } else {
                // Awake of the copy created when the map scene reloads turns this child back on.
                transform.GetChild(0).gameObject.SetActive(false);
                _cameraFollowPoint.enabled = false;
            }

            OnNodeSelectionEvent?.Invoke(_mapName,
                floorCount, 
                _cruciballManager.currentCruciballLevel);
        }
    }

    /// <summary>
    /// With a previous node, the next node is the tunnel override if one is set, and otherwise the
    /// child at chosenNextNodeIndex, clamped to the last child. Example: two children and index 5
    /// give Min(1, 5) = 1. Without a previous node only the root gets map data.
    /// </summary>
    private void SetUpPreviousAndNextNodes() {
        if (_previousNode != null) {
            // Set up the next node as the path we chose
            if (StaticGameData.specificNodeOverride == null) {
                var chosenNext = Mathf.Min(_previousNode.ChildNodes.Length - 1, StaticGameData.chosenNextNodeIndex);
                _nextNode = _previousNode.ChildNodes[chosenNext];
            }
            else {
                _nextNode = StaticGameData.specificNodeOverride;
            }
            _previousNode.SetActiveState(RoomState.PREVIOUS, true, false);
            _nextNode.SetActiveState(RoomState.NEXT, true, false);
            _nextNode.GenerateMapData();
        }
        else {
            rootNode.GenerateMapData();
        }
    }

    // Fade back in from black to the map
    private void IntroFade() {
        
        // Set our position in the middle of the last node we landed on
        if (_previousNode != null) {
            _player.transform.position = _previousNode.transform.position;
        }

        var fadePanel = GameObject.FindGameObjectWithTag("Curtain").GetComponent<Image>();
        // If we somehow don't have a panel in the scene, then we're just not going to fade in
        if (fadePanel == null) {
            IntroCameraPan();
            return;
        }

        // Blocks the pause menu during the fade; IntroCameraPan clears the block.
        PauseMenu.PauseBlock = true;
        // From(1, ...) starts the alpha at 1 and tweens it to 0 over fadeInTime; completion
        // continues with IntroCameraPan.
        fadePanel.DOFade(0, fadeInTime).From(1, true, false).onComplete += IntroCameraPan;
    }
    /// <summary>
    /// _firstLoad is cleared here, so OnSceneLoaded's return-to-map branch applies only after the
    /// first intro has run.
    /// </summary>
    private void IntroCameraPan() {
        PauseMenu.PauseBlock = false;
        if (_firstLoad) {
            _firstLoad = false;
            _cameraFollowPoint.enabled = false; // make sure follow point isn't fighting our pan
            _cameraYOffset = _cameraFollowPoint.yOffset;
            StartCoroutine(PrePanWait());
        }
        else {
            PostFadeInit();
        }
    }

    /// <summary>
    /// Pans from the current camera height to the player. The duration is the share of the initial
    /// vertical span still to cover, with a floor of 0.2. Example: player starting y 10, camera y
    /// 0, player now at 4 and offset 0.5 give 4.5 / 10 = 0.45, so 8 × 0.45 = 3.6 seconds; a target
    /// below the camera is clamped to 0 and pans for 1.6 seconds.
    /// </summary>
    private IEnumerator PrePanWait() {
        yield return new WaitForSeconds(prePanWaitTime);
        
        var playerPosition = _player.transform.position;
        playerPosition.y += _cameraYOffset;
        playerPosition.z = Camera.main.transform.position.z;
        var cameraYPosition = Camera.main.transform.position.y;
        
        var totalYSpan = _playerInitialPosition.y - cameraYPosition;
        var workingYSpan = playerPosition.y - cameraYPosition;
        if (workingYSpan < 0) {
            workingYSpan = 0;
        }

        var panTime = initialCameraPanTime * Mathf.Max(0.2f, workingYSpan / totalYSpan);
        
        Camera.main.transform.DOMove(playerPosition, panTime)
            .SetEase(Ease.InOutSine)
            .onComplete += PostFadeInit;
    }

    /// <summary>
    /// Recolors the line toward the chosen child when there is a choice of path. On the first node
    /// the walk targets the root. Camera following is turned back on before the walk starts.
    /// </summary>
    private void PostFadeInit() {
        if (_previousNode != null) {
            if (_previousNode.ChildNodes.Length > 1) {
                var chosenNext = Mathf.Min(_previousNode.ChildNodes.Length - 1, StaticGameData.chosenNextNodeIndex);
                _previousNode.AnimateNextLine(chosenNext, nextLineColorTime);
            }
        } else {
            _nextNode = rootNode;
        }

        GetComponent<CameraFollowPoint>().enabled = true;

        StartCoroutine(StartGoblinWalk());
    }

    /// <summary>
    /// The tunnel route shrinks the player to zero, moves the player with the default ease, then
    /// restores the scale in WalkFinished. The normal route faces the sprite toward the target and
    /// moves along walkCurve.
    /// </summary>
    private IEnumerator StartGoblinWalk() {
        yield return new WaitForSeconds(preWalkWaitTime);
        // Start walking towards next node
        if (StaticGameData.specificNodeOverride != null) {
            _player.transform.DOScale(Vector3.zero, 0.3f).onComplete += SecretTunnelMovement;
        }
        else {
            _player.GetComponent<SpriteRenderer>().flipX = _nextNode.transform.position.x < _player.transform.position.x;
            _player.GetComponent<Animator>().SetBool("moving", true);
            _player.transform.DOMove(_nextNode.transform.position, walkTime).SetEase(walkCurve).onComplete += WalkFinished;
        }
    }

    private void SecretTunnelMovement() {
        _player.transform.DOMove(_nextNode.transform.position, walkTime).onComplete += WalkFinished;
    }

    /// <summary>
    /// Clearing the override here ends the tunnel route, so later walks use the child index again.
    /// </summary>
    private void WalkFinished() {
        if (StaticGameData.specificNodeOverride != null) {
            _player.transform.DOScale(_playerDefaultScale, 0.3f);
            StaticGameData.specificNodeOverride = null;
        }
        
        _nextNode.ActivateNode();
    }

    /// <summary>
    /// Entry point when a node is chosen. Scenario data is given the deck before the fade-out
    /// coroutine starts.
    /// </summary>
    public void ResolveNode(MapNode node) {
        var scenarioData = node.MapData as MapDataScenario;
        if (scenarioData != null) {
            scenarioData.Init(_deckManager);
        }
        StartCoroutine(NodeSelected(node));
    }

    /// <summary>
    /// Counts the floor, stops the walk animation, waits, fades to black, marks the old previous
    /// node as traversed and records this node as previous. _previousNode must be set before
    /// LoadSceneFromMapData, which copies it to StaticGameData.currentNode and checks it for a
    /// boss.
    /// </summary>
    private IEnumerator NodeSelected(MapNode node) {
        floorCount++;
        StaticGameData.totalFloorCount++;
        OnNodeSelectionEvent?.Invoke(LocalizationManager.GetTranslation(mapNameLocKey),
            floorCount, 
            _cruciballManager.currentCruciballLevel);
        _player.GetComponent<Animator>().SetBool("moving", false);

        yield return new WaitForSeconds(postWalkWaitTime);

        //Fade out
        var fadePanel = GameObject.FindGameObjectWithTag("Curtain").GetComponent<Image>();
        inputBlocked = true;
        float elapsed = 0;
        Color initialColor = fadePanel.color;
        initialColor.a = 0;
        Color finalColor = fadePanel.color;
        finalColor.a = 1;
        fadePanel.color = initialColor;
        fadePanel.enabled = true;
        PauseMenu.PauseBlock = true;
        
        // Example: with fadeOutTime 0.8, an elapsed time of 0.4 gives alpha 0.5. Color.Lerp clamps
        // t, so the last pass does not overshoot.
        while (elapsed <= fadeOutTime) {
            fadePanel.color = Color.Lerp(initialColor, finalColor, elapsed / fadeOutTime);
            elapsed += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        
        PauseMenu.PauseBlock = false;

        // Set active state for current node, but don't save. And tell it who the previous node is
        if (_previousNode != null) {
            _previousNode.SetActiveState(RoomState.TRAVERSED, true,false);
        }

        _previousNode = node;

        LoadSceneFromMapData(node.MapData);
    }

    /// <summary>
    /// Looks up an asset by name within the pool for the given type. Battles and scenarios are
    /// taken out of their source pool, elite and peg minigame data never are, and treasure and
    /// store return the single shared asset with the current background. A missing name is logged
    /// and returns null.
    /// </summary>
    public MapData GetMapDataByName(string mapDataName, MapDataType type) {
        MapData mapData = null;
        switch (type) {
            case MapDataType.EASY_BATTLE:
                mapData = _potentialEasyBattles.Find(x => x.name.Equals(mapDataName));
                if (mapData != null && !mapData.ignoreRemove)  {
                    _potentialEasyBattles.Remove(mapData as MapDataBattle);
                }
                break;
            case MapDataType.ELITE_BATTLE:
                mapData = _potentialEliteBattles.Find(x => x.name.Equals(mapDataName));
                break;
            case MapDataType.RANDOM_BATTLE:
                mapData = _potentialRandomBattles.Find(x => x.name.Equals(mapDataName));
                if (mapData != null && !mapData.ignoreRemove)  {
                    _potentialRandomBattles.Remove(mapData as MapDataBattle);
                }
                break;
            case MapDataType.RANDOM_SCENARIO:
                mapData = _potentialRandomScenarios.Find(x => x.name.Equals(mapDataName));
                // The scenario stays in the pool only when repeats are allowed and the asset also
                // has ignoreRemove set.
                if ((mapData != null && !allowRepeatScenarios) || (mapData != null && !mapData.ignoreRemove))  {
                    _potentialRandomScenarios.Remove(mapData as MapDataScenario);
                }
                break;
            case MapDataType.TREASURE:
                _treasureMapData.background = GetBackgroundNoTick();
                mapData = _treasureMapData;
                break;
            case MapDataType.STORE:
                _shopMapData.background = GetBackgroundNoTick();
                mapData = _shopMapData;
                break;
            case MapDataType.PEG_MINIGAME:
                mapData = _potentialPegMinigameScenarios.Find(x => x.name.Equals(mapDataName));
                break;
            default:
                Debug.LogError("Unknown MapDataType when loading data!");
                break;
        }
        if (mapData == null) {
            Debug.LogError($"Did not find MapData by name: {mapDataName}");
        }
        return mapData;
    }

    /// <summary>
    /// Prepares treasure data for a scene load outside LoadSceneFromMapData. The background is not
    /// ticked, and the frame comes from the scenario frames.
    /// </summary>
    public void AssignTreasureDataToStatic() {
        _treasureMapData.background = GetBackgroundNoTick();
        _treasureMapData.pegboardFrame = scenarioPegboardFrame.GetFromLengthSafeIndex(backgroundIndex);
        StaticGameData.dataToLoad = _treasureMapData;
    }

    /// <summary>
    /// Starts at a random index and walks forward circularly, checking each remaining scenario at
    /// most once. The first scenario that passes its prerequisites is initialized and moved from
    /// remaining to visited. Example: four scenarios and a start of 2 are checked in the order 2,
    /// 3, 0, 1. An empty pool or no passing scenario returns null data.
    /// </summary>
    private (MapData, MapDataType) AttemptGetTextScenario(MapNode node) {
        MapData mapData = null;
        var scenariosChecked = 0;
        var scenarioIndex = Random.Range(0, _remainingRandomScenarios.Count);
            while (_remainingRandomScenarios.Count > scenariosChecked) {
                mapData = _remainingRandomScenarios[scenarioIndex];
                var scenario = mapData as MapDataScenario;
                scenario.background = GetBackgroundNoTick();
                if (scenario != null && scenario.ValidatePreReqs(this, _deckManager,
                        _relicManager, node, 
                        _playerHealth.Value, 
                        _playerMaxHealth.Value)) {
                    
                    scenario.Init(_deckManager);
                    _remainingRandomScenarios.Remove(scenario);
                    _visitedScenarios.Add(scenario);
                    Debug.Log($"Adding {scenario.name} to visited scenarios");
                    PrintRemainingScenarios();
                    break;
                } else {                    
                    Debug.Log($"Prerequisite missed for {scenario.name}");
                }
    
                // Cleared so that a rejected candidate is not returned when the loop runs out.
                mapData = null;
                scenarioIndex++;
                scenariosChecked++;
    
                if (scenarioIndex >= _remainingRandomScenarios.Count) {
                    scenarioIndex = 0;
                }
            }
        return (mapData, MapDataType.RANDOM_SCENARIO);
    }

    /// <summary>
    /// Any peg minigame may repeat because nothing is removed from the pool. The bouncer comes from
    /// the current background.
    /// </summary>
    private (MapData, MapDataType) GetPegMinigameScenario() {
        var mapData = _potentialPegMinigameScenarios[Random.Range(0, _potentialPegMinigameScenarios.Count)];
        mapData.background = GetBackgroundNoTick();
        mapData.bouncerPrefab = backgroundData[backgroundIndex].BouncerPrefab;
        return (mapData, MapDataType.PEG_MINIGAME);
    }

    /// <summary>
    /// Fills a node's data according to its room type. A scenario room first tries a text scenario,
    /// then falls back to the weighted random roll.
    /// </summary>
    public void GenerateRandomMapData(MapNode node) {
        MapData mapData;
        MapDataType mapDataType;
        switch (node.RoomType) {
            case RoomType.BATTLE: {
                (mapData, mapDataType) = ChooseRandomBattle();
                break;
            }
            case RoomType.MINI_BOSS: {
                (mapData, mapDataType) = ChooseRandomMiniboss();
                break;
            }
            case RoomType.SCENARIO: {
                (mapData, mapDataType) = AttemptGetTextScenario(node);

                // We have to check if the null scenarios back or we'll just overlap
                if (mapData == null) {
                    (mapData, mapDataType) = GetRandomScenario(node);
                }

                break;
            }
            case RoomType.TREASURE:
                _treasureMapData.background = GetBackgroundNoTick();
                mapData = _treasureMapData;
                mapDataType = MapDataType.TREASURE;
                break;
            case RoomType.STORE:
                _shopMapData.background = GetBackgroundNoTick();
                mapData = _shopMapData;
                mapDataType =  MapDataType.STORE;
                break;
            case RoomType.PEG_MINIGAME:
                (mapData, mapDataType) = GetPegMinigameScenario();
                break;
            default:
                (mapData, mapDataType) = GetRandomScenario(node);
                break;
        }

        // A NONE type is logged as unknown, but the node is still assigned.
        if (mapData == null || mapDataType == MapDataType.NONE) {
            Debug.LogError("Attempted to generate Unknown or bad map data type");
        }

        node.MapData = mapData;
        node.MapDataType = mapDataType;
    }

    /// <summary>
    /// Uses one roll against cumulative bands. The base shares are treasure 0.05 (0.12 with the
    /// relic), text 0.55 and shop 0.04, and the miniboss chance takes a third from each. Example:
    /// miniboss 0.09 gives bands of 0.02, 0.54, 0.55 and 0.64; a roll of 0.6 gives an elite and 0.8
    /// a battle. When the shop share is positive, a roll in the text band whose scenario search
    /// fails passes the shop test and becomes a shop.
    /// </summary>
    private (MapData, MapDataType) GetRandomScenario(MapNode node) {
        var nodeGenChanceTreasure = 0.05f;
        if (_relicManager.RelicEffectActive(RelicEffect.MORE_TREASURE_NODES)) {
            nodeGenChanceTreasure += 0.07f;
        }
        var nodeGenChanceText = 0.55f;
        var nodeGenChanceShop = 0.04f;
        var nodeGenChanceMiniboss = node.canBeMiniboss ? _cruciballManager.GetUnknownMapEliteChance() : 0.0f;
        nodeGenChanceTreasure -= nodeGenChanceMiniboss / 3;
        nodeGenChanceText -= nodeGenChanceMiniboss / 3;
        nodeGenChanceShop -= nodeGenChanceMiniboss / 3;
        var customRandom = Random.value;
        if (customRandom < nodeGenChanceTreasure) {
            _treasureMapData.background = GetBackgroundNoTick();
            return (_treasureMapData, MapDataType.TREASURE);
        }
        if (customRandom < nodeGenChanceText + nodeGenChanceTreasure &&
                   _remainingRandomScenarios.Count > 0) {
            var (textScenario, textType) = AttemptGetTextScenario(node);
            if (textScenario != null) {
                return (textScenario, textType);
            }
        }
        if (customRandom < nodeGenChanceShop + nodeGenChanceText + nodeGenChanceTreasure) {
            return (_shopMapData, MapDataType.STORE);
        } else if (customRandom < nodeGenChanceMiniboss + nodeGenChanceShop + nodeGenChanceText + nodeGenChanceTreasure) {
            return ChooseRandomMiniboss();
        }
        return ChooseRandomBattle();
    }

    /// <summary>
    /// Draws from the easy pool until EASY_BATTLES_PER_AREA is reached, then from the random pool.
    /// A draw is removed unless its asset has ignoreRemove. GetBackground counts the draw as a
    /// room. With both pools used up, the result is an elite battle.
    /// </summary>
    private (MapDataBattle, MapDataType) ChooseRandomBattle() {
        MapDataBattle mapData = null;
        if (_numEasyBattles < EASY_BATTLES_PER_AREA && _remainingEasyBattles.Count > 0) {
            _numEasyBattles++;
            mapData = _remainingEasyBattles[Random.Range(0, _remainingEasyBattles.Count)];
            if(mapData.ignoreRemove == false)
                _remainingEasyBattles.Remove(mapData);
            mapData.background = GetBackground();
            return (mapData, MapDataType.EASY_BATTLE);
        }
        if (_remainingRandomBattles.Count > 0) {
            mapData = _remainingRandomBattles[Random.Range(0, _remainingRandomBattles.Count)];
            if(mapData.ignoreRemove == false)
                _remainingRandomBattles.Remove(mapData);
            mapData.background = GetBackground();
            return (mapData, MapDataType.RANDOM_BATTLE);
        }
        return ChooseRandomMiniboss();
    }

    /// <summary>
    /// The elite pool is never depleted, so it is the last fallback for battles.
    /// </summary>
    private (MapDataBattle, MapDataType) ChooseRandomMiniboss() {
        MapDataBattle bossMapData = _potentialEliteBattles[Random.Range(0, _potentialEliteBattles.Count)];
        bossMapData.background = GetBackground();
        return (bossMapData, MapDataType.ELITE_BATTLE);
    }

    /// <summary>
    /// Sets the victory override to this map scene so that ProceedAfterBattle returns here after
    /// the battle.
    /// </summary>
    public void LoadBattleFromScenario(bool elite = false) {
        MapDataBattle mapDataBattle;
        if (!elite) {
            mapDataBattle = ChooseRandomBattle().Item1;
        } else {
            mapDataBattle = ChooseRandomMiniboss().Item1;
        }
        
        StaticGameData.battleVictorySceneOverride = _activeMapScene;
        LoadSceneFromMapData(mapDataBattle);
    }

    /// <summary>
    /// Needs a ScenarioBossFightData component on this object; without one the request is only
    /// logged. The relic rarity override makes the reward rare.
    /// </summary>
    public void LoadBossBattleFromScenario() {
        var scenarioBossFightData = GetComponent<ScenarioBossFightData>();
        if (scenarioBossFightData == null) {
            Debug.LogWarning("No ScenarioBossFightData found on MapController when requested by a Scenario.");
            return;
        }
        StaticGameData.battleVictorySceneOverride = _activeMapScene;
        // Force boss relic choice to be rare during the scenario
        StaticGameData.relicRarityOverride = RelicRarity.RARE;
        LoadSceneFromMapData(scenarioBossFightData.availableBossFights[
            Random.Range(0, scenarioBossFightData.availableBossFights.Count)
        ]);
    }

    /// <summary>
    /// Same return-to-map override as LoadBattleFromScenario, with a battle given by the caller.
    /// </summary>
    public void LoadSpecificBattleFromScenario(MapDataBattle battle) {
        
        StaticGameData.battleVictorySceneOverride = _activeMapScene;
        LoadSceneFromMapData(battle);
    }


    /// <summary>
    /// Shared scene switch. It records the current node, the data and the active scene in
    /// StaticGameData, then sets the background and the frame for the data's kind. A boss node sets
    /// the boss flags, the stored boss streak and the index to load after the win. A non-empty
    /// scene override always goes to the battle scene; otherwise the scene type picks the scene.
    /// </summary>
    private void LoadSceneFromMapData(MapData data) {
        // For some reason we can get here without data set and cause errors. Saw this during dev, this is a failsafe. 
        if (data == null) {
            Debug.LogWarning("Data is null before load, something is wrong.");
            data = ChooseRandomBattle().Item1;
        }
        
        // This is the scene we need to load
        StaticGameData.currentNode = _previousNode;
        StaticGameData.dataToLoad = data;
        StaticGameData.activeMapScene = SceneManager.GetActiveScene().name;

        // GetBackground advances the room count on every load, so frames are chosen by the index
        // after that advance.
        switch (StaticGameData.dataToLoad) {
            case MapDataBattle _:
                data.background = GetBackground();
                data.pegboardFrame = battlePegboardFrame.GetFromLengthSafeIndex(backgroundIndex);
                break;
            case MapDataPegMinigame _:
                data.background = GetBackground();
                data.pegboardFrame = pegMinigamePegboardFrame.GetFromLengthSafeIndex(backgroundIndex);
                break;
            default:
                data.background = GetBackground();
                data.pegboardFrame = scenarioPegboardFrame.GetFromLengthSafeIndex(backgroundIndex);
                break;
        }

        // currentNode is the node just selected in NodeSelected, or the scenario's node for
        // battles started from a scenario.
        if (StaticGameData.currentNode.RoomType == RoomType.BOSS) {
            StaticGameData.hasReachedBoss = true;
            var bossStreak = PlayerPrefs.GetInt(GameInit.BOSS_STREAK_PREF_STRING, 0);
            bossStreak++;
            PlayerPrefs.SetInt(GameInit.BOSS_STREAK_PREF_STRING, bossStreak);
            // ProceedAfterBattle loads this once the boss is beaten.
            StaticGameData.loadNextSceneIndex = nextSceneIndexAfterBoss;
        }
   
        // Any non-empty scene override goes to the battle scene, whatever the data's scene type.
        var sceneOverride = data.GetSceneOverride();
        if (sceneOverride != null && sceneOverride != "") {
            SceneManager.LoadScene(battleSceneName);
            return;
        }
        switch (data.GetSceneType()) 
        {
            case SceneType.BATTLE:
                SceneManager.LoadScene(battleSceneName);
                break;
            case SceneType.SCENARIO:
                SceneManager.LoadScene(textScenarioName);
                break;
            case SceneType.TREASURE:
                SceneManager.LoadScene(treasureScenarioName);
                break;
            case SceneType.PEG_MINIGAME:
                SceneManager.LoadScene(pegMinigameScenarioName);
                break;
            case SceneType.STORE:
                SceneManager.LoadScene(shopScenarioName);
                break;
            default:
                Debug.LogWarning("MAPDATA SCENETYPE NOT MAPPED IN MAP CONTROLLER! " + data.GetSceneType());
                break;
        }
    }

    /// <summary>
    /// Counts a room and moves to the next background once the current one reaches its
    /// lengthOfRooms, and never moves past the last one. Example: with a length of 3, calls at
    /// counts 0, 1 and 2 raise the count to 3; the fourth call moves the index to 1 and resets the
    /// count. A length of 0 never advances.
    /// </summary>
    private GameObject GetBackground() {
        if (backgroundData == null)
        {
            return null;
        }
        var localLimit = backgroundData[backgroundIndex].lengthOfRooms;
        if (localLimit > 0 && currentRoomCount >= localLimit &&
            backgroundIndex < backgroundData.Length - 1) {
            currentRoomCount = 0;
            backgroundIndex++;
        } else {
            currentRoomCount++;
        }
        return backgroundData[backgroundIndex].Background;
    }

    /// <summary>
    /// Current background without counting a room; used for treasure, store and scenario data.
    /// </summary>
    private GameObject GetBackgroundNoTick() {
        if (backgroundData == null)
        {
            return null;
        }
        return backgroundData[backgroundIndex].Background;
    }
    
    // Store data in save files
    private void SaveData() {
        SaveMapControllerData();
        SavePlayerData();
        SaveRemainingNodesData();
        _deckManager.SaveDeckData();
        _relicManager.SaveRelicData();
        _cruciballManager.SaveCruciballData();
        PersistentPlayerData.Instance.SavePersistentData();
        SaveManager.SaveRun();
    }

    /// <summary>
    /// The previous node is stored by game object name and found again with GameObject.Find, so
    /// node names need to be unique. STARTING_NODE marks that no node has been chosen yet.
    /// </summary>
    private void SaveMapControllerData() {
        string previousNodeName;
        if (_previousNode != null) {
            previousNodeName = _previousNode.gameObject.name;
        }
        else {
            previousNodeName = MapControllerSaveData.STARTING_NODE;
        }
        var mapControllerSaveData = new MapControllerSaveData(SceneManager.GetActiveScene().name, previousNodeName, StaticGameData.chosenNextNodeIndex, backgroundIndex, currentRoomCount, ChestScenarioController.bombChestsOpened, _numEasyBattles, AchievementManager.AchievementsOn, floorCount, Currency.CurrencyManager.Instance.GoldAmount, StaticGameData.totalFloorCount, StaticGameData.StoreNumberOfOrbsRemoved);
        mapControllerSaveData.Save();
    }

    private void SavePlayerData() {
        var playerSaveData = new Battle.PlayerHealthController.PlayerStatsSaveData(_playerHealth.Value, _playerMaxHealth.Value);
        playerSaveData.Save();
    }

    /// <summary>
    /// Saves the three remaining pools and the visited scenarios as name lists under their suffix
    /// keys.
    /// </summary>
    private void SaveRemainingNodesData() {
        var easyBattleNodes = new RemainingNodesSaveData(EASY_BATTLES_SAVE_KEY, GetMapNames(_remainingEasyBattles), MapDataType.EASY_BATTLE);
        var randomBattleNodes = new RemainingNodesSaveData(RANDOM_BATTLES_SAVE_KEY, GetMapNames(_remainingRandomBattles), MapDataType.RANDOM_BATTLE);
        var randomScenarioNodes = new RemainingNodesSaveData(SCENARIOS_SAVE_KEY, GetMapNames(_remainingRandomScenarios), MapDataType.RANDOM_SCENARIO);
        var visitedScenarios = new RemainingNodesSaveData(VISITED_SCENARIOS_SAVE_KEY, GetMapNames(_visitedScenarios), MapDataType.RANDOM_SCENARIO);
        easyBattleNodes.Save();
        randomBattleNodes.Save();
        randomScenarioNodes.Save();
        visitedScenarios.Save();
    }

    // Load data from save files
    private void LoadMapControllerData(MapControllerSaveData data) {
        if (data.PreviousNodeName == MapControllerSaveData.STARTING_NODE) {
            rootNode.SetActiveState(RoomState.NEXT, true, false);
            _firstLoad = true;
        } else {
            var previousNodeGameObject = GameObject.Find(data.PreviousNodeName);
            var previousNode = previousNodeGameObject?.GetComponent<MapNode>();
            if (previousNode == null) {
                Debug.LogError("We've tried to load a node called " + data.PreviousNodeName + " and failed. Starting from the top...");
            }
            else {
                _previousNode = previousNode;
                StaticGameData.chosenNextNodeIndex = data.ChosenNextNodeIndex;
            }
        }
        backgroundIndex = data.BackgroundIndex;
        currentRoomCount = data.CurrentRoomCount;
        ChestScenarioController.bombChestsOpened = data.BombChestsOpened;
        _numEasyBattles = data.NumEasyBattles;
        AchievementManager.AchievementsOn = data.AchievementsOn;
        floorCount = data.FloorCount;
        Currency.CurrencyManager.Instance.ClearGold();
        Currency.CurrencyManager.Instance.AddGold(data.GoldAmount, starting: true);
        StaticGameData.StoreNumberOfOrbsRemoved = data.ShopOrbRemovedCount;
    }

    /// <summary>
    /// Each entry's MapType chooses which remaining pool its names fill.
    /// </summary>
    private void LoadRemaningScenarios(RemainingNodesSaveData[] saveData) {
        foreach (var dataElement in saveData) {
            PopulateRemainingMapDataFromSave(dataElement.MapNameList, dataElement.MapType);
        }
    }

    /// <summary>
    /// With no save, both health values keep what they held before.
    /// </summary>
    private void LoadPlayerData(Battle.PlayerHealthController.PlayerStatsSaveData saveData) {
        if (saveData != null) {
            _playerMaxHealth.Set(saveData.PlayerMaxHealth);
            _playerHealth.Set(saveData.PlayerHealth);
        } else {
            Debug.LogWarning("Attempted to load player data and it was missing from our saves");
        }
    }

    /// <summary>
    /// There are three outcomes after a battle. A positive next scene index, set by a boss node,
    /// loads that scene and destroys this controller; when it is the final win index, the run save
    /// is deleted, victory is recorded and relics are unlocked first. Otherwise a non-empty victory
    /// override returns to that scene. Otherwise cruciball victory is recorded and FinalWinScene
    /// loads.
    /// </summary>
    public void ProceedAfterBattle() {
        //if there is a scene override for after a battle, load that instead
        if (StaticGameData.loadNextSceneIndex > 0) {
            //then they have defeated the last boss and are the winner of the cruciball
            if (StaticGameData.loadNextSceneIndex == FINAL_WIN_SCENE_INDEX) {
                //this means you won the game
                //do everything you need to reset the game/unlock relics with persistent data/etc
                SaveManager.RequestDelete();
                _cruciballManager.CruciballVictoryAchieved();
                StaticGameData.dataToLoad = null;
                CheckForUnlockableRelics();
                PersistentPlayerData.Instance.SavePersistentData();
            }
            //might be the win scene or other cutscene
            SceneManager.LoadScene(StaticGameData.loadNextSceneIndex);
            Destroy(gameObject);
        }
        else if (StaticGameData.battleVictorySceneOverride != "") {
            //boss battle in scenario
            //do battle boss victory things
            SceneManager.LoadScene(StaticGameData.battleVictorySceneOverride);
        }
        else {
            //other victory scenario - cruciball complete only
            _cruciballManager.CruciballVictoryAchieved();
            SceneManager.LoadScene(FINAL_SCENE_NAME);
        }
    }

    /// <summary>
    /// With achievements on, CRIT_PIT is always unlocked, and each active relic effect in the
    /// beat-the-game table unlocks its mapped relic. Joke relic unlocks from active effects apply
    /// whether achievements are on or not.
    /// </summary>
    private void CheckForUnlockableRelics() {
        //check if achievements are on or off
        if (AchievementManager.AchievementsOn) {
            //automatically unlock the crit pit if it's not unlocked already
            if (!PersistentPlayerData.Instance.UnlockedRelics.Contains(RelicEffect.CRIT_PIT)) {
                PersistentPlayerData.Instance.UnlockedRelics.Add(RelicEffect.CRIT_PIT);
            }
            //foreach relic with an effect listed in the unlockble effects list
            foreach (RelicEffect effect in RelicManager.unlockableRelicsOnBeatingTheGame.Keys) {
                if (_relicManager.RelicEffectActive(effect)) {
                    PersistentPlayerData.Instance.SetRelicUnlocked(RelicManager.unlockableRelicsOnBeatingTheGame[effect]);
                }
            }

        }

        foreach (RelicEffect effect in RelicManager.unlockableJokeRelics.Keys) {
            if (_relicManager.RelicEffectActive(effect)) {
                PersistentPlayerData.Instance.SetRelicUnlocked(RelicManager.unlockableJokeRelics[effect]);
            }
        }
    }

    /// <summary>
    /// A copy that never subscribed in OnEnable is unaffected, since removing a handler that was
    /// never added does nothing in C#.
    /// </summary>
    private void OnDisable() {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SaveManager.OnSaveRequested -= SaveData;
    }

    /// <summary>
    /// Logs the remaining scenario names, each followed by ";", for example "A;B;".
    /// </summary>
    private void PrintRemainingScenarios() {
        var remainingScenarios = "";
        for(int i = 0; i < _remainingRandomScenarios.Count; i++) {
            remainingScenarios += _remainingRandomScenarios[i].name + ";";
        }
        Debug.Log($"Remaining scenarios: {remainingScenarios}");
    }

    /// <summary>
    /// Skipped when the minimum totals exceed the node count. Counts the treasure, store and
    /// miniboss rooms among nodes that are neither fixed nor final. A miniboss with a miniboss
    /// child is rerolled with minibosses disallowed and counts only if it is still a miniboss. Each
    /// type is then topped up to its minimum.
    /// </summary>
    private void PostProcessMap() {
        if (minEliteNodes + minShopNodes + minTreasureNodes > _nodes.Length) {
            return;
        }

        var treasureRoomCount = 0;
        var minibossRoomCount = 0;
        var shopRoomCount = 0;

        foreach (var node in _nodes) {
            if (node.isFixedNode || node.isFinalNode) {
                continue;
            }
            
            // Inside the switch, continue moves straight to the next node in the foreach.
            switch (node.RoomType) {
                case RoomType.TREASURE:
                    treasureRoomCount++;
                    continue;
                case RoomType.STORE:
                    shopRoomCount++;
                    continue;
                case RoomType.MINI_BOSS: {
                    foreach (var child in node.ChildNodes) {
                        if (child.RoomType == RoomType.MINI_BOSS) {
                            node.canBeMiniboss = false;
                            node.GenerateRoomType();
                            node.GenerateIcon();
                            break;
                        }
                    }

                    if (node.RoomType == RoomType.MINI_BOSS) {
                        minibossRoomCount++;
                    }

                    break;
                }
            }
            
        }

        // Nodes that already hold one of these types are never converted, so one type's top-up
        // cannot overwrite another's.
        var ignoreList = new List<RoomType> { RoomType.MINI_BOSS, RoomType.TREASURE, RoomType.STORE };
        GenerateMinNodeTypes(RoomType.MINI_BOSS, minibossRoomCount, minEliteNodes, ignoreList);
        GenerateMinNodeTypes(RoomType.TREASURE, treasureRoomCount, minTreasureNodes, ignoreList);
        GenerateMinNodeTypes(RoomType.STORE, shopRoomCount, minShopNodes, ignoreList);
    }

    /// <summary>
    /// Converts random eligible nodes until the count reaches the minimum, rejecting nodes with
    /// preset map data, fixed or final nodes, and nodes of ignored types. Example: a minimum of 2
    /// with 0 counted converts two nodes. A converted node takes an ignored type, so the same node
    /// is not picked twice.
    /// </summary>
    private void GenerateMinNodeTypes(RoomType type, int generatedNodes, int minNodes, List<RoomType> ignoreTypes) {
        for (; generatedNodes < minNodes; generatedNodes++) {
            var node = _nodes[Random.Range(0, _nodes.Length)];
            while (node.potentialMapData.Length != 0 || node.isFixedNode || node.isFinalNode ||
                   ignoreTypes.Contains(node.RoomType)) {
                node = _nodes[Random.Range(0, _nodes.Length)];
            }

            node.RoomType = type;
            node.GenerateIcon();
        }
    }
}
}
