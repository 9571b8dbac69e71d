/*
 * Runs one pachinko-style battle as a per-frame state machine. Awake builds the board, spawners,
 * enemies and peg manager, either from loaded map data or from debug fallbacks. Start seeds peg
 * gold, starting bombs and the shuffled deck. Update then moves _battleState through spawning,
 * awaiting a shot, bomb throwing, the player attack, enemy turns and cleanup. Static events from
 * balls, pegs, enemies and the UI (subscribed in OnEnable, removed in OnDisable) fill the per-shot
 * accumulators _damageAmounts, _damageBonus, _damageMultipliers and _criticalHitCount. DoAttack
 * hands these to AttackManager and clears them, and end-of-turn cleanup then draws the next orb or
 * starts a reload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Battle;
using Battle.Attacks;
using Battle.Attacks.AttackBehaviours;
using Battle.Attacks.DamageModifiers;
using Battle.Enemies;
using Battle.EnemyBehaviours;
using Battle.Pachinko;
using Battle.Pachinko.BallBehaviours;
using Battle.PegBehaviour;
using Battle.StatusEffects;
using Cruciball;
using Data;
using DG.Tweening;
using Peglin.Achievements;
using Relics;
using UI;
using UI.OrbDisplay;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

/// <summary>
/// Unity adds AttackManager and EnemyManager alongside this component, so the GetComponent calls
/// for them in Awake find an instance.
/// </summary>
[RequireComponent(typeof(AttackManager))]
[RequireComponent(typeof(EnemyManager))]
public class BattleController : MonoBehaviour
{
    #region TYPES

    public delegate void BattleEvent();
    public delegate void CriticalHitActivated();
    public delegate void PegboardEvent(Vector3 pos);
    public delegate void PersistenceUpdate(int persistenceLevel);
    public delegate void RefreshPotionActivated();
    public delegate void ReloadStarted();

    /// <summary>
    /// A normal turn runs SHOULD_SPAWN, SPAWNING, AWAITING_SHOT, AWAITING_SHOT_COMPLETION,
    /// PRE_ATTACK_SPAWN_CHECK, optionally THROW_BOMBS, DO_ATTACK, ATTACKING,
    /// AWAITING_ENEMY_MOVEMENT, AWAITING_STATUS_EFFECT_ANIMATIONS, AWAITING_ENEMY_CLEANUP, and then
    /// back to SHOULD_SPAWN. Reloads pass through RELOAD_EFFECTS and RELOAD_CORE. Update has no
    /// case for NAVIGATION, NAVIGATION_COMPLETE or AWAITING_POST_BATTLE_CONTROLLER, so the state
    /// holds there until a method sets it again.
    /// </summary>
    public enum BattleState {
        SHOULD_SPAWN = 0,
        SPAWNING = 1,
        AWAITING_SHOT = 2,
        AWAITING_SHOT_COMPLETION = 3,
        ATTACKING = 4,
        THROW_BOMBS = 5,
        AWAITING_ENEMY_MOVEMENT = 6,
        AWAITING_ENEMY_CLEANUP = 7,
        AWAITING_POST_BATTLE_CONTROLLER = 8,
        NAVIGATION = 9,
        NAVIGATION_COMPLETE = 10,
        RELOAD_EFFECTS = 11,
        RELOAD_CORE = 12,
        PRE_ATTACK_SPAWN_CHECK = 13,
        DO_ATTACK = 14,
        AWAITING_STATUS_EFFECT_ANIMATIONS = 15,
    }

    #endregion TYPES

    #region STATIC EVENTS

    /// <summary>
    /// Each static event starts as an empty lambda, so calling Invoke works before any handler has
    /// been added.
    /// </summary>
    public static BattleEvent OnBattleStarted = () => { };
    public static BattleEvent OnBattleEnded = () => { };
    public static CriticalHitActivated onCriticalHitActivated = () => { };
    public static CriticalHitActivated onCriticalHitDeactivated = () => { };
    public static RefreshPotionActivated onRefreshPotionActivated = () => { };
    public static PegboardEvent OnAdditionalBasicPegRequested = pos => { };
    public static ReloadStarted OnReloadStarted = () => { };
    public static Action OnPlayerAttackComplete = () => { };
    public static Action OnTurnComplete = () => { };
    public static Action OnBombThrown = () => { };
    public static Action OnBombDetonated = () => { };
    public static Action OnAttackStarted = () => { };
    public static Action OnOrbDiscarded = () => { };
    public static Action OnVictory = () => { };
    /// <summary>
    /// Set true in Awake and false in OnDisable, so other code can ask whether a battle scene is
    /// live.
    /// </summary>
    public static bool BattleActive = false;
    public static PlayerHealthController.PlayerHealthEvent OnPlayerSelfDamageHealthLost = amount => { };
    public static PersistenceUpdate onOrbAttackEnded = persistenceLevel => { };
    /// <summary>
    /// Set by DrawBall to the drawn orb's remaining persistence, or -1 for a non-persistent orb.
    /// DoEndOfTurnBattleCleanup passes this value minus one to onOrbAttackEnded.
    /// </summary>
    public static int currentBallPersistLevel = 0;

    #endregion STATIC EVENTS

    #region SERIALIZED FIELDS

    [Header("Scene Elements")] 
    [SerializeField] private CruciballManager _cruciballManager;
    [SerializeField] private DeckManager _deckManager;
    [SerializeField] private RelicManager _relicManager;
    [SerializeField] private PredictionManager _predictionManager;
    [SerializeField] private GameObject _navigationOrb;
    [SerializeField] private Transform _playerTransform;
    [SerializeField] private PostBattleController _postBattleController;
    [SerializeField] private Transform _lastSlotSpawnLocation;
    [SerializeField] private StatusEffectData _statusEffectData;
    /// <summary>
    /// Converted from a Vector2, so z is 0. The full offset is added to the player position for
    /// bomb spawns and the attack origin, while EnemyManager receives only its y.
    /// </summary>
    [SerializeField] private Vector3 _playerTransformOffset = new Vector2(1f, .5f);
    
    [SerializeField] private GameObject _tossableBombPrefab;
    [SerializeField] private GameObject _tossableRiggedBombPrefab;
    [SerializeField] private AudioClip _discardOrbClip;
    [SerializeField] private EnemyInfoManager _enemyInfoManager;
    
    
    private AudioSource _audioSource;
    private EnemyManager _enemyManager;
    private AttackManager _attackManager;
    private TargetingManager _targetingManager;
    private DamageCountDisplay _damageCountDisplay;
    private PeglinBattleAnimationController _peglinAnimationController;
    private ScreenShaker _screenShaker;
    
    /// <summary>
    /// Incremented once for each self-damage health loss reported by the player health controller.
    /// </summary>
    public int selfDamageCount;

    [Header("Debug")]
    [SerializeField] private GameObject[] _debugPegBoards;
    [SerializeField] private GameObject _debugBackground;
    /// <summary>
    /// Index into _pegboardInstances for the debug pegboard that is currently shown; Update cycles
    /// it with the N key.
    /// </summary>
    private int _pegboardCount = 0;
    private List<GameObject> _pegboardInstances = new List<GameObject>();
    [Tooltip("Can be set manually for quickly testing specific spawns, but data isn't used when coming from the map.")]
    [SerializeField] private WaveGroup[] _waveGroups;
    [SerializeField] private List<StarterSpawn> _starterSpawns;
    [SerializeField] private PegLayout _pegLayout;

    [HideInInspector] public Vector2 pachinkoBallSpawnLocation = Vector2.zero;

    /// <summary>
    /// Regular and rigged bomb damage. GetBombDamage swaps in the two cruciball values when
    /// DecreasedBombDamage is on.
    /// </summary>
    private float _baseBombDamage = 50f;
    private float _cruciballBombDamage = 35f;
    private float _baseRiggedBombDamage = 150f;
    private float _cruciballRiggedBombDamage = 100f;
    /// <summary>
    /// Scales bulk screen shake per bomb landing. For example, 3 enemies give 3 × 50 × 0.8 = 120,
    /// whatever kind the bomb is.
    /// </summary>
    public float BombScreenshakeMod = .8f;
    
    [Header("Unity Events")]
    public UnityEvent OnDeckShuffled;

    #endregion SERIALIZED FIELDS
    
    #region PRIVATE FIELDS

    private PlayerHealthController _playerHealthController;
    private PlayerStatusEffectController _playerStatusEffectController;
    /// <summary>
    /// Bombs hit during the current shot that still wait to land. HandlePegActivated raises these
    /// counts, and OnBombDeath lowers them as each lobbed bomb completes.
    /// </summary>
    private int _bombsToThrowRegular;
    private int _bombsToThrowRigged;
    /// <summary>
    /// Battle totals, counted when a lobbed bomb finishes its toss rather than when the bomb peg is
    /// hit.
    /// </summary>
    private int _bombsThrownThisBattleRegular;
    private int _bombsThrownThisBattleRigged;
    /// <summary>
    /// Set when the last live enemy is removed. Each spawner receives it once in SHOULD_SPAWN, and
    /// then it is cleared.
    /// </summary>
    private bool _forceEarlySpawn;
    /// <summary>
    /// Set to 1 when a shot fires, raised for each extra ball created during the shot, and lowered
    /// as balls are destroyed. A shot counts as finished at zero or below once no multihit
    /// animation is running.
    /// </summary>
    private int _remainingPachinkoBalls;
    /// <summary>
    /// Enemy-only turns owed after a reload. While it is above zero, SPAWNING and RELOAD_CORE jump
    /// straight to ATTACKING, and each pass through ATTACKING lowers it by one. A value of 2
    /// therefore gives two enemy turns before the next shot.
    /// </summary>
    private int _skipPlayerTurnCount;
    private bool _spawnAndAwaitShot;
    /// <summary>
    /// The state SPAWNING moves to once every spawner has finished. This lets a respawn slot into
    /// the middle of a shot, a bomb throw or a turn.
    /// </summary>
    private BattleState _postSpawnBattleState = BattleState.AWAITING_SHOT;
    /// <summary>
    /// Set when a reset peg is hit, or a crit peg with CRIT_ALSO_REFRESH. End-of-turn code then
    /// makes sure a usable reset peg still exists.
    /// </summary>
    private bool _hitResetPegThisTurn;
    /// <summary>
    /// Keeps THROW_BOMBS from starting ThrowAllBombs more than once, and marks when to wait for the
    /// bombs to land.
    /// </summary>
    private bool _throwingBombs;
    /// <summary>
    /// Counts reloads in this battle, incremented at RELOAD_EFFECTS. FREE_RELOAD is offered only
    /// while it is 0, and reload damage scales with it.
    /// </summary>
    private int _reloadCount;
    /// <summary>
    /// Set when an enemy carrying WinWhenDestroyed dies. Every victory check treats this as a win,
    /// even if other enemies or spawns remain.
    /// </summary>
    private bool _victoryTriggeringEnemyKilled;
    /// <summary>
    /// Time since the shot fired, and how many INFLIGHT_DAMAGE procs have been granted for it; both
    /// are reset in ShotFired.
    /// </summary>
    private float _pachinkoShotTimer;
    private int _inflightRelicProcCount;

    /// <summary>
    /// Static so the criticalActive property can read it. OnDisable, EndBattle, ArmNavigationBall
    /// and end-of-turn cleanup set it back to 0.
    /// </summary>
    private static int _criticalHitCount = 0;
    
    /// <summary>
    /// Static so CurrentBattleState and AwaitingShotCompletion can be read without an instance.
    /// Awake and OnEnable set it back to SHOULD_SPAWN.
    /// </summary>
    private static BattleState _battleState = BattleState.SHOULD_SPAWN;

    /// <summary>
    /// Pegs whose IsDelayedDeath was true when hit, each listed once. They are resolved after the
    /// attack in ResetDelayedDeathPegs, or hard-reset by ResetField.
    /// </summary>
    private List<Peg> _delayedDeathPegs = new List<Peg>();

    #endregion PRIVATE FIELDS
    
    #region STATE FIELDS

    private GameObject _activePachinkoBall;
    /// <summary>
    /// The last aim is passed to the next ball's Init. The non-rotated aim feeds the AIM_LIMITER
    /// setup, defaulting to down-right before any shot.
    /// </summary>
    private Vector2 _previousAimVector = Vector2.zero;
    private Vector2 _previousNonRotatedAimVector = new Vector2(.5f, -.5f);
    /// <summary>
    /// True when the drawn ball is a repeat shot of a persistent orb past its first follow-up.
    /// RemoveOrbFromDeck leaves the deck alone for such balls.
    /// </summary>
    private bool currentBallIsPersistBonusOrb;
    /// <summary>
    /// Chosen at random in Awake as -1 or 1, and fixed for the battle.
    /// </summary>
    private float _aimLimiterRotationDirection = 1f;
    private PegManager _pegManager;
    private List<Peg> _allPegs = new List<Peg>();
    private int _damageBonus = 0;
    /// <summary>
    /// Accumulated AIM_LIMITER rotation. IncreaseAimLimiterRotation keeps it strictly between -45
    /// and 45.
    /// </summary>
    private float _currentAimLimiterRotation = 0f;
    /// <summary>
    /// One multiplier per counted peg hit in the current shot. NumPegsHit is its count, and
    /// DoAttack clears it.
    /// </summary>
    private List<float> _damageAmounts = new List<float>();
    /// <summary>
    /// Factors multiplied together by damageMultiplier. Unlike _damageAmounts, they survive
    /// DoAttack and are cleared only at end-of-turn cleanup.
    /// </summary>
    private List<float> _damageMultipliers = new List<float>();
    /// <summary>
    /// Enemies already handled by HandleEnemyDestruction, so a repeated destruction event for the
    /// same enemy does nothing more.
    /// </summary>
    private List<Enemy> _destroyedEnemies = new List<Enemy>();
    private int _slimedPegCount = 0;
    private int _slimedPegAmountToTriggerAchievement = 5;
    /// <summary>
    /// Replaced in Awake by the peg layout's values. ArmNavigationBall treats a coordinate at or
    /// below -20 as not overridden.
    /// </summary>
    private Vector2 _navOverride = new Vector2(float.MinValue, float.MinValue);
    private List<Spawner> _spawners = new List<Spawner>();
    /// <summary>
    /// Number of MultihitRoutine coroutines in progress. AWAITING_SHOT_COMPLETION waits until it
    /// reaches zero.
    /// </summary>
    private int _ongoingMultihitAnimations;
    private DontPopSpecialPegsOnHit _activeOrbDontPopSpecialPegsOnHit;
    public int NumPegsHit => _damageAmounts.Count;

    /// <summary>
    /// Discards used this turn, compared with MaxDiscardedShots. It is reset when a shot resolves,
    /// when an attack starts and on reload.
    /// </summary>
    public int NumShotsDiscarded = 0;

    #endregion STATE FIELDS
    
    #region PUBLIC PROPERTIES

    public PredictionManager PredictionManager { get => _predictionManager;
        protected set => _predictionManager = value;
    }

    public AttackManager attackManager => _attackManager;

    public PegLayout pegLayout => _pegLayout;
    
    public PlayerHealthController PlayerHealthController { get => _playerHealthController; protected set => _playerHealthController = value; }

    /// <summary>
    /// True while at least one crit has been activated this turn.
    /// </summary>
    public static bool criticalActive => _criticalHitCount > 0;

    public int bombsThrownThisBattleRegular => _bombsThrownThisBattleRegular;

    public int bombsThrownThisBattleRigged => _bombsThrownThisBattleRigged;

    public static float BALL_DRAW_ANIM_TIME = 0.4f;

    public static float MULTIHIT_DISPLAY_DELAY = 0.22f;

    public static BattleState CurrentBattleState {
        get => _battleState;
        set => _battleState = value;
    }

    public GameObject activePachinkoBall => _activePachinkoBall;
    
    public PegManager pegManager => _pegManager;

    public List<float> damageAmounts => _damageAmounts;

    /// <summary>
    /// Product of every queued multiplier. For example, [1.5, 2] gives 3, and an empty list gives
    /// 1.
    /// </summary>
    public float damageMultiplier { get {
            float mult = 1f;
            if (_damageMultipliers != null && _damageMultipliers.Count > 0) {
                foreach (float m in _damageMultipliers) {
                    mult *= m;
                }
            }

            return mult;
        } }
    
    #endregion PEROPERTIES
    #region BASE METHODS

    /// <summary>
    /// Starts at 1, NO_DISCARD subtracts one and ADDITIONAL_DISCARD adds one. With both relics the
    /// limit is 1, and with NO_DISCARD alone it is 0, so discarding is blocked.
    /// </summary>
    public int MaxDiscardedShots {
        get {
            int shots = 1;

            if (_relicManager != null) {
                if (_relicManager.RelicEffectActive(RelicEffect.NO_DISCARD)) {
                    shots--;
                }

                if (_relicManager.RelicEffectActive(RelicEffect.ADDITIONAL_DISCARD)) {
                    shots++;
                }
            }
            return shots;
        }
    }

    private void Awake()
    {
        BattleActive = true;
        // _battleState is static and outlives the previous battle, so it is reset before anything
        // reads it.
        _battleState = BattleState.SHOULD_SPAWN;
        _aimLimiterRotationDirection = Random.value < .5f ? -1 : 1;
        _audioSource = GetComponent<AudioSource>();
        _screenShaker = Camera.main.GetComponent<ScreenShaker>();
        _enemyManager = GetComponent<EnemyManager>();

        GameObject board;
        int numSlots;

        // Map battle data supplies the layout, waves, starter spawns, board frame, background and
        // slot count. Otherwise the serialized debug fields are used.
        if (StaticGameData.dataToLoad != null && StaticGameData.dataToLoad.GetSceneType() == SceneType.BATTLE) {
            var dataBattle = (MapDataBattle)StaticGameData.dataToLoad;
            _pegLayout = dataBattle.pegLayout;
            _waveGroups = dataBattle.waveGroups;
            _starterSpawns = dataBattle.starterSpawns;
            board = Instantiate(dataBattle.pegboardFrame);

            if (dataBattle.background != null) {
                Instantiate(dataBattle.background);
            }

            numSlots = dataBattle.NumberOfSlots;
            if (dataBattle.battleDoodads != null && dataBattle.battleDoodads.Length > 0) {
                foreach (var doodad in dataBattle.battleDoodads) {
                    // Doodads are parented to the board frame instance.
                    Instantiate(doodad, board.transform);
                }
            }
        }
        else {
            Debug.Log("No Static Data to load, loading defaults or debug info.");
            // The placeholder is replaced by each debug pegboard in turn, so the last one becomes
            // the board. Only the first stays active, for N-key cycling in Update.
            board = new GameObject();
            for (int i = 0; i < _debugPegBoards.Length; i++) {
                board = Instantiate(_debugPegBoards[i]);
                _pegboardInstances.Add(board);
                if (i > 0) board.SetActive(false);
            }

            if (_debugBackground != null) {
                Instantiate(_debugBackground);
            }

            numSlots = -1;
        }

        pachinkoBallSpawnLocation = _pegLayout.BallStartingPosition;
        _navOverride = new Vector2(_pegLayout.navXOverride, _pegLayout.navYOverride);
        _enemyInfoManager = FindObjectOfType<EnemyInfoManager>();
        _enemyInfoManager.Initialize(_waveGroups);
        // One spawner per wave group. The shared last-slot spawn location moves to each wave's
        // spawn point in turn, so the last wave that has one decides it.
        foreach(WaveGroup wave in _waveGroups) {
            _spawners.Add(SpawnerFactory.CreateSpawner(wave, _enemyManager, _statusEffectData, _relicManager, _enemyInfoManager));
            if (wave.spawnPoint != null) {
                _lastSlotSpawnLocation.position = wave.spawnPoint.GetComponent<Spawner>().SpawnPointPosition.position;
            }
        }

        _attackManager = GetComponent<AttackManager>();
        // Static AttackManager counters carry over between battles, so they are zeroed here.
        AttackManager.NumPegsHitThisBattle = 0;
        AttackManager.PreviousAttackDamage = 0f;
        _targetingManager = GetComponent<TargetingManager>();

        var playerPos = _playerTransform.position;
        _targetingManager.Initialize(_enemyManager, _relicManager, playerPos);

        _damageCountDisplay = GetComponent<DamageCountDisplay>();

        // Enemies receive the player position raised by the offset's y, the last-slot spawn
        // position and the slot count (-1 on the debug path).
        _enemyManager.Initialize(
            new Vector2(playerPos.x,
                playerPos.y + _playerTransformOffset.y),
            _lastSlotSpawnLocation.position,
            numSlots,
            _starterSpawns,
            _statusEffectData,
            _relicManager
        );

        // The peg layer becomes a child of this object, so the GetComponentsInChildren calls below
        // find its regular and long pegs. Bombs, including inactive ones, go to PegManager instead
        // of _allPegs.
        var pegLayer = Instantiate(_pegLayout.PegLayoutPrefab, transform);
        _predictionManager.Initialize(pegLayer, board, _relicManager);
        var regPegs = GetComponentsInChildren<RegularPeg>();
        var longPegs = GetComponentsInChildren<LongPeg>();
        _allPegs.AddRange(regPegs);
        _allPegs.AddRange(longPegs);

        _peglinAnimationController = FindObjectOfType<PeglinBattleAnimationController>();

        _pegManager = new PegManager(
            _allPegs,
            GetComponentsInChildren<Bomb>(true), 
            _relicManager, 
            _cruciballManager, 
            this
        );

        // Both player controllers are found under the player transform. The self-damage handler
        // added here is removed in OnDisable.
        _playerHealthController = _playerTransform.GetComponentInChildren<PlayerHealthController>();
        _playerHealthController.OnPlayerSelfDamageHealthLost += HandlePlayerSelfDamageHealthLost;
        
        _playerStatusEffectController = _playerTransform.GetComponentInChildren<PlayerStatusEffectController>();
        _playerStatusEffectController.Init(this, _relicManager, _statusEffectData, _pegManager);
    }

    /// <summary>
    /// Waits until the end of the first frame, then runs battle setup in order: field reset, peg
    /// gold, relic refresh, starting bombs, deck shuffle, orb initialization and damage rolls,
    /// strength bonus, and finally OnBattleStarted.
    /// </summary>
    private IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();
        // The initial ResetField skips the peg reset and its audio, and shuffles crit pegs
        // instead.
        ResetField(true);
        int availableCurrency = CruciballManager.DEFAULT_BATTLE_GOLD;
        if(StaticGameData.dataToLoad != null) {
            MapDataBattle battleInstance = StaticGameData.dataToLoad as MapDataBattle;
            if(battleInstance != null) {
                availableCurrency = _cruciballManager.GetAvailableBattleGold(battleInstance.grantedRelicRarity)
                                        + battleInstance.availableGoldModifier;
            }
        }
        // The addition comes before the doubling. For example, 20 base gold becomes 25 and then 50
        // with both relics.
        if(_relicManager.AttemptUseRelic(RelicEffect.ADDITIONAL_BATTLE_GOLD)) {
            availableCurrency += 5;
        }
        if(_relicManager.AttemptUseRelic(RelicEffect.DOUBLE_COINS_AND_PRICES)) {
            availableCurrency *= 2;
        }
        if(_relicManager.AttemptUseRelic(RelicEffect.START_WITH_BALLWARK)) {
            // The Ballwark relic starts the player with 4 stacks of Ballwark.
            _playerStatusEffectController.ApplyStatusEffect(new StatusEffect(StatusEffectType.Ballwark,4));
        }
        _pegManager.ApplyGoldToPegs(availableCurrency);
        _relicManager.ResetBattleRelics();
        _relicManager.UpdateHealthDependentRelics();

        CheckRelicsForStartingBombCount();
        
        // Each orb in the fresh shuffle is initialized and rolls its damage once at battle start;
        // reloads reroll only with RANDOMLY_ROLL_DAMAGE.
        _deckManager.ShuffleCompleteDeck(true);
        foreach (GameObject deckOrb in _deckManager.shuffledDeck) {
            Attack orb = deckOrb.GetComponent<Attack>();
            orb.Initialize(_playerTransform.position, _attackManager, _relicManager, _deckManager, _cruciballManager, _playerHealthController, _playerStatusEffectController);
            orb.SetRandomRolledDamage();
        }
        _playerStatusEffectController.ApplyStrengthBonus();
        OnBattleStarted?.Invoke();
    }

    /// <summary>
    /// ADDITIONAL_STARTING_BOMBS adds RelicManager.ADDITIONAL_BOMB_AMOUNT pegs to convert.
    /// DOUBLE_BOMBS_ON_MAP doubles that and then adds the active bombs already on the board. With
    /// both relics and 2 existing bombs, 2 × ADDITIONAL_BOMB_AMOUNT + 2 pegs become bombs.
    /// </summary>
    private void CheckRelicsForStartingBombCount() {
        int bombsToStartWith = 0;
        int riggedBombsToStartWith = 0;
        
        if (_relicManager.AttemptUseRelic(RelicEffect.ADDITIONAL_STARTING_BOMBS)) {
            bombsToStartWith += RelicManager.ADDITIONAL_BOMB_AMOUNT;
        }

        if (_relicManager.AttemptUseRelic(RelicEffect.DOUBLE_BOMBS_ON_MAP)) {
            bombsToStartWith *= 2;
            
            //if there's already a set amount of bombs, adding them to the bombs we're about to convert to bombs
            Bomb[] bombs = GetComponentsInChildren<Bomb>();
            bombsToStartWith += bombs.Length;
        }

        if (bombsToStartWith > 0) {
            _pegManager.ConvertPegsToBombs(bombsToStartWith, false);
        }
        if (riggedBombsToStartWith > 0) {
            _pegManager.ConvertPegsToBombs(riggedBombsToStartWith, true);
        }
    }

    /// <summary>
    /// Every handler subscribed here is removed in OnDisable, since the events are static and
    /// outlive this object. The state is reset to a fresh spawn that leads to AWAITING_SHOT.
    /// </summary>
    private void OnEnable() {
        OnAdditionalBasicPegRequested += GrantAdditionalBasicPegSimple;
        PachinkoBall.OnPachinkoBallWallBounce += HandlePachinkoBallWallBounce;
        PachinkoBall.OnPachinkoBallBouncerBounce += HandlePachinkoBallBouncerBounce;
        PachinkoBall.OnShotFired += ShotFired;
        PachinkoBall.OnAdditionalPachinkoBallCreated += AdditionalPachinkoBallCreated;
        PachinkoBall.OnPachinkoBallDestroyed += HandlePachinkoBallDestroyed;
        PachinkoBall.OnPachinkoBallPermanentDestruction += RemoveOrbFromDeck;
        Peg.OnPegActivated += HandlePegActivated;
        Peg.OnPegMultihit += HandlePegMultihit;
        Peg.OnPegAdded += HandlePegAdded;
        PegCoinOverlay.OnCoinCollected += HandleCoinCollected;
        PlayerHealthController.OnHealthDepleted += EndBattle;
        Enemy.OnEnemyDestroyed += HandleEnemyDestruction;
        DeckInfoManager.onShuffleAnimComplete += HandleShuffleAnimComplete;
        OrbDiscardButton.OnOrbDiscardButtonClicked += AttemptOrbDiscard;

        SpawnAchievementCheckers();
        
        _battleState = BattleState.SHOULD_SPAWN;
        _postSpawnBattleState = BattleState.AWAITING_SHOT;
    }

    /// <summary>
    /// Adds the peg-count achievement checker only while that achievement is still locked.
    /// </summary>
    private static void SpawnAchievementCheckers() {
        if (!AchievementData.Achievements[AchievementData.AchievementId.HIT_X_PEGS_IN_ONE_SHOT].Unlocked) {
            GameObject pegCounter = new GameObject("PegCountAchievementChecker");
            pegCounter.AddComponent<PegCountAchievementChecker>();
        }
    }

    /// <summary>
    /// Clears the static crit and coin-collection counters and the battle deck, so the next battle
    /// starts from zero.
    /// </summary>
    private void OnDisable()
    {
        BattleActive = false;
        
        _criticalHitCount = 0;
        PegCoinOverlay.ongoingCoinCollections = 0;

        OnAdditionalBasicPegRequested -= GrantAdditionalBasicPegSimple;
        PachinkoBall.OnPachinkoBallWallBounce -= HandlePachinkoBallWallBounce;
        PachinkoBall.OnPachinkoBallBouncerBounce -= HandlePachinkoBallBouncerBounce;
        PachinkoBall.OnShotFired -= ShotFired;
        PachinkoBall.OnAdditionalPachinkoBallCreated -= AdditionalPachinkoBallCreated;
        PachinkoBall.OnPachinkoBallDestroyed -= HandlePachinkoBallDestroyed;
        PachinkoBall.OnPachinkoBallPermanentDestruction -= RemoveOrbFromDeck;
        Peg.OnPegActivated -= HandlePegActivated;
        Peg.OnPegMultihit -= HandlePegMultihit;
        Peg.OnPegAdded -= HandlePegAdded;
        PegCoinOverlay.OnCoinCollected -= HandleCoinCollected;
        PlayerHealthController.OnHealthDepleted -= EndBattle;
        if (_playerHealthController != null) {
            _playerHealthController.OnPlayerSelfDamageHealthLost -= HandlePlayerSelfDamageHealthLost;
        }
        Enemy.OnEnemyDestroyed -= HandleEnemyDestruction;
        DeckInfoManager.onShuffleAnimComplete -= HandleShuffleAnimComplete;
        OrbDiscardButton.OnOrbDiscardButtonClicked -= AttemptOrbDiscard;
        _deckManager.battleDeck.Clear();
    }

    private void Update() {
        // In debug builds, N hides the current pegboard and shows the next one, wrapping around.
        // With 3 boards, index 2 goes back to 0.
        if (Debug.isDebugBuild && _pegboardInstances.Count > 1 && Input.GetKeyDown(KeyCode.N)) {
            _pegboardInstances[_pegboardCount].SetActive(false);
            _pegboardCount = _pegboardCount + 1 >= _pegboardInstances.Count? 0 : _pegboardCount + 1;
            _pegboardInstances[_pegboardCount].SetActive(true);
        }

        switch (_battleState) {
            case BattleState.SHOULD_SPAWN:
                // Every spawner is called each time this state is entered. The force flag is
                // consumed by one spawn round.
                foreach (Spawner spawner in _spawners) {
                    spawner.Spawn(_forceEarlySpawn);
                }
                if (_forceEarlySpawn) _forceEarlySpawn = false;
                _battleState = BattleState.SPAWNING;
                break;
            case BattleState.SPAWNING:
                bool stillSpawning = false;
                foreach (Spawner spawner in _spawners) {
                    if (spawner.IsSpawning()) {
                        stillSpawning = true;
                        break;
                    }
                }

                // Targeting is enabled once no spawner is still spawning. Skipped turns go
                // straight to enemy attacks; otherwise, except for heal attacks, a victory check
                // runs before moving on.
                if (!stillSpawning) {
                    _targetingManager.SetTargetingStatus(true, _attackManager.GetCurrentAttackTargetingType());
                    if (_skipPlayerTurnCount > 0) {
                        _battleState = BattleState.ATTACKING;
                    } else {
                        if (!_attackManager.isHeal) {
                            if (_victoryTriggeringEnemyKilled || CheckIfAllEnemiesAreDead()) {
                                TriggerVictory();
                                break;
                            }
                        }
                            
                        // Holds in SPAWNING while the deck info display both exists and is
                        // animating. Either one being false lets the state advance.
                        if (!DeckInfoManager.available || !DeckInfoManager.animating) {
                            if (_spawnAndAwaitShot) {
                                _battleState = _postSpawnBattleState;
                                _spawnAndAwaitShot = false;
                            } else {
                                _battleState = _postSpawnBattleState;
                            }
                        }
                    }
                }
                break;
            // Held until ShotFired changes the state. Relic immunity is ended and victory is
            // checked every frame meanwhile.
            case BattleState.AWAITING_SHOT:
                _playerHealthController.EndRelicImmunity();
                if (_victoryTriggeringEnemyKilled || CheckIfAllEnemiesAreDead()) {
                    TriggerVictory();
                }
                break;
            case BattleState.AWAITING_SHOT_COMPLETION:
                // The shot resolves once every ball is gone and all multihit displays are done. If
                // all enemies are dead, a heal still goes to DO_ATTACK so it lands; otherwise the
                // game wins, or it moves to the spawn check before attacking.
                if (_remainingPachinkoBalls <= 0 && _ongoingMultihitAnimations <= 0) {
                    //this is definitely going to bite me later but...
                    bool enemiesAreDead = (_victoryTriggeringEnemyKilled || CheckIfAllEnemiesAreDead());
                    if (!_attackManager.isHeal && enemiesAreDead) {
                        TriggerVictory();
                    } else if (_attackManager.isHeal && enemiesAreDead) {
                        _battleState = BattleState.DO_ATTACK;
                    } else {
                        NumShotsDiscarded = 0;
                        _battleState = BattleState.PRE_ATTACK_SPAWN_CHECK;
                    }
                } else {
                    // INFLIGHT_DAMAGE grants one extra basic peg per 1.75 s of flight. At 3.6 s,
                    // floor gives 2, so procs catch up at one per frame. Vector3.zero makes
                    // GrantAdditionalBasicPeg use the live ball's position.
                    _pachinkoShotTimer += Time.deltaTime;
                    if (_relicManager.RelicEffectActive(RelicEffect.INFLIGHT_DAMAGE)) {
                        if (Mathf.Floor(_pachinkoShotTimer / 1.75f) > _inflightRelicProcCount) {
                            _relicManager.AttemptUseRelic(RelicEffect.INFLIGHT_DAMAGE);
                            _inflightRelicProcCount++;
                            GrantAdditionalBasicPeg(Vector3.zero);
                        }
                    }

                    //okay so i know this is awful. fight me
                    if (!_enemyManager.EnemiesAnimating() && _enemyManager.Enemies.Count == 0) {
                        _spawnAndAwaitShot = true;
                        _battleState = BattleState.SHOULD_SPAWN;
                        _postSpawnBattleState = BattleState.AWAITING_SHOT_COMPLETION;
                    }
                }
                break;
            case BattleState.PRE_ATTACK_SPAWN_CHECK:
                // With no enemies left, a spawn runs first, and its post-spawn state goes on to
                // bombs or to the attack.
                if(!_enemyManager.EnemiesActing && _enemyManager.Enemies.Count == 0) {
                    if(_bombsToThrowRegular > 0 || _bombsToThrowRigged > 0) {
                        _postSpawnBattleState = BattleState.THROW_BOMBS;
                    } else {
                        _postSpawnBattleState = BattleState.DO_ATTACK;    
                    }
                    _battleState = BattleState.SHOULD_SPAWN;
                } else if (_bombsToThrowRegular > 0 || _bombsToThrowRigged > 0) {
                    _battleState = BattleState.THROW_BOMBS;
                } else {
                    _battleState = BattleState.DO_ATTACK;
                }
                break;
            case BattleState.THROW_BOMBS:
                // Three phases: nothing pending returns to shot completion, which routes through
                // PRE_ATTACK_SPAWN_CHECK again; pending bombs start ThrowAllBombs once; and after
                // every bomb has landed and enemies stop animating, the flag clears. If no enemies
                // survive, a respawn leads directly to DO_ATTACK.
                if(_bombsToThrowRegular == 0 && _bombsToThrowRigged == 0 && !_throwingBombs) {
                    _battleState = BattleState.AWAITING_SHOT_COMPLETION;
                } else if (!_throwingBombs) {
                    _throwingBombs = true;
                    StartCoroutine(ThrowAllBombs());
                } else if (_throwingBombs
                           && _bombsToThrowRegular == 0 
                           && _bombsToThrowRigged == 0
                           && !_enemyManager.EnemiesAnimating()
                ) {
                    _throwingBombs = false;
                    if(_enemyManager.Enemies.Count > 0) {
                        _battleState = BattleState.AWAITING_SHOT_COMPLETION;
                    } else {
                        _spawnAndAwaitShot = true;
                        _battleState = BattleState.SHOULD_SPAWN;
                        _postSpawnBattleState = BattleState.DO_ATTACK;
                    }
                }
                break;
            case BattleState.DO_ATTACK:
                // The attack is issued and the state becomes ATTACKING in the same frame.
                DoAttack();
                StartAttacking();
                break;
            case BattleState.RELOAD_EFFECTS:
                // The count is raised before the check, so the first reload deals RELOAD_DAMAGE ×
                // 1 and the third deals × 3.
                _reloadCount++;
                if(_reloadCount > 0 && _relicManager.AttemptUseRelic(RelicEffect.DAMAGE_ENEMIES_ON_RELOAD)) {
                    DealCheeseDamage();
                }
                _battleState = BattleState.RELOAD_CORE;
                break;
            case BattleState.RELOAD_CORE: 
                // Waits for enemy animations, such as reload damage, to finish before shuffling.
                // It then goes to enemy-only turns, a respawn if the board is empty, or straight
                // to AWAITING_SHOT.
                if(!_enemyManager.EnemiesAnimating()) {
                    ShuffleDeck();
                    if(_skipPlayerTurnCount > 0) {
                        _battleState = BattleState.ATTACKING;
                    } else if(_enemyManager.Enemies.Count == 0) {
                        _postSpawnBattleState = BattleState.AWAITING_SHOT;
                        _battleState = BattleState.SHOULD_SPAWN;
                    } else {
                        _battleState = BattleState.AWAITING_SHOT;
                    }
                }
                break;
            case BattleState.ATTACKING:
                // Once the player attack and all enemy actions are done, victory is checked.
                // Otherwise one owed turn is used up and enemies take their turns.
                if (!_attackManager.IsAttacking()
                    && !_enemyManager.EnemiesActing
                    ) {
                    if (_victoryTriggeringEnemyKilled || CheckIfAllEnemiesAreDead()) {
                        TriggerVictory();
                    } else {
                        _skipPlayerTurnCount--;
                        _enemyManager.TakeTurns();
                        _battleState = BattleState.AWAITING_ENEMY_MOVEMENT;
                        OnPlayerAttackComplete?.Invoke();
                    }
                }
                break;
            case BattleState.AWAITING_ENEMY_MOVEMENT:
                if (!_enemyManager.EnemiesActing) {
                    if (_victoryTriggeringEnemyKilled || CheckIfAllEnemiesAreDead()) {
                        TriggerVictory();
                    } else {
                        _battleState = BattleState.AWAITING_STATUS_EFFECT_ANIMATIONS;
                        // The state is set before ticking, so the next frame waits for the status
                        // effect animations the tick starts.
                        _enemyManager.TickStatusEffects();
                    }
                }
                break;
            case BattleState.AWAITING_STATUS_EFFECT_ANIMATIONS:
                if (!_enemyManager.EnemiesActing) {
                    // End-of-turn cleanup runs for each enemy. AWAITING_ENEMY_CLEANUP then polls
                    // each enemy's CleanupHasFinished.
                    foreach (Enemy enemy in _enemyManager.Enemies) {
                        enemy.DoEndOfTurnCleanup();
                    }
                    _battleState = BattleState.AWAITING_ENEMY_CLEANUP;
                }
                break;
            case BattleState.AWAITING_ENEMY_CLEANUP:
                // Any unfinished enemy sets this flag false.
                bool allEnemiesFinishedCleanup = true;
                foreach (Enemy enemy in _enemyManager.Enemies) {
                    if (!enemy.CleanupHasFinished) {
                        allEnemiesFinishedCleanup = false;
                    }
                }

                //ugh, this is pretty hacky but it seems to do the trick on battle end.
                if (allEnemiesFinishedCleanup) {
                    // TriggerVictory may change the state; the later checks on
                    // AWAITING_ENEMY_CLEANUP keep victory from being overwritten by a reload or a
                    // respawn.
                    if (_victoryTriggeringEnemyKilled || CheckIfAllEnemiesAreDead()) {
                        TriggerVictory();
                    }

                    // Battle-level end-of-turn cleanup runs even when victory was just triggered.
                    DoEndOfTurnBattleCleanup();
                    
                    // A draw or reload is chosen only when no enemy-only turns remain. If it
                    // starts a reload, the state becomes RELOAD_EFFECTS and the respawn below is
                    // skipped.
                    if (_skipPlayerTurnCount <= 0 && _battleState == BattleState.AWAITING_ENEMY_CLEANUP) {
                        ChooseShuffleOrDrawAtEndOfTurn();
                    }

                    _spawnAndAwaitShot = false;
                    if (_battleState == BattleState.AWAITING_ENEMY_CLEANUP) {
                        _postSpawnBattleState = BattleState.AWAITING_SHOT;
                        _battleState = BattleState.SHOULD_SPAWN;
                    }
                }
                break;
        }
        // Runs every frame after the switch. When no enemy is acting, any active enemy at zero
        // health that is not acting triggers a dead-enemy cleanup pass.
        if (!_enemyManager.EnemiesActing) {
            bool deadEnemyFound = false;
            foreach (Enemy availableEnemy in _enemyManager.Enemies) {
                if (!availableEnemy.CurrentlyActing && availableEnemy.CurrentHealth == 0 &&
                    availableEnemy.gameObject.activeInHierarchy) {
                    deadEnemyFound = true;
                    break;
                }
            }

            if (deadEnemyFound) {
                _enemyManager.CleanupDeadEnemies();
            }
        }
    }

    /// <summary>
    /// Extra balls count toward shot completion only while a shot is resolving.
    /// </summary>
    private void AdditionalPachinkoBallCreated() {
        if (_battleState == BattleState.AWAITING_SHOT_COMPLETION) {
            _remainingPachinkoBalls++;
        }
    }

    /// <summary>
    /// Each collected coin, with CONVERT_COIN_TO_DAMAGE, sends the damage accumulated so far to the
    /// targeted enemy without clearing it.
    /// </summary>
    private void HandleCoinCollected(Vector3 position) {
        if (_relicManager.AttemptUseRelic(RelicEffect.CONVERT_COIN_TO_DAMAGE)) {
            TargetingManager.OnDamageTargetedEnemy?.Invoke(_attackManager.GetCurrentDamage(_damageAmounts.ToArray(), damageMultiplier, _damageBonus, _criticalHitCount));
        }
    }

    #endregion BASE METHODS
    
    #region ATTACK FLOW
    
    /// <summary>
    /// Ignored during navigation. MINIMUM_PEGS adds five 1× pegs before anything else. Then the
    /// state moves to shot completion and the aim, the timers and the ball count are reset for this
    /// shot.
    /// </summary>
    private void ShotFired(Vector2 aimVector) {
        if (_battleState == BattleState.NAVIGATION) return;

        _playerHealthController.HideSelfDamagePreview();
        if (_relicManager.AttemptUseRelic(RelicEffect.MINIMUM_PEGS)) {
            for (int i = 0; i < 5; i++) {
                AddPeg(1f);
            }
        }
        
        _battleState = BattleState.AWAITING_SHOT_COMPLETION;
        _previousAimVector = aimVector;
        
        // AIM_LIMITER stores the aim before rotation and advances the rotation that the next drawn
        // ball uses.
        if (_relicManager.RelicEffectActive(RelicEffect.AIM_LIMITER)) {
            PachinkoBall p = activePachinkoBall.GetComponent<PachinkoBall>();
            _previousNonRotatedAimVector = p.preRotatedAimVector;
            IncreaseAimLimiterRotation();
        }

        _pachinkoShotTimer = 0f;
        _inflightRelicProcCount = 0;
        _remainingPachinkoBalls = 1;

        Attack orb = _activePachinkoBall.GetComponent<Attack>();
        PersistentOrb pOrb = _activePachinkoBall.GetComponent<PersistentOrb>();

        if (orb != null) {
            // Exhaust and destroy apply to non-persistent orbs, to orbs whose persist level is 0
            // or less, and to persistent orbs whose remaining persistence is one below their
            // level. With a level of 3, removal happens when 2 remain.
            if (pOrb == null || pOrb.remainingPersistence == pOrb.modifiedPersistLevel - 1 || pOrb.modifiedPersistLevel <= 0) {
                if (orb.ExhaustOnFire) {
                    _deckManager.RemoveOrbFromBattleDeck(_activePachinkoBall);
                }
                else if (orb.DestroyOnFire) {
                    RemoveOrbFromDeck(_activePachinkoBall);
                }
            }
        }
        
        AdjustMaxHPOnFire maxHPAdjuster = _activePachinkoBall.GetComponent<AdjustMaxHPOnFire>();
        if (maxHPAdjuster != null) {
            _playerHealthController.AdjustMaxHealth(maxHPAdjuster.maxHPChange);
        }
        
        AttackDamagesSelf selfDamage = _activePachinkoBall.GetComponent<AttackDamagesSelf>();
        if (selfDamage != null) {
            if (selfDamage.selfDamage > 0) {
                _playerHealthController.DealSelfDamage(selfDamage.selfDamage, selfDamage.blockable, PlayerHealthController.DamageSource.ORB_SELF);
            }
            else if (selfDamage.selfDamage < 0) {
                // A negative self-damage value heals by its size; -3 heals 3.
                _playerHealthController.Heal(selfDamage.selfDamage * -1f);
            }
        }

        // At or below the guaranteed-crit health percent, the relic activates a crit at launch and
        // shows crit text above the ball.
        if (_playerHealthController.playerHealthPercent <= RelicManager.GUARANTEED_CRIT_HEALTH_PERCENT && 
            _relicManager.AttemptUseRelic(RelicEffect.LOW_HEALTH_GUARANTEED_CRIT)){
            ActivateCrit();
            _damageCountDisplay.DisplayCritText(_criticalHitCount, _activePachinkoBall.transform.position + (Vector3.up * .85f),
                _criticalHitCount > 1 && _relicManager.AttemptUseRelic(RelicEffect.CRITS_STACK));
        }

        _deckManager.ModifyStatsOnFire(_activePachinkoBall);
    }

    /// <summary>
    /// Each activation raises the crit count. With CRIT_DAMAGES_ENEMIES and a live ball, all
    /// enemies take the ball's per-peg damage at the new crit count.
    /// </summary>
    private void ActivateCrit() {
        _criticalHitCount++;
        onCriticalHitActivated.Invoke();
        if (_relicManager.AttemptUseRelic(RelicEffect.CRIT_DAMAGES_ENEMIES) && _activePachinkoBall != null) {
            Enemy.OnAllEnemiesDamaged?.Invoke(
                _activePachinkoBall
                    .GetComponent<Attack>()
                    .GetModifiedDamagePerPeg(_criticalHitCount)
            );
        }
    }

    /// <summary>
    /// Steps 8 in the battle's fixed direction and wraps by 90 at ±45. For example, 40 + 8 = 48
    /// becomes -42, and -40 - 8 = -48 becomes 42.
    /// </summary>
    private void IncreaseAimLimiterRotation() {
        _currentAimLimiterRotation += 8 * _aimLimiterRotationDirection;
        if (_currentAimLimiterRotation >= 45f) {
            _currentAimLimiterRotation -= 90f;
        } else if (_currentAimLimiterRotation <= -45f) {
            _currentAimLimiterRotation += 90f;
        }
    }
    
    /// <summary>
    /// Acts on the active ball. It is removed from both the battle deck and the full deck unless
    /// the ball is a persistent bonus shot.
    /// </summary>
    private void RemoveOrbFromDeck(GameObject orb) {
        if (!currentBallIsPersistBonusOrb) {
            _deckManager.RemoveOrbFromBattleDeck(_activePachinkoBall);
            _deckManager.RemoveSpecifiedOrbFromDeck(_activePachinkoBall);
        }
    }

    /// <summary>
    /// Targeting is switched off and the current target (or null) is passed with the accumulated
    /// damage. The per-shot amounts, bonus and ball count are then cleared, while multipliers and
    /// crits stay until end of turn.
    /// </summary>
    private void DoAttack() {
        Enemy target = null;
        NumShotsDiscarded = 0;
        _targetingManager.SetTargetingStatus(false, _attackManager.GetCurrentAttackTargetingType());
        if (_targetingManager.currentTarget != null) {
            target = _targetingManager.currentTarget;
        }
        _attackManager.Attack(target, _damageAmounts.ToArray(), damageMultiplier, _damageBonus, _criticalHitCount);
        _damageAmounts.Clear();
        _damageBonus = 0;
        _remainingPachinkoBalls = 0;
        ResetDelayedDeathPegs();
    }

    /// <summary>
    /// Only long pegs are handled: pegs that should pop are deactivated, enabled ones are
    /// hard-reset, and disabled ones just lose their hit count. The list is then emptied.
    /// </summary>
    private void ResetDelayedDeathPegs() {
        foreach (Peg peg in _delayedDeathPegs) {
            LongPeg lp = peg as LongPeg;
            if (lp) {
                if (lp.ShouldPopPegOnHit()) {
                    lp.SetActiveStatus(false);
                } else if (!lp.IsDisabled()) {
                    lp.HardReset();
                } else {
                    lp.ResetHitCount();
                }
            }
        }

        _delayedDeathPegs.Clear();
    }

    /// <summary>
    /// Queued multipliers apply to every damage calculation until end-of-turn cleanup clears them.
    /// </summary>
    public void AddDamageMultiplier(float mult) {
        _damageMultipliers.Add(mult);
    }

    /// <summary>
    /// Clears crits and multipliers, reports the persistence level minus one (so -1 becomes -2 for
    /// a non-persistent orb), resolves player status effects, and unlocks the one-health
    /// achievement if any enemy sits at exactly 1 health.
    /// </summary>
    private void DoEndOfTurnBattleCleanup() {
        _criticalHitCount = 0;
        onOrbAttackEnded?.Invoke(currentBallPersistLevel - 1);
        _damageMultipliers.Clear();
        OnTurnComplete?.Invoke();
        ResolvePlayerStatusEffects();

        Achievement achievement = AchievementData.Achievements[AchievementData.AchievementId.LEAVE_ENEMY_WITH_ONE_HEALTH];
        if (!achievement.Unlocked) {
            foreach (Enemy enemy in _enemyManager.Enemies) {
                if (enemy.CurrentHealth == 1f) {
                    AchievementManager.Instance.UnlockAchievement(achievement, true);
                }
            }
        }
    }

    /// <summary>
    /// Same transition AWAITING_ENEMY_MOVEMENT makes: the state is set, then enemy status effects
    /// tick.
    /// </summary>
    private void EnemyTurnComplete() {
        _battleState = BattleState.AWAITING_STATUS_EFFECT_ANIMATIONS;
        _enemyManager.TickStatusEffects();
    }

    public void ResolvePlayerStatusEffects() {
        _playerStatusEffectController.ResolveStatusEffects();
    }

    /// <summary>
    /// An empty draw pile, with the deck display not busy, starts a reload. The first reload with
    /// FREE_RELOAD owes no enemy turns and reshuffles special pegs; otherwise enemies get 1 turn,
    /// or 2 with the cruciball extra reload turn. Otherwise special pegs reshuffle, a ball is drawn
    /// if none is usable, and crit state is refreshed.
    /// </summary>
    private void ChooseShuffleOrDrawAtEndOfTurn() {
        //SHUFFLE
        if (_deckManager.shuffledDeck.Count == 0 && (!DeckInfoManager.available || !DeckInfoManager.animating)) {
            if (_reloadCount == 0 && _relicManager.AttemptUseRelic(RelicEffect.FREE_RELOAD)) {
                _skipPlayerTurnCount = 0;
                _pegManager.ShuffleSpecialPegs();
            } else {
                _skipPlayerTurnCount = _cruciballManager.EnemiesGetExtraReloadTurn() ? 2 : 1;
            }
            StartReloading();
        }
        //DRAW
        else {
            _pegManager.ShuffleSpecialPegs();
            if (!DeckInfoManager.available || !DeckInfoManager.animating) {
                if ((_activePachinkoBall == null || !_activePachinkoBall.activeSelf || _activePachinkoBall.GetComponent<PachinkoBall>().IsAwaitingResults())) {
                    DrawBall();
                }
            }

            CheckForForcedCritical();
        }

        // After a reset peg was hit, a new refresh peg is created if none is active and enabled.
        if (_hitResetPegThisTurn) {
            _hitResetPegThisTurn = false;
            if (GetResetPegIndex() < 0) {
                if (Debug.isDebugBuild && !_relicManager.RelicEffectActive(RelicEffect.UNPOPPABLE_PEGS)) Debug.LogWarning("We've somehow ended up with no reset potion this turn. Creating one randomly...");
                _pegManager.CreateRefreshPegs();
            }
        }
    }

    /// <summary>
    /// An orb that does not pop crit pegs keeps crits on, activating one if none is active. Any
    /// other orb clears crits and raises the deactivation event.
    /// </summary>
    private void CheckForForcedCritical() {
        if (_activePachinkoBall == null) {
            return;
        }

        _activeOrbDontPopSpecialPegsOnHit = _activePachinkoBall.GetComponent<DontPopSpecialPegsOnHit>();
        if (_activeOrbDontPopSpecialPegsOnHit != null && _activeOrbDontPopSpecialPegsOnHit.dontPopTheseTypes == Peg.PegType.CRIT) {
            if(_criticalHitCount == 0) {
                ActivateCrit();
            }
        } else {
            _criticalHitCount = 0;
            onCriticalHitDeactivated.Invoke();
        }
    }

    /// <summary>
    /// Reload relics apply first (board refresh, +2 Strength, +1 Balance), then events fire, the
    /// deck reshuffles, damage may reroll, and the previous attack damage is zeroed.
    /// </summary>
    private void ShuffleDeck() {
        if(_relicManager.AttemptUseRelic(RelicEffect.REFRESH_BOARD_ON_RELOAD)) {
            ResetField();
        }
        if(_relicManager.AttemptUseRelic(RelicEffect.STR_ON_RELOAD)) {
            _playerStatusEffectController.ApplyStatusEffect(new StatusEffect(StatusEffectType.Strength, 2));
        }
        if(_relicManager.AttemptUseRelic(RelicEffect.BAL_ON_RELOAD)) {
            _playerStatusEffectController.ApplyStatusEffect(new StatusEffect(StatusEffectType.Balance, 1));
        }
        
        NumShotsDiscarded = 0;
        OnDeckShuffled?.Invoke();
        OnReloadStarted?.Invoke();
        _deckManager.ShuffleBattleDeck();
        ApplyStatChangesToOrbsOnReload();
        
        AttackManager.PreviousAttackDamage = 0f;
    }

    private void ApplyStatChangesToOrbsOnReload() {
        if (_relicManager.AttemptUseRelic(RelicEffect.RANDOMLY_ROLL_DAMAGE)) {
            foreach (GameObject orb in _deckManager.shuffledDeck) {
                Attack att = orb.GetComponent<Attack>();
                att.SetRandomRolledDamage();
            }
        }
    }

    /// <summary>
    /// Damage grows with each reload: RELOAD_DAMAGE × _reloadCount to every enemy.
    /// </summary>
    private void DealCheeseDamage() {
        Enemy.OnAllEnemiesDamaged?.Invoke(RelicManager.RELOAD_DAMAGE * _reloadCount);
    }

    private void HandleShuffleAnimComplete() {
        DrawBall();
    }
    
    #endregion ATTACK FLOW
    
    #region BOMB THROW FLOW
    /// <summary>
    /// Waits for the throw animation's lob point, or skips the wait if OnBombThrown has no
    /// listener. The pending counts are copied first, because OnBombDeath lowers the live counters
    /// as bombs land. Rigged bombs are thrown first, then regular ones, 0.02 s apart.
    /// </summary>
    IEnumerator ThrowAllBombs() {
        bool animationFinished = false;

        PeglinBattleAnimationController.LobPoint lobPointDelegate = () => {animationFinished = true; };
        PeglinBattleAnimationController.OnLobPoint += lobPointDelegate;

        if (OnBombThrown != null) {
            OnBombThrown.Invoke();
        } else {
            Debug.LogWarning("No listener for BattleController.OnBombThrown");
            animationFinished = true;
        }
        
        while (!animationFinished) {
            yield return new WaitForEndOfFrame();
        }

        PeglinBattleAnimationController.OnLobPoint -= lobPointDelegate;

        int totalBombCount = _bombsToThrowRegular;
        int riggedBombCount = _bombsToThrowRigged;
        
        for (int i = 0; i < riggedBombCount; i++) {
            DoBombThrow(true);
            yield return new WaitForSeconds(0.02f);
        }
        
        for (int i = 0; i < totalBombCount; i++) {
            DoBombThrow();
            yield return new WaitForSeconds(0.02f);
        }

        _pegManager.BombsThrown();
    }
    
    /// <summary>
    /// Each lobbed bomb starts at the player position plus the offset. OnBombDeath is subscribed
    /// here and unsubscribes itself when the toss completes.
    /// </summary>
    private void DoBombThrow(bool rigged = false, int totalThrown = 1) {
        BombLob b = Instantiate(rigged ? _tossableRiggedBombPrefab : _tossableBombPrefab, 
            _playerTransform.position + _playerTransformOffset, Quaternion.identity).GetComponent<BombLob>();
        b.Shoot(_peglinAnimationController.EatenBySlimeBoss, totalThrown);
        b.OnBombTossComplete += OnBombDeath;
    }
    
    /// <summary>
    /// Damage is computed once per landing, so bomb relics are tried for each bomb. Each enemy gets
    /// the share 1 / enemy count (4 enemies give 0.25) and its own bomb modifier, which
    /// NO_DAMAGE_REDUCTION raises to at least 1. A shield enemy's shield takes the same hit with
    /// the shield's modifier.
    /// </summary>
    private void OnBombDeath(BombLob bomb) {
        bomb.OnBombTossComplete -= OnBombDeath;
        if(bomb.isRigged) {
            _bombsThrownThisBattleRigged++;
        } else {
            _bombsThrownThisBattleRegular++;
        }
        OnBombDetonated?.Invoke();
        float damagePerEnemy = 1f;
        if(_enemyManager.Enemies.Count > 0) {
            damagePerEnemy = 1f / _enemyManager.Enemies.Count;
        }
        float bombDamage = GetBombDamage(bomb.isRigged);

        foreach (Enemy enemy in _enemyManager.Enemies) {
            float bombDamageMod = enemy.bombDamageMod;
            if (bombDamageMod < 1f && _relicManager.RelicEffectActive(RelicEffect.NO_DAMAGE_REDUCTION)) {
                bombDamageMod = 1f;
            }
            
            enemy.Damage(bombDamage, false, damagePerEnemy, bombDamageMod);
            if (enemy is ShieldEnemy) {
                BarricadeEnemy shield = (enemy as ShieldEnemy).shield;
                if (shield != null) {
                    bombDamageMod = shield.bombDamageMod;
                    if (bombDamageMod < 1f && _relicManager.RelicEffectActive(RelicEffect.NO_DAMAGE_REDUCTION)) {
                        bombDamageMod = 1f;
                    }
                    shield.Damage(bombDamage, false, damagePerEnemy, bombDamageMod);
                }
            }

            // BOMBS_APPLY_BLIND blinds only enemies that survive, and enemies with the strength
            // component gain 1 Strength when the bomb kind matches.
            if (enemy.CurrentHealth > 0 && _relicManager.AttemptUseRelic(RelicEffect.BOMBS_APPLY_BLIND)) {
                enemy.ApplyStatusEffect(new StatusEffect(StatusEffectType.Blind, 1),true);
            }

            var addStrengthOnBomb = enemy.GetComponent<EnemyAddStrengthOnBombDetonate>();
            if (addStrengthOnBomb != null) {
                if (bomb.isRigged || !addStrengthOnBomb.onlyRigged) {
                    enemy.ApplyStatusEffect(new StatusEffect(StatusEffectType.Strength, 1), true);
                }
            }
        }

        _screenShaker.BulkDamageScreenShake(_enemyManager.Enemies.Count * _baseBombDamage * BombScreenshakeMod);

        // A rigged bomb hurts the player with screen shake blocked, and the previous blocked flag
        // is restored afterwards. Each kind lowers its own pending counter, which THROW_BOMBS
        // waits on.
        if (bomb.isRigged) {
            bool blockedScreenShake = _screenShaker.blocked;
            _screenShaker.blocked = true;
            _bombsToThrowRigged--;
            _playerHealthController.DealSelfDamage(GetRiggedBombSelfDamage());
            _screenShaker.blocked = blockedScreenShake;
        } else {
            _bombsToThrowRegular--;
        }
    }

    /// <summary>
    /// 3 damage, or 5 with the cruciball increase, minus any reduction on the active orb. For
    /// example, 5 - 2 gives 3.
    /// </summary>
    private float GetRiggedBombSelfDamage() {
        float selfDamage = _cruciballManager.IncreasedRiggedDamage() ? 5 : 3;
        if (_activePachinkoBall != null) {
            if (_activePachinkoBall.TryGetComponent<ReduceRiggedDamageThisTurn>(out var riggedDamageReducer)) {
                selfDamage -= riggedDamageReducer.reductionAmount;
            }
        }
        return selfDamage;
    }
    #endregion BOMB THROW FLOW
    #region BALL HIT PEG EVENTS
    
    /// <summary>
    /// During navigation, losing the ball restarts navigation. Otherwise it counts down the balls
    /// the shot is waiting for.
    /// </summary>
    private void HandlePachinkoBallDestroyed(PachinkoBall pBall) {
        if (_battleState == BattleState.NAVIGATION) {
            ResetNavigationAfterFailure();
        } else {
            _remainingPachinkoBalls--;
        }
    }

    public bool IsNavigating() {
        return _battleState == BattleState.NAVIGATION;
    }

    public void NavigationSuccessful() {
        _battleState = BattleState.NAVIGATION_COMPLETE;
    }
    
    /// <summary>
    /// Clears hits from the failed run, removes cleared pegs, spawns a fresh navigation ball and
    /// resolves player status effects.
    /// </summary>
    public void ResetNavigationAfterFailure() {
        damageAmounts.Clear();
        RemoveClearedPegs();
        ArmNavigationBall();
        ResolvePlayerStatusEffects();
    }

    /// <summary>
    /// Works only while awaiting a shot. At the discard limit, NO_DISCARD is still triggered
    /// through AttemptUseRelic, but the conditions below then fail.
    /// </summary>
    private void AttemptOrbDiscard() {
        if (_battleState != BattleState.AWAITING_SHOT) {
            return;
        }

        if (NumShotsDiscarded >= MaxDiscardedShots) {
            _relicManager.AttemptUseRelic(RelicEffect.NO_DISCARD);
        }
        
        if (_activePachinkoBall != null && _activePachinkoBall.GetComponent<PachinkoBall>().available
            && !DeckInfoManager.populatingDisplayOrb
            && !PeglinUI.GameBlockingWindow.windowOpen
                                        && NumShotsDiscarded < MaxDiscardedShots
        ) {
            _audioSource.PlayOneShot(_discardOrbClip);
            DamageSelfOnDiscard dmgSelfOnDiscard = _activePachinkoBall.GetComponent<DamageSelfOnDiscard>();
            if (dmgSelfOnDiscard != null) {
                // Negative discard self-damage heals; positive damage is blockable unless the orb
                // marks it unblockable.
                if (dmgSelfOnDiscard.selfDamage < 0) {
                    _playerHealthController.Heal(dmgSelfOnDiscard.selfDamage * -1);
                } else if (dmgSelfOnDiscard.selfDamage > 0) {
                    _playerHealthController.DealSelfDamage(dmgSelfOnDiscard.selfDamage, !dmgSelfOnDiscard.unblockable, PlayerHealthController.DamageSource.ORB_SELF);
                }
            }

            // The discarded ball's aim carries over to the next ball, just as a fired shot's does.
            PachinkoBall pBall = _activePachinkoBall.GetComponent<PachinkoBall>();
            _previousAimVector = pBall.aimVector;
            _previousNonRotatedAimVector = pBall.preRotatedAimVector;
            
            NumShotsDiscarded++;

            if (_activePachinkoBall.GetComponent<RefreshBoardOnDiscard>() != null) {
                ResetField();
            }

            if (_activePachinkoBall.GetComponent<ShuffleSpecialPegsOnDiscard>() != null) {
                _pegManager.ShuffleSpecialPegs(true);
            }

            OnOrbDiscarded?.Invoke();
            _deckManager.ClearCurrentPersistCharges(_activePachinkoBall.GetComponent<PersistentOrb>());

            // An empty draw pile destroys the ball and reloads. Owed enemy turns are set unless
            // this is the first reload and FREE_RELOAD applies; the relic is only tried while
            // _reloadCount is 0. Otherwise the next orb is drawn.
            if (_deckManager.shuffledDeck.Count == 0) {
                if (_activePachinkoBall != null) {
                    DestroyCurrentBall();
                }
                if (_reloadCount > 0 || !_relicManager.AttemptUseRelic(RelicEffect.FREE_RELOAD)) {
                    _skipPlayerTurnCount = _cruciballManager.EnemiesGetExtraReloadTurn() ? 2 : 1;
                }
                StartReloading();
            } else {
                DrawBall();
            }
        }
    }

    #endregion BALL HIT PEG EVENTS
    #region CALLS FROM ATTACK MANAGER

    /// <summary>
    /// Enters ATTACKING and announces the attack start.
    /// </summary>
    private void StartAttacking() {
        _battleState = BattleState.ATTACKING;
        OnAttackStarted?.Invoke();
    }

    /// <summary>
    /// Reloads always begin with the relic effects step.
    /// </summary>
    private void StartReloading() {
        _battleState = BattleState.RELOAD_EFFECTS;
    }

    /// <summary>
    /// Same as StartAttacking, but delayed to the end of the current frame.
    /// </summary>
    private IEnumerator DelayStartAttacking() {
        yield return new WaitForEndOfFrame();
        _battleState = BattleState.ATTACKING;
        OnAttackStarted();
    }

    #endregion CALLS FROM ATTACK MANAGER
    #region TIMELINE CALLS

    /// <summary>
    /// Ignored during navigation unless SUPER_BOOTS is active. Each counted wall bounce adds a
    /// basic peg at the bounce point and tries SUPER_BOOTS for its proc.
    /// </summary>
    private void HandlePachinkoBallWallBounce(Vector3 pos) {
        if (_battleState == BattleState.NAVIGATION && !_relicManager.RelicEffectActive(RelicEffect.SUPER_BOOTS)) return;
        if (_relicManager.AttemptUseRelic(RelicEffect.WALL_BOUNCES_COUNT)) {
            GrantAdditionalBasicPeg(pos);
            _relicManager.AttemptUseRelic(RelicEffect.SUPER_BOOTS);
        }
    }
    
    private void HandlePachinkoBallBouncerBounce(Vector3 pos) {
        if (_battleState == BattleState.NAVIGATION && !_relicManager.RelicEffectActive(RelicEffect.SUPER_BOOTS)) return;
        if (_relicManager.AttemptUseRelic(RelicEffect.BOUNCERS_COUNT)) {
            GrantAdditionalBasicPeg(pos);
            _relicManager.AttemptUseRelic(RelicEffect.SUPER_BOOTS);
        }
    }
    #endregion TIMELINE CALLS

    #region PEG EVENTS
    /// <summary>
    /// Outside a shot or navigation, only reset pegs do anything, and they reset the field at once.
    /// During a shot, delayed-death pegs are recorded once and each peg type adds its effect.
    /// </summary>
    private void HandlePegActivated(Peg.PegType type, Peg peg) {
        if (peg == null) {
            return;
        }
        
        if (_battleState != BattleState.AWAITING_SHOT_COMPLETION && _battleState != BattleState.NAVIGATION) {
            if (type == Peg.PegType.RESET) {
                ResetField();
            }
            return;
        }

        if (peg.IsDelayedDeath() && !_delayedDeathPegs.Contains(peg)) {
            _delayedDeathPegs.Add(peg);
        }

        bool isCrit = false;
        bool resetTheField = false;
        bool useResetAtEndOfFrame = false;
        // Crit and reset pegs add a damage entry only with POTION_PEGS_COUNT. Bomb pegs add none
        // and just queue a throw of their kind, and every other type adds its multiplier and buff.
        switch (type) {
            case Peg.PegType.CRIT:
                isCrit = true;
                if (_relicManager.AttemptUseRelic(RelicEffect.CRIT_ALSO_REFRESH)) {
                    _hitResetPegThisTurn = true;
                    resetTheField = true;
                    peg.Reset(true);
                } else if (_relicManager.AttemptUseRelic(RelicEffect.UNPOPPABLE_PEGS)) {
                    peg.Reset(true);
                    peg.AddBounce(1);
                }
                if (_relicManager.AttemptUseRelic(RelicEffect.POTION_PEGS_COUNT)) {
                    AddPeg(peg.DamageMultiplier, peg.buffAmount);
                }
                break;
            case Peg.PegType.BOMB:
                Bomb b = peg as Bomb;
                if (b != null && b.isRigged) {
                    _bombsToThrowRigged++;
                } else {
                    _bombsToThrowRegular++;
                }
                break;
            case Peg.PegType.RESET:
                if (_relicManager.AttemptUseRelic(RelicEffect.REFRESH_ALSO_CRIT)) {
                    isCrit = true;
                }
                _hitResetPegThisTurn = true;
                resetTheField = true;
                if (_relicManager.AttemptUseRelic(RelicEffect.POTION_PEGS_COUNT)) {
                    AddPeg(peg.DamageMultiplier, peg.buffAmount);
                }
                break;
            default:
                AddPeg(peg.DamageMultiplier, peg.buffAmount);
                break;
        }

        // The field reset is deferred to the end of the frame, after the current hit has been
        // processed.
        if (resetTheField) {
            StartCoroutine(ResetFieldAtEndOfFrame(useResetAtEndOfFrame));
        }

        // Hits from an orb with EmptyAction are counted but get no crit or number display.
        if (_activePachinkoBall.GetComponent<EmptyAction>() != null) {
            return;
        }
        if (isCrit) {
            ActivateCrit();
            _damageCountDisplay.DisplayCritText(_criticalHitCount, peg.GetCenterOfPeg() + (Vector3.up * .85f), 
                _criticalHitCount > 1 && _relicManager.AttemptUseRelic(RelicEffect.CRITS_STACK));
        }

        float damageToDisplay = _attackManager.GetCurrentDamage(_damageAmounts.ToArray(),
            damageMultiplier, _damageBonus, _criticalHitCount, true);

        // During navigation, numbers show only with SUPER_BOOTS, and then as a heal showing the
        // peg count. Heal attacks show healing, and all other shots show the running damage.
        if (_battleState == BattleState.NAVIGATION) {
            if (_relicManager.AttemptUseRelic(RelicEffect.SUPER_BOOTS)) {
                _damageCountDisplay.DisplayHeal(_damageAmounts.Count, peg.GetCenterOfPeg());
                return;
            } 
        } else if (_attackManager.isHeal) {
            _damageCountDisplay.DisplayHeal(damageToDisplay, peg.GetCenterOfPeg());
            return;
        } else {
            _damageCountDisplay.DisplayDamage(damageToDisplay, peg.GetCenterOfPeg());
        }
    }

    /// <summary>
    /// Non-bomb pegs join _allPegs and the peg manager; bombs go only to the manager.
    /// </summary>
    private void HandlePegAdded(GameObject newPeg) {
        Peg peg = newPeg.GetComponent<Peg>();
        if (peg.pegType != Peg.PegType.BOMB) {
            _allPegs.Add(peg);
            if (_pegManager != null) {
                _pegManager.AddPeg(peg);
            }
        } else if (_pegManager != null) {
            _pegManager.AddBomb(peg as Bomb);
        }
    }
    private void HandlePegMultihit(Peg.PegType pegType, Peg peg, int multihitLevel) {
        StartCoroutine(MultihitRoutine(pegType, peg, multihitLevel));
    }

    /// <summary>
    /// Each extra hit waits 0.22 s and raises OnPegActivated again, so a level of 3 takes 0.66 s. A
    /// reset peg repeats as a regular hit, heal slime heals 1 per repeat, and the counter keeps the
    /// shot open until the loop ends.
    /// </summary>
    private IEnumerator MultihitRoutine(Peg.PegType pegType, Peg peg, int multihitLevel) {
        _ongoingMultihitAnimations++;
        for (int i = 0; i < multihitLevel; i++) {
            yield return new WaitForSeconds(MULTIHIT_DISPLAY_DELAY);
            
            //decoupling pegtype and peg behaviour, so we can have symmetry w/ orbs without ruining functioning special pegs
            Peg.PegType finalPegType = pegType == Peg.PegType.RESET? Peg.PegType.REGULAR : pegType;
            Peg.OnPegActivated?.Invoke(finalPegType, peg);

            if (peg.slimeType == Peg.SlimeType.HealSlime) {
                PlayerHealthController.OnExternalHealRequested?.Invoke(1f);
            }
            
            peg.CheckForRelicBuff();
        }

        _ongoingMultihitAnimations--;
    }

    /// <summary>
    /// Each active relic doubles the multiplier: low health with LOW_HEALTH_INCREASED_DAMAGE and
    /// DOUBLE_DAMAGE_HURT_ON_PEG. A 1× peg with both becomes 4×.
    /// </summary>
    private void AddPeg(float multiplier, int damageBonus = 0) {
        if(_playerHealthController.CurrentHealth / _playerHealthController.MaxHealth <= RelicManager.LOW_HEALTH_DOUBLE_DAMAGE
           && _relicManager.AttemptUseRelic(RelicEffect.LOW_HEALTH_INCREASED_DAMAGE)
        ) {
            multiplier *= 2;
        }
        if(_relicManager.RelicEffectActive(RelicEffect.DOUBLE_DAMAGE_HURT_ON_PEG)) {
            multiplier *= 2;
        }
        _damageAmounts.Add(multiplier);
        _damageBonus += damageBonus;
    }
    #endregion PEG EVENTS

    #region GRANT ADDITIONAL BASIC PEG
    /// <summary>
    /// Wrapper with the single-argument signature that OnAdditionalBasicPegRequested expects.
    /// </summary>
    private void GrantAdditionalBasicPegSimple(Vector3 pos) {
        GrantAdditionalBasicPeg(pos);
    }
    
    /// <summary>
    /// A multiplier of 0 or less adds only the bonus and no peg entry; otherwise it gets the same
    /// doublings as AddPeg. The total is then shown at pos, or at the live ball if pos is
    /// Vector3.zero.
    /// </summary>
    public void GrantAdditionalBasicPeg(Vector3 pos, float mult = 1f, int bonus = 0) {
        if (mult > 0) {
            if (_playerHealthController.CurrentHealth / _playerHealthController.MaxHealth <= RelicManager.LOW_HEALTH_DOUBLE_DAMAGE && _relicManager.AttemptUseRelic(RelicEffect.LOW_HEALTH_INCREASED_DAMAGE)) {
                mult *= 2;
            }

            if (_relicManager.RelicEffectActive(RelicEffect.DOUBLE_DAMAGE_HURT_ON_PEG)) {
                mult *= 2;
            }

            _damageAmounts.Add(mult);
        }

        _damageBonus += bonus;

        bool navWithBoots = _battleState == BattleState.NAVIGATION && _relicManager.RelicEffectActive(RelicEffect.SUPER_BOOTS);
        float damageToDisplay = navWithBoots
            ? _damageAmounts.Count
            : _attackManager.GetCurrentDamage(_damageAmounts.ToArray(), damageMultiplier, _damageBonus, _criticalHitCount, true);

        GameObject activePachinkoBall = FindActivePachinkoBall();

        if (pos == Vector3.zero && activePachinkoBall != null) {
            pos = activePachinkoBall.transform.position;
        }

        if (_attackManager.isHeal || navWithBoots) {
            _damageCountDisplay.DisplayHeal(damageToDisplay, pos);
            return;
        }

        _damageCountDisplay.DisplayDamage(damageToDisplay, pos);
    }
    /// <summary>
    /// Prefers the tracked ball if it is not awaiting results. Otherwise it returns the first
    /// tagged ball that is not awaiting results, or null.
    /// </summary>
    private GameObject FindActivePachinkoBall() {
        if (_activePachinkoBall != null && !_activePachinkoBall.GetComponent<PachinkoBall>().IsAwaitingResults()) {
            return _activePachinkoBall;
        }

        GameObject[] pachinkoBalls = GameObject.FindGameObjectsWithTag("PachinkoBall");
        foreach (var ball in pachinkoBalls) {
            PachinkoBall pBall = ball.GetComponent<PachinkoBall>();
            if (!pBall.IsAwaitingResults()) {
                return ball;
            }
        }

        return null;
    }

    #endregion GRANT ADDITIONAL BASIC PEG
    #region ENEMY EVENTS

    /// <summary>
    /// The first event for an enemy marks a possible win, may refresh the board (skipped for
    /// subcomponents), and removes it from targeting and the enemy list. Removing the last enemy
    /// forces an early spawn, and non-minions can raise max HP by 1.
    /// </summary>
    private void HandleEnemyDestruction(Enemy enemy) {
        SteamStatsManager.Instance?.StateChanged(StateChange.ENEMY_BEATEN);
        if (!_destroyedEnemies.Contains(enemy)) {
            _destroyedEnemies.Add(enemy);
        } else {
            return;
        }
        
        if (enemy.GetComponent<WinWhenDestroyed>() != null) {
            _victoryTriggeringEnemyKilled = true;
        }
            
        if(enemy.GetComponent<EnemySubcomponent>() == null && _relicManager.AttemptUseRelic(RelicEffect.REFRESH_BOARD_ON_ENEMY_KILLED)) {
            ResetField();
        }
        
        foreach(Enemy e in _enemyManager.Enemies) {
            if (enemy == e) {
                _targetingManager.RemoveDeadEnemyFromTargets(enemy);
                _enemyManager.RemoveEnemy(enemy);
                e.gameObject.SetActive(false);
                if (_enemyManager.Enemies.Count == 0) {
                    //needed to spawn full group of new enemies when the last enemy is killed with more to spawn
                    //Because if there's one enemy left and the game is marked for spawning enemies, we want it to spawn as much as possible
                    _forceEarlySpawn = true;
                }
                break;
            }
        }

        if (!enemy.enemyTypes.HasFlag(Enemy.EnemyType.Minion) && _relicManager.AttemptUseRelic(RelicEffect.GAIN_MAX_HP_ON_ENEMY_DEFEAT)) {
            _playerHealthController.AdjustMaxHealth(1);
        }

        if (enemy.isActiveAndEnabled) {
            enemy.gameObject.SetActive(false);
        }
    }

    private void HandlePlayerSelfDamageHealthLost(float amount)
    {
        selfDamageCount++;
        OnPlayerSelfDamageHealthLost?.Invoke(amount);
    }

    /// <summary>
    /// Victory needs every valid enemy dead and no spawner with spawns left.
    /// </summary>
    private bool CheckIfAllEnemiesAreDead()
    {
        if (_enemyManager.AllValidEnemiesDead())
        {
            foreach (Spawner spawner in _spawners)
            {
                if(spawner.HasSpawnsLeft())
                {
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    #endregion ENEMY EVENTS
    #region CLEANUP EVENTS
    /// <summary>
    /// Also runs on player death through OnHealthDepleted. The state parks in
    /// AWAITING_POST_BATTLE_CONTROLLER, where Update's switch does nothing, and if the player is
    /// dead an open upgrade canvas fades out.
    /// </summary>
    public void EndBattle() {
        _criticalHitCount = 0;
        _battleState = BattleState.AWAITING_POST_BATTLE_CONTROLLER;
        DestroyCurrentBall();

        if (_playerHealthController.CurrentHealth <= 0) {
            if(_postBattleController != null && _postBattleController.gameObject.activeSelf) {
                _postBattleController.upgradeOptionsCanvas.GetComponent<CanvasGroup>().DOFade(0f, .4f);
            }
        }
        
        OnBattleEnded?.Invoke();
    }

    /// <summary>
    /// A dead player gets no victory. While enemies hold victory-blocking operations, the state is
    /// parked and a coroutine polls each frame before completing.
    /// </summary>
    public void TriggerVictory() {
        SteamStatsManager.Instance?.StateChanged(StateChange.ENCOUNTER_BEATEN);
        if (_playerHealthController.CurrentHealth <= 0) return;
        if (_enemyManager.ongoingVictoryBlockingOperations > 0) {
            _battleState = BattleState.AWAITING_POST_BATTLE_CONTROLLER;
            StartCoroutine(WaitForVictoryBlockers());
        } else {
            CompleteVictory();
        }
    }

    private IEnumerator WaitForVictoryBlockers() {
        while (_enemyManager.ongoingVictoryBlockingOperations > 0) {
            yield return null;
        }
        CompleteVictory();
    }
    
    /// <summary>
    /// Ends the battle, then opens the win timeline on the final node or the post-battle controller
    /// otherwise.
    /// </summary>
    private void CompleteVictory() {
        AttackManager.PreviousAttackDamage = 0f;
        EndBattle();
        if (_playerHealthController.CurrentHealth <= 0) return;
        _playerHealthController.EndRelicImmunity();
        OnVictory?.Invoke();
        if (StaticGameData.currentNode != null && StaticGameData.currentNode.isFinalNode) {
            _postBattleController.winTimeline.SetActive(true);
        } else {
            _postBattleController.gameObject.SetActive(true);
        }
    }
    
    /// <summary>
    /// Counts pegs that are cleared and hold no coins, and asks every peg to remove itself if
    /// cleared. The board-clear achievement unlocks when that count equals all pegs.
    /// </summary>
    public void RemoveClearedPegs() {
        var clearCount = 0;
        foreach (Peg peg in _allPegs) {
            if (peg.Cleared && peg.NumCoins() <= 0) {
                clearCount++;
            }

            peg.RemoveIfCleared();
        }

        Achievement achievement = AchievementData.Achievements[AchievementData.AchievementId.CLEAR_PEGBOARD];
        if (clearCount == _allPegs.Count) {
            AchievementManager.Instance.UnlockAchievement(achievement, true);
        }
    }
    
    /// <summary>
    /// Counts cleared pegs regardless of coins, and unlocks the same achievement through the
    /// manager's Unlocker.
    /// </summary>
    public void CheckPegboardClearedAchievement() {
        int clearCount = 0;
        foreach (Peg p in _allPegs) {
            if (p.Cleared) {
                clearCount++;
            }
        }
        Achievement achievement = AchievementData.Achievements[AchievementData.AchievementId.CLEAR_PEGBOARD];
        if (clearCount == _allPegs.Count) {
            AchievementManager.Instance.Unlocker.UnlockAchievement(achievement);
        }
    }

    /// <summary>
    /// Resets the field at the end of the frame, shuffling special pegs when requested and more
    /// than one peg exists.
    /// </summary>
    private IEnumerator ResetFieldAtEndOfFrame(bool shufflePegs = false) {
        yield return new WaitForEndOfFrame();
        ResetField();
        if(shufflePegs && _allPegs.Count > 1) {
            _pegManager.ShuffleSpecialPegs(true);
        }
    }

    public static Action OnBallCreationComplete = () => { };
    
    /// <summary>
    /// The battle-start call skips the peg reset and audio and shuffles crit pegs. Later calls
    /// reset pegs (keeping crit state if active), play reset audio and raise the refresh event.
    /// Delayed-death long pegs are hard-reset except the last hit reset peg, which stays listed for
    /// the next attack.
    /// </summary>
    public void ResetField(bool initialAssignment = false) {
        if (!initialAssignment) {
            _pegManager.ResetPegs(_criticalHitCount > 0);
            Peg.OnPegAudioRequest?.Invoke(Peg.PegType.RESET);
        }

        foreach (Peg peg in _delayedDeathPegs) {
            LongPeg lp = peg as LongPeg;
            if (lp != null && peg != _pegManager.lastHitResetPeg) {
                lp.HardReset();
            }
        }

        _delayedDeathPegs.Clear();

        if (_pegManager.lastHitResetPeg != null) {
            _delayedDeathPegs.Add(_pegManager.lastHitResetPeg);
        }
        _pegManager.CreateRefreshPegs();

        if (initialAssignment) {
            if (_allPegs.Count > 1) {
                _pegManager.ShuffleCritPegs();
            }
        } else {
            onRefreshPotionActivated.Invoke();
        }
    }

    /// <summary>
    /// Index of the first reset peg that is active and enabled, or -1 when there is none.
    /// </summary>
    private int GetResetPegIndex() {
        for (int i = 0; i < _allPegs.Count; i++) {
            if (_allPegs[i].pegType == Peg.PegType.RESET && _allPegs[i].gameObject.activeInHierarchy && !_allPegs[i].IsDisabled()) {
                return i;
            }
        }

        return -1;
    }
    #endregion CLEANUP EVENTS
    #region BALL CONTROL

    /// <summary>
    /// Does nothing while enemies act or after the battle has ended. An empty deck sends the state
    /// to AWAITING_ENEMY_MOVEMENT instead of drawing.
    /// </summary>
    private void DrawBall() {
        if (_enemyManager.EnemiesActing || _battleState == BattleState.AWAITING_POST_BATTLE_CONTROLLER) {
            return;
        }
        DestroyCurrentBall();

        var nextBall = _deckManager.DrawBall();

        if (nextBall != null) {
            // The deck entry is a prefab. Its attack values are copied onto the new instance, and
            // the trajectory preview stays off until ArmBallForShot.
            _activePachinkoBall = Instantiate(nextBall, pachinkoBallSpawnLocation, Quaternion.identity);

            _activePachinkoBall.GetComponent<TrajectorySimulation>().enabled = false;
            PachinkoBall pB = _activePachinkoBall.GetComponent<PachinkoBall>();
            pB.Init(
                _relicManager,
                _previousAimVector,
                _predictionManager,
                _playerStatusEffectController
            );

            //updating attack values
            pB.GetComponent<Attack>().CopyValuesFromDeckAttack(nextBall.GetComponent<Attack>());

            if (_relicManager.RelicEffectActive(RelicEffect.AIM_LIMITER)) {
                pB.InitAimLimiterValues(_previousNonRotatedAimVector, _currentAimLimiterRotation);
            }
            
            PersistentOrb pOrb = _activePachinkoBall.GetComponent<PersistentOrb>();
            currentBallIsPersistBonusOrb = false;
            // With a persist level of 3: 3 remaining gives level -1; 2 gives level 2 and not a
            // bonus orb; 1 gives level 1 and a bonus orb.
            if (pOrb != null && pOrb.remainingPersistence < pOrb.modifiedPersistLevel) {
                currentBallPersistLevel = pOrb.remainingPersistence;
                if (pOrb.remainingPersistence < pOrb.modifiedPersistLevel - 1) {
                    currentBallIsPersistBonusOrb = true;
                }
            } else {
                currentBallPersistLevel = -1;
            }
    
            // The ball scales up from 0.05 to its prefab scale over 0.4 s, and ArmBallForShot runs
            // when the tween completes.
            _activePachinkoBall.transform.DOScale(_activePachinkoBall.transform.localScale, BALL_DRAW_ANIM_TIME)
                .From(Vector3.one * 0.05f).SetEase(Ease.InOutSine).onComplete += ArmBallForShot;

            InitializeAttack(_activePachinkoBall);
            
            ResolveMagnetBehavior();
            CheckForForcedCritical();

            // The preview shows orb self-damage minus 1 with REDUCE_ORB_SELF_DAMAGE. For example,
            // 2 shows 1, while 1 drops to 0 and hides the preview.
            float selfDamage = 0f;
            AttackDamagesSelf attSelfDmg = _activePachinkoBall.GetComponent<AttackDamagesSelf>();
            if (attSelfDmg != null) {
                selfDamage += attSelfDmg.selfDamage;
                if (_relicManager.RelicEffectActive(RelicEffect.REDUCE_ORB_SELF_DAMAGE)) {
                    selfDamage--; //subtract whole points from self damage
                }
            }

            if (selfDamage > 0) {
                _playerHealthController.ShowSelfDamagePreview(selfDamage);
            } else {
                _playerHealthController.HideSelfDamagePreview();
            }

            OnBallCreationComplete?.Invoke();
        } else {
            _battleState = BattleState.AWAITING_ENEMY_MOVEMENT;
        }
    }

    /// <summary>
    /// PEG_MAGNET adds a magnet or re-initializes an existing one with 4 and 8. Without the relic,
    /// an orb's own magnet is set to 0 and 0.
    /// </summary>
    private void ResolveMagnetBehavior() {
        MagnetBehavior magBehav = _activePachinkoBall.GetComponent<MagnetBehavior>();
        if (_relicManager.RelicEffectActive(RelicEffect.PEG_MAGNET)
        && magBehav == null) {
            _activePachinkoBall.AddComponent<MagnetBehavior>().Initialize(4f, 8f);
        } else if(_relicManager.RelicEffectActive(RelicEffect.PEG_MAGNET)
        && magBehav != null) {
            magBehav.Initialize(4f, 8f);
        } else if(magBehav != null) {
            magBehav.Initialize(0, 0);
        }
    }

    /// <summary>
    /// The ball's multiballs are destroyed along with it.
    /// </summary>
    private void DestroyCurrentBall() {
        if (_activePachinkoBall != null) {
            _activePachinkoBall.GetComponent<PachinkoBall>().DestroyMultiballs();
            Destroy(_activePachinkoBall);
        }
    }

    #endregion BALL CONTROL
    #region PEGBOARD MANAGEMENT

    /// <summary>
    /// New pegs join _allPegs as well as the manager, so board-wide loops and achievement counts
    /// include them.
    /// </summary>
    public void AddPegs(List<Peg> newPegs) {
        _allPegs.AddRange(newPegs);
        if (_pegManager != null) {
            _pegManager.AddPegs(newPegs);
        }
    }

    /// <summary>
    /// Bombs go only to the peg manager and never join _allPegs.
    /// </summary>
    public void AddBombs(List<Bomb> newBombs) {
        if (_pegManager != null) {
            _pegManager.AddBombs(newBombs);
        }
    }

    #endregion PEGBOARD MANAGEMENT
    
    #region NAVIGATION STUFF

    /// <summary>
    /// Replaces any ball with the navigation orb and clears crits. An override coordinate above -20
    /// is used; otherwise x falls back to 0 and y to the layout's start. For example, an x override
    /// of -50 spawns at x 0.
    /// </summary>
    public void ArmNavigationBall() {
        if (_activePachinkoBall != null) {
            DestroyCurrentBall();
        }

        _battleState = BattleState.NAVIGATION;

        _criticalHitCount = 0;
        
        Vector2 ballSpawn = pachinkoBallSpawnLocation;
        if (_navOverride.x > -20) {
            ballSpawn.x = _navOverride.x;
        } else {
            ballSpawn.x = 0;
        }

        if (_navOverride.y > -20) {
            ballSpawn.y = _navOverride.y;
        }

        _activePachinkoBall = Instantiate(_navigationOrb, ballSpawn, Quaternion.identity);

        PachinkoBall pB = _activePachinkoBall.GetComponent<PachinkoBall>();
        pB.Init(
            _relicManager,
            Vector3.zero,
            _predictionManager,
            _playerStatusEffectController
        );

        // AIM_LIMITER advances here as well, so each navigation attempt rotates the limit.
        if (_relicManager.RelicEffectActive(RelicEffect.AIM_LIMITER)) {
            IncreaseAimLimiterRotation();
            pB.InitAimLimiterValues(_previousNonRotatedAimVector, _currentAimLimiterRotation);
        }

        _activePachinkoBall.GetComponent<TrajectorySimulation>().enabled = false;
            
        _activePachinkoBall.transform.DOScale(_activePachinkoBall.transform.localScale, BALL_DRAW_ANIM_TIME)
            .From(Vector3.one * 0.05f).SetEase(Ease.InOutSine).onComplete += ArmNavigationBallForShot;        
    }

    /// <summary>
    /// Resets every regular and long peg before a navigation run.
    /// </summary>
    public void PreparePegsForNavigation() {
        foreach (Peg peg in _allPegs) {
            peg.Reset();
        }
    }

    #endregion NAVIGATION STUFF

    #region BALL UTILS

    /// <summary>
    /// Multiball level is the MATRYOSHKA level, if that relic is active, plus the orb's own level.
    /// The trajectory preview is enabled only after arming.
    /// </summary>
    public void ArmBallForShot() {
        int multiballLevel = _relicManager.RelicEffectActive(RelicEffect.MATRYOSHKA) ? _relicManager.MATRYOSHKA_MULTIBALL_LEVEL : 0;

        var multiball = _activePachinkoBall.GetComponent<Multiball>();
        if (multiball != null) {
            multiballLevel += multiball.multiballLevel;
        }

        var ball = _activePachinkoBall.GetComponent<PachinkoBall>();
        ball.multiballLevel = multiballLevel;

        ball.Arm();
        ball.SetTrajectorySimulationRadius();
        _activePachinkoBall.GetComponent<TrajectorySimulation>().enabled = true;
    }

    public void ArmNavigationBallForShot() {
        _activePachinkoBall.GetComponent<PachinkoBall>().Arm();
        _activePachinkoBall.GetComponent<TrajectorySimulation>().enabled = true;
    }
    
    /// <summary>
    /// RANDOM_STATUS_EFFECT_ON_HIT adds its component to each newly drawn instance. The attack
    /// originates at the player position plus the offset.
    /// </summary>
    private void InitializeAttack(GameObject ball) {
        Attack att = ball.GetComponent<Attack>();
        
        if (_relicManager.RelicEffectActive(RelicEffect.RANDOM_STATUS_EFFECT_ON_HIT)) {
            att.gameObject.AddComponent<AddRandomStatusEffectOnHit>();
        }
        
        _attackManager.Initialize(att, _enemyManager, pegManager);

        Vector2 playerCenter = _playerTransform.position + _playerTransformOffset;
        att.Initialize(playerCenter, _attackManager, _relicManager, _deckManager, _cruciballManager, _playerHealthController, _playerStatusEffectController);
    }

    public static bool AwaitingShotCompletion() {
        return _battleState == BattleState.AWAITING_SHOT_COMPLETION;
    }

    /// <summary>
    /// Regular with cruciball, both damage relics and BOMBS_RESPAWN gives 35 + 10 + 15 - 15 = 45. A
    /// rigged bomb with the same relics plus ALL_BOMBS_RIGGED gives (100 + 10) × 2 = 220. The
    /// result never goes below 0.
    /// </summary>
    private float GetBombDamage(bool rigged = false) {
        float damage = rigged ? _baseRiggedBombDamage : _baseBombDamage;
        if(_cruciballManager.DecreasedBombDamage()) {
            damage = rigged ? _cruciballRiggedBombDamage : _cruciballBombDamage;
        }
        if(_relicManager.AttemptUseRelic(RelicEffect.ADDITIONAL_BOMB_DAMAGE)) {
            damage += 10f;
        }
        if(_relicManager.AttemptUseRelic(RelicEffect.ADDITIONAL_BOMB_DAMAGE2)) {
            damage += 15f;
        }
        if(_relicManager.AttemptUseRelic(RelicEffect.BOMBS_RESPAWN)) { 
                   damage += -15;
        }
        if(rigged && _relicManager.AttemptUseRelic(RelicEffect.ALL_BOMBS_RIGGED)) {
            damage *= 2;
        }
            
        return Mathf.Max(damage, 0);
    }

    #endregion BALL UTILS
}
