/*
 * Runs one battle enemy: its health, its status effects, its attacks and its damage handling, with
 * attacks and animations driven by coroutines. Enemies talk to each other and to the battle
 * through static delegates, and each enabled enemy subscribes to the buff-all, heal-all,
 * damage-all and damaged events in OnEnable. Initialize must run before combat, because it fetches
 * the Animator, renderer, UI and managers and sets max health, and Start and the coroutines read
 * these. A hit flows from DamageWithTypeMods or SimpleDamage into Damage, then into
 * PlayDamagedAnimation, which calls EndAction and, at zero health, raises OnEnemyDestroyed. The
 * CurrentlyActing and _animationHasFinished flags link the coroutines with Update, animation
 * events and the enemy manager's turn flow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Cruciball;
using I2.Loc;
using Peglin.Achievements;
using Peglin.ClassSystem;
using Battle.Attacks;
using Battle.Enemies.Attacks;
using Battle.Enemies.Behaviours;
using Battle.Enemies.StatusEffects;
using Battle.EnemyBehaviours;
using Battle.StatusEffects;
using NaughtyAttributes;
using PeglinUtils.Locators;
using Relics;
using Saving;
using UnityEngine.UI;
using MoreMountains.Tools;

namespace Battle.Enemies
{
	/// <summary>
	/// Animator and AudioSource are required because Initialize fetches both with GetComponent, and
	/// the attack and damage coroutines drive them without further checks.
	/// </summary>
	[RequireComponent(typeof(Animator))]
	[RequireComponent(typeof(AudioSource))]
	public class Enemy : MonoBehaviour
	{
		/// <summary>
		/// Upper bound in seconds for PlayDamagedAnimation. One timer covers both the wait for the
		/// damaged or death animation and the later wait for the audio source to stop.
		/// </summary>
		private const float DEATH_ANIM_TIMEOUT = 3.0f;
		
		/// <summary>
		/// Bit flags, so one enemy can belong to several categories. For example Slime | Boss is 1
		/// + 128 = 129. HasFlag tests single bits: Boss and Miniboss choose improved health, and
		/// Slime and Plant allow flat relic damage bonuses.
		/// </summary>
		[FlagsAttribute] public enum EnemyType { None     = 0, Slime    = 1 << 0, Plant  = 1 << 1, Humanoid = 1 << 2,
                                        			Flying   = 1 << 3, Material = 1 << 4, Beast = 1 << 5,
                                            		Miniboss = 1 << 6, Boss     = 1 << 7, Eldritch = 1 << 8,
		                                            Minion   = 1 << 9
		                                         }
		
		/// <summary>
		/// Defaults to true, and only this class or a subclass can change it because the setter is
		/// protected.
		/// </summary>
		public bool CleanupHasFinished { get; protected set; } = true;
		public delegate void EnemyClicked(Enemy enemy);
		/// <summary>
		/// Static, so it is shared by every enemy instance; OnMouseDown raises it with the clicked
		/// enemy.
		/// </summary>
		public static EnemyClicked OnEnemyClicked;
		
		public delegate void EnemyDestroyed(Enemy enemy);
		/// <summary>
		/// Raised at the end of PlayDamagedAnimation when health is zero, and unconditionally by
		/// ForceDestruction.
		/// </summary>
		public static EnemyDestroyed OnEnemyDestroyed;

		public delegate void EnemySpawned(Enemy enemy);
		/// <summary>
		/// Raised inside Initialize after health is set and before the health bar is first drawn.
		/// </summary>
		public static EnemySpawned OnEnemySpawned;
		
		public delegate void EnemyAttacked(float damage, Enemy enemy, PlayerHealthController.DamageSource source = PlayerHealthController.DamageSource.ENEMY_ATTACK);
		/// <summary>
		/// Carries the damage dealt to the player. A blind miss reports 0, and OnDisable also
		/// raises it with the damage of a projectile still in flight.
		/// </summary>
		public static EnemyAttacked OnEnemyAttack;
		
		public delegate void EnemyDamaged(Enemy enemy, float damage = 0.0f);
		/// <summary>
		/// CheckForOverkill on every enabled enemy is subscribed here, so each enemy hears about
		/// every hit. The value passed is the damage left after Ballwark.
		/// </summary>
		public static EnemyDamaged OnEnemyDamaged;
		
		public delegate void EnemyTurnComplete();
		/// <summary>
		/// An instance event, unlike the others, so it belongs to this enemy only. It signals that
		/// this enemy's action has ended and is raised only by EndAction.
		/// </summary>
		public EnemyTurnComplete OnEnemyTurnCompleted;
		
		public delegate void HealEnemies(float healAmount);
		/// <summary>
		/// Every enabled enemy subscribes Heal, so one invocation heals all of them. Heal skips
		/// enemies at zero health.
		/// </summary>
		public static HealEnemies OnEnemiesHealed;
		
		public delegate void BuffAllEnemies(int buffAmount);
		/// <summary>
		/// Every enabled enemy subscribes AddDamageBuff, which turns the amount into Strength
		/// stacks.
		/// </summary>
		public static BuffAllEnemies OnAllEnemiesBuffed;
		
		public delegate void DamageAllEnemies(float damageAmount);
		/// <summary>
		/// Every enabled enemy subscribes SimpleDamage, so one invocation hits all of them without
		/// screenshake.
		/// </summary>
		public static DamageAllEnemies OnAllEnemiesDamaged;

		protected delegate void MeleeAttackFinished();
		/// <summary>
		/// Static and shared. MeleeAttack raises it after EndAction, and only if the attacker is
		/// still alive.
		/// </summary>
		protected static MeleeAttackFinished OnMeleeAttackFinished;
		
		[Header("References")]
		[SerializeField] protected CruciballManager _cruciballManager;

		/// <summary>
		/// Leave this null for enemies that use a boss bar. Initialize then takes a bar from the
		/// object tagged BossHealthBar.
		/// </summary>
		public GameObject HealthBarObj;
		/// <summary>
		/// A value above zero picks that boss bar slot directly. Zero falls back to
		/// currentBossIconIndex.
		/// </summary>
		public int BossHealthBarIndex = 0;
		private UpdateSlider HealthBarSlider;
		
		public GameObject Projectile;
		/// <summary>
		/// Added to transform.position to get the projectile spawn point, and also passed to
		/// Projectile.Fire.
		/// </summary>
		public Vector3 ProjectileStartOffset;
		
		/// <summary>
		/// Reads the SpriteRenderer on every access rather than caching it.
		/// </summary>
		public Color DefaultInfoSpriteColor => GetComponent<SpriteRenderer>().color;
		[Tooltip("Used by certain things like upcoming enemy previews. Maybe bestiary in the future.")]
		public Sprite DefaultInfoSprite;

		protected const string DAMAGED_ANIMATION_STATE = "damaged";
		protected const string DEATH_ANIMATION_STATE   = "death";
		protected const string CHARGE_ANIMATION_STATE  = "charge";
		protected const string CHARGE_COUNT_ANIMATION_STATE = "charge_count";
		
		[Header("Enemy Properties")]
		[HideInInspector] public float CurrentHealth = 100f;
		private float _previousHealth                = 100f;
		/// <summary>
		/// Initialize picks this from StartingHealth or StartingHealthFirstCruciball, and a relic
		/// can then replace it with a random value.
		/// </summary>
		private float _maxHealth                     = 100f;
		[EnumFlags] public EnemyType enemyTypes;
		public float StartingHealth                 = 100f;
		public float StartingHealthFirstCruciball   = 150f;
		public float DamagePerMeleeAttack           = 5f;
		public float DamagePerRangedAttack          = 2f;
		public int AttackRange                      = 1;
		[Tooltip("Should this enemy be destroyed after its attack")]
		public bool destroyAfterAttack              = false;
		[ReadOnly] public bool CurrentlyActing      = false;
		[Tooltip("How many tiles should this enemy try to move?")]
		public int defaultMovement                  = 1;
		[Tooltip("How far can this enemy move if it needs to squeeze past a non-moving enemy?")]
		public int MaxMovement                      = 2;
		public bool IsFlying                        = false;
		[Tooltip("Related to teleport enemies.")]
		public bool FreeMovement                    = false;
		[Tooltip("Takes X turns to attack.")]
		public int AttackChargeLength               = 0;
		/// <summary>
		/// Counts the charge turns taken so far. A value above zero when Start runs marks an enemy
		/// that begins the battle already charging.
		/// </summary>
		public int currentChargeTime                = 0;
		
		[Tooltip("Allow this unit to take different amounts of damage from projectile attacks")]
		public float projectileAttackDamageMod      = 1.0f;
		
		[Tooltip("Allow this unit to take different amounts of damage from targeted/spell attacks")]
		public float spellAttackDamageMod           = 1.0f;
		
		[Tooltip("Allow this unit to take different amounts of damage from Bomb AoE damage")]
		public float bombDamageMod                  = 1.0f;
		
		/// <summary>
		/// Passed to the player's status effect controller each time a melee hit lands and is not a
		/// blind miss.
		/// </summary>
		[SerializeField] protected StatusEffect[] _meleeAppliedStatusEffects; 
		/// <summary>
		/// ApplyStatusEffect rejects any effect whose type is listed here before it stacks or adds
		/// anything.
		/// </summary>
		[SerializeField] protected StatusEffectImmunity _statusEffectImmunities;

        //<summary
        // AI/movement flags
        // Default thinking: is this enemy likely to be a mage or rogue (i.e. ranged) or a warrior (melee).
        //</summary>
        
        [Tooltip("Can this unit move to try and melee attack or should it just stand and shoot?")]
        public bool IsOnlyRanged = false;

        [Tooltip("Should this unit move up to melee range or is it preferred or equal to stay ranged?")]
        public bool RangeOverMelee = false;
        
        [Tooltip("Override for enemies that can move up to Peglin but should use their ranged attack as a melee attack.")]
        public bool useRangedAttackForMelee = false;
        
        [Tooltip("Enemies with this property must be targeted before anything else.")]
        public bool targetLock;
        public bool targetByDefault;
        public bool untargetable;
        public bool ignoreForVictoryCheck;
        public bool ignoreAutoTarget;

        //<summary
        // Protected components
        //</summary>
        
        protected Animator _anim;
        
        private SpriteRenderer _renderer;
        
        //<summary
        // UI and animation references
        //</summary>
        
        [Header("UI Elements")]
        [SerializeField] private TMPro.TextMeshProUGUI _healthText;
				
		/// <summary>
		/// The vine animation played by PlayThornedAnimation. Its end handler calls EndAction.
		/// </summary>
		[SerializeField] protected OneShotAnimation _vineAnimation;
        
        /// <summary>
        /// An optional child object that Heal switches on.
        /// </summary>
        private HealAnimLocator _healAnim;

        private Canvas _enemyUICanvas;
        protected TargetingUI _targetingUI;
        /// <summary>
        /// Saved in OnEnable so ResetLockedTargetUIPosition can put the targeting UI back after
        /// ShakeLockedTargetUI shakes it.
        /// </summary>
        private Vector3 _targetingUIInitialPosition;

        [Tooltip("For boss enemies, allow us to override the skull icon on the healthbar.")]
        [SerializeField]
        private Sprite _bossHealthBarOverrideIcon;

        [SerializeField] private Color _healTextColor = Color.green;
        [SerializeField] private Color _bossHealthBarOverrideColor = Color.white;

        //<summary
        // Audio sources
        //</summary>
        
        [Header("Audio")]
        [SerializeField] protected EnemySfx _enemySfx;
        protected AudioSource _audioSource;

        //<summary
        // Behaviour flags
        //</summary>
        
        //<summary
        // Protected variables
        //</summary>
        
        protected bool _meleeAttackMadeContact;
        /// <summary>
        /// Cleared when an animation starts. It is set again either by the AnimationHasFinished
        /// animation callback or by Update once the base layer state's normalizedTime reaches 1.
        /// The coroutines wait on it.
        /// </summary>
        protected bool _animationHasFinished = true;
        /// <summary>
        /// Invoked by PlaySpawningAnimation. It is a multicast delegate built up through
        /// RegisterOnSpawnAnimationEnd.
        /// </summary>
        protected Action _cbOnSpawnAnimationEnd = null;
        /// <summary>
        /// Invoked with this enemy as the last step of PlayDamagedAnimation, after any destruction
        /// event.
        /// </summary>
        protected Action<Enemy> _cbOnDamagedAnimationEnd = null;
        protected FloatingText _floatingText;
        protected StatusEffectIconManager _statusEffectUI;
        /// <summary>
        /// Holds at most one entry per StatusEffectType, because ApplyStatusEffect adds intensity
        /// to an existing entry instead of adding a second one.
        /// </summary>
        private List<StatusEffect> _statusEffects = new List<StatusEffect>();
        
        //<summary
        // Attack variables
        //</summary>
        
        [Header("Attack Data")]
        [SerializeField] protected EnemyAttack _enemyAttack;

        /// <summary>
        /// Damage per Thorned stack dealt to any enemy that touches this one, in OnTriggerEnter2D.
        /// </summary>
        [HideInInspector] public float brambleDamage = 8;
        
        //<summary
        // Manager references
        //</summary>
        
        protected EnemyManager _enemyManager;
        protected RelicManager _relicManager;

        //<summary
        // Screenshake variables
        //</summary>
        
        protected Camera _camera;
        private ScreenShaker _screenShaker;
        /// <summary>
        /// True only when the camera has a ScreenShaker and that shaker is blocked.
        /// </summary>
        protected bool screenShakeBlocked => _screenShaker != null && _screenShaker.blocked;
		
		[Header("ScreenShake")]
        public float screenShakeDurationMin         = 0.7f;
        public float screenShakeDurationMax         = 1.1f;
        public float screenShakeIntensityBase       = 1f;
        public float screenShakeIntensityMax        = 2.5f;
		[Tooltip("What damage base should be used as a reference to determine the screenshake intensity(300 damage is a ton against a slime but little against the demon wall, for example)")]
        public float screenShakeIntensityReference  = 350f;

        //<summary
        // Support components (strange names because they do desgins, sorry)
        //</summary>
        
        private BuffAlliesBehaviour _buffAlliesBehaviour;
        private HealAlliesBehaviour _healAlliesBehaviour;

        /// <summary>
        /// Set only while SimpleProjectileAttack waits for its projectile to land. OnDisable uses
        /// it to report the damage and release the victory-blocking operation.
        /// </summary>
        private Projectile _inflightProjectile;

        /// <summary>
        /// Achievement entries are looked up once per enemy when the object is constructed.
        /// </summary>
        Achievement achOneDamage              = AchievementData.Achievements[AchievementData.AchievementId.DEAL_EXACTLY_ONE_DAMAGE];
        Achievement achExactDamage            = AchievementData.Achievements[AchievementData.AchievementId.DEAL_EXACT_DAMAGE_TO_ENEMY];
        Achievement achBrambleForTurns        = AchievementData.Achievements[AchievementData.AchievementId.BRAMBLE_ENEMY_FOR_X_TURNS];
        Achievement achDealXDamage            = AchievementData.Achievements[AchievementData.AchievementId.DEAL_X_DAMAGE_IN_ONE_SHOT];
        
        private int _brambleTurnCounter       = 0;
        /// <summary>
        /// Number of resolutions in a row with Thorned active that unlock the bramble achievement.
        /// </summary>
        private int _brambleAchievementTurnsNeeded = 6;
        /// <summary>
        /// Damage threshold, after the flat relic bonuses, for the one-shot damage achievement in
        /// DamageWithTypeMods.
        /// </summary>
        private int _damageToUnlockAchievement = 9000;

        /// <summary>
        /// Used as the boss bar index when BossHealthBarIndex is zero, and then incremented on this
        /// instance.
        /// </summary>
        [HideInInspector] public int currentBossIconIndex = 0;

        /// <summary>
        /// Counts attacks that get past the stun, death and missing-attack checks, charge turns
        /// included. It is passed to the projectile's status scaling.
        /// </summary>
        private int _numAttacks = 0;
        
        /// <summary>
        /// Set when RangedAttack fires a trigger. Update then skips its finish check for that
        /// frame, because the state info still describes the old state. Update clears the flag a
        /// frame later.
        /// </summary>
        private bool _animTriggeredThisFrame = false;
        
        /// <summary>
        /// An optional component that caps the damage of each hit. Null means there is no cap.
        /// </summary>
        private LimitDamageTaken _limitDamage;

	    public EnemyManager enemyManager => _enemyManager; 
	    public RelicManager relicManager => _relicManager;

	    /// <summary>
	    /// ToArray returns a new array, so callers cannot add to or remove from the internal list
	    /// through it.
	    /// </summary>
	    public StatusEffect[] StatusEffects => _statusEffects.ToArray();

        public float maxHealth => _maxHealth;

        /// <summary>
        /// Virtual so subclasses can report that they cannot be healed.
        /// </summary>
        public virtual bool CanBeHealed => true;

        protected virtual void Awake()
        {
	        _limitDamage = GetComponent<LimitDamageTaken>();
        }
        
        // Start is called before the first frame update
        void Start()
        {
	        // For encounters where the enemy sees you coming and prepares an attack
	        if (currentChargeTime > 0)
	        {
		        // _anim is assigned in Initialize, so Initialize must run before the first frame.
		        // The extra increment moves a pre-set charge of 1 to 2 before it is sent to the
		        // animator.
		        _anim.SetBool(CHARGE_ANIMATION_STATE, true);
		        currentChargeTime++;
		        _anim.SetInteger(CHARGE_COUNT_ANIMATION_STATE, currentChargeTime);
	        }
        }
        
        protected virtual void OnEnable()
        {
	        // Each subscription here is matched by a removal in OnDisable, so disabled enemies
	        // stop receiving broadcast buffs, heals and damage.
	        OnAllEnemiesBuffed += AddDamageBuff;
	        OnEnemyDamaged += CheckForOverkill;
	        OnEnemiesHealed += Heal;
	        OnAllEnemiesDamaged += SimpleDamage;
	        
	        // The true argument includes inactive children, so a hidden targeting UI is still
	        // found. Later code uses _targetingUI without a null check.
	        _targetingUI = GetComponentInChildren<TargetingUI>(true);
	        _targetingUIInitialPosition = _targetingUI.transform.position;

	        _enemyUICanvas = GetComponentInChildren<Canvas>(true);
        }
        
        protected virtual void OnDisable()
        {
	        OnAllEnemiesBuffed -= AddDamageBuff;
	        OnEnemyDamaged -= CheckForOverkill;
	        OnEnemiesHealed -= Heal;
	        OnAllEnemiesDamaged -= SimpleDamage;

			// Stop battle from freezing if we disable the Enemy while its projectile is in flight
			if (_inflightProjectile != null) 
			{
				// A disabled behaviour's coroutines stop, so SimpleProjectileAttack would never
				// report its hit or release its operation. This reports the damage and releases
				// the operation here instead.
				OnEnemyAttack?.Invoke(_inflightProjectile.damage, this);
				_enemyManager.ResolveVictoryBlockingOperation();
			}
        }
        
        private void Update()
        {
	        // A fallback way to detect the end of an animation. When the base layer is not
	        // transitioning and its current state has played through once (normalizedTime >= 1),
	        // the animation counts as finished. The exception is a frame in which a trigger was
	        // just set.
	        if (!_animationHasFinished && _anim.IsInTransition(0) == false)
	        {
		        if (_anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1 && !_animTriggeredThisFrame)
			        _animationHasFinished = true;
	        }
	        
	        if (_animTriggeredThisFrame)
		        _animTriggeredThisFrame = false;
        }
        
		/// <summary>
		/// Must be called before combat. It caches components and managers, attaches a boss bar if
		/// needed, sets max health, fills current health and announces the spawn.
		/// </summary>
		public virtual void Initialize(StatusEffectData statusEffectData, EnemyManager enemyManager, RelicManager relicManager)
		{
			_anim = GetComponent<Animator>();
			_renderer = GetComponent<SpriteRenderer>();
			_floatingText = GetComponentInChildren<FloatingText>(true);
			_statusEffectUI = GetComponentInChildren<StatusEffectIconManager>(true);
			_audioSource = GetComponent<AudioSource>();
			_enemyManager = enemyManager;
			_relicManager = relicManager;

            _camera = Camera.main;
            _screenShaker = _camera.GetComponent<ScreenShaker>();
            
            _healAnim = GetComponentInChildren<HealAnimLocator>(true);
            _buffAlliesBehaviour = GetComponent<BuffAlliesBehaviour>();
            _healAlliesBehaviour = GetComponent<HealAlliesBehaviour>();
            	
			if(HealthBarObj == null)
			{
                // Boss bars are CanvasGroup children of the tagged object, inactive ones included.
                // The chosen bar fades in over one second, and its text becomes the health label.
                CanvasGroup[] healthBars = GameObject.FindGameObjectWithTag("BossHealthBar").GetComponentsInChildren<CanvasGroup>(true);
                // For example, BossHealthBarIndex 2 selects bar 2. A value of 0 uses
                // currentBossIconIndex, which is 0 by default, and then increments it.
                int index = BossHealthBarIndex > 0 ? BossHealthBarIndex : currentBossIconIndex++;
                HealthBarObj = healthBars[index].gameObject;
                healthBars[index].DOFade(1, 1f);
                _healthText = HealthBarObj.GetComponentInChildren<TMPro.TextMeshProUGUI>();

                if(_bossHealthBarOverrideIcon != null)
                {
                    Image bossIcon = HealthBarObj.GetComponentInChildren<BossHealthBarIconLocator>(true).GetComponent<Image>();
                    bossIcon.sprite = _bossHealthBarOverrideIcon;
                    bossIcon.color = _bossHealthBarOverrideColor;
                }

                // Hide the upcoming enemy view if there is a second boss fight
                if (BossHealthBarIndex == 1) {
	                UpcomingEnemyViewLocator upcomingEnemyView = FindObjectOfType<UpcomingEnemyViewLocator>();
	                if (upcomingEnemyView != null)
	                {
		                upcomingEnemyView.gameObject.SetActive(false);
	                }
                }
            }

            if (_statusEffectUI != null)
	            _statusEffectUI.EffectData = statusEffectData;

            // Without a manager the enemy logs an error and falls back to StartingHealth.
            if(_cruciballManager == null)
            {
                Debug.LogError("Enemy with no Cruciball Manager assigned! " + name);
                _maxHealth = StartingHealth;
            }
            else
            {
                // The manager decides from the boss and miniboss flags whether the higher
                // StartingHealthFirstCruciball value applies.
                if (_cruciballManager.EnemyShouldUseImprovedHealth(enemyTypes.HasFlag(EnemyType.Boss), enemyTypes.HasFlag(EnemyType.Miniboss)))
                    _maxHealth = StartingHealthFirstCruciball;
                else
                    _maxHealth = StartingHealth;
            }

            if (_relicManager.RelicEffectActive(RelicEffect.RANDOM_ENEMY_HEALTH))
            {
                // The relic replaces max health with a random value from 1 up to 2.5 times max
                // health, rounded up. A max of 100 becomes anything from 1 to 250.
                _maxHealth = Mathf.Ceil(UnityEngine.Random.Range(1f, _maxHealth * 2.5f));
            }
            
            // Health starts full only after max health has been settled by the cruciball and relic
            // checks.
            CurrentHealth = maxHealth;
            _previousHealth = CurrentHealth;
            // Found under HealthBarObj. UpdateHealthBar does nothing when no slider is present.
            HealthBarSlider = HealthBarObj.GetComponentInChildren<UpdateSlider>();
            
			// Disable the player targeting icon
			_targetingUI.SetTargeting(false);
			
			OnEnemySpawned?.Invoke(this);
			UpdateHealthBar();
			SetHealthAnim();
		}
        
        /// <summary>
        ///  Applies all status effects to an enemy. Effect can be applied multiple times with increasing effect.
        /// </summary>
        /// <param name="statusEffect"></param>
        public void ApplyStatusEffect(StatusEffect statusEffect, bool allowKnockOnEffects = true)
        {
            // Effects with no type, or with an intensity of zero or less, are ignored.
            if (statusEffect.EffectType == StatusEffectType.None || statusEffect.Intensity <= 0) { return; }
            
            if (_statusEffectImmunities != null)
            {
	            foreach (StatusEffectType immunity in _statusEffectImmunities.Immunities) {
		            if (statusEffect.EffectType == immunity) { 
			            return;
		            }
	            }
            }
            
            // Stacking: an effect of an existing type adds its intensity to the stored entry, and
            // the passed object is dropped. For example, Poison 3 followed by Poison 2 leaves a
            // single Poison 5.
            foreach(StatusEffect status in _statusEffects)
            {
                if (status.EffectType == statusEffect.EffectType)
                {
                    status.Intensity += statusEffect.Intensity;
                    CheckForPoisonAchievement(status);
                    if (_statusEffectUI != null) _statusEffectUI.UpdateStatusEffects(StatusEffects);
                    if (allowKnockOnEffects) CheckForKnockOnEffects(statusEffect);
                    return;
                }
            }
			
			// The passed instance itself is stored. Later changes made through that reference
			// change this enemy's effect.
			_statusEffects.Add(statusEffect);
            if (allowKnockOnEffects)
				CheckForKnockOnEffects(statusEffect);
            
            if (_statusEffectUI != null) 
	            _statusEffectUI.UpdateStatusEffects(StatusEffects);
        }
        
        /// <summary>
        /// Increments the intensity of ALL status effects.
        /// </summary>
        /// <param name="amt"></param>
        public void IncrementAllStatusEffects(int amt = 1) {
            // Iterates a copy, because a knock-on effect of ApplyStatusEffect (Blind adding
            // Thorned) can add to _statusEffects.
            foreach(StatusEffect statusEffect in _statusEffects.ToArray())
            {
                // Only effects with at least one stack are increased. Each goes through
                // ApplyStatusEffect, so immunities, the poison achievement and knock-on effects
                // all apply.
                if (statusEffect.Intensity >= 1) {
	                StatusEffect status = new StatusEffect(statusEffect.EffectType, amt);
	                
	                ApplyStatusEffect(status, true);
                }
            }
		}
		
		/// <summary>
		/// Multiplies the intensity of the matching entry. If there is no entry of that type,
		/// nothing happens.
		/// </summary>
		public void IncrementStatusEffectMultiplier(StatusEffectType type, int multiplier)
		{
            foreach(StatusEffect status in _statusEffects)
            {
                if (status.EffectType == type)
                {
                    status.Intensity *= multiplier;
					CheckForPoisonAchievement(status);
                    _statusEffectUI?.UpdateStatusEffects(StatusEffects);
                    return;
                }
            }
		}
        
        private void CheckForKnockOnEffects(StatusEffect statusEffect)
        {
            // The relic check runs on every application, whatever the effect type. Blind adds
            // Thorned 1 unless Thorned is already present, and Thorned adds Blind 2. Both knock-on
            // applications pass false, so they cannot trigger further knock-on effects.
            if (_relicManager.AttemptUseRelic(RelicEffect.BLIND_BRAMBLE_COMBO))
            {
                if (statusEffect.EffectType == StatusEffectType.Blind && !HasEffect(StatusEffectType.Thorned))
                {
                    ApplyStatusEffect(
                        new StatusEffect(
                            StatusEffectType.Thorned,
                            1),
                        false);
                }
                else if (statusEffect.EffectType == StatusEffectType.Thorned)
                {
                    ApplyStatusEffect(
                        new StatusEffect(
                            StatusEffectType.Blind,
                            2),
                        false);
                }
            }
        }

        /// <summary>
        /// Applies and decrements status effects on this enemy.
        /// </summary>
        /// <returns>Returns true if a poison effect was resolved.</returns>
        public bool ResolveStatusEffects()
        {
            // Each Poison entry deals POISON_DAMAGE_MULTIPLIER times its intensity, with no
            // screenshake and ignoring Ballwark.
            bool poisonResolved = false;
            List<StatusEffect> statusEffectsToRemove = new List<StatusEffect>();
            foreach (StatusEffect status in _statusEffects)
            {
                if (status.EffectType == StatusEffectType.Poison)
                {
                    poisonResolved = true;
                    Damage(StatusEffectData.POISON_DAMAGE_MULTIPLIER * status.Intensity, 
						   screenshake: false,
                           audioScale: 1.0f,
                           damageMod: 1.0f,
                           unblockable: true);
                }

                // Perishable effects lose one stack per resolution. Those that reach zero are
                // collected and removed after the loop, because removing from a List while
                // iterating it throws.
                if (StatusEffect.IsStatusEffectPerishable(status.EffectType))
                {
                    // The bramble achievement check sees the intensity from before this turn's
                    // decrement.
                    if (!achBrambleForTurns.Unlocked && status.EffectType == StatusEffectType.Thorned)
	                    CheckForBrambledAchievement(status.Intensity);
	                
                    status.Intensity -= 1;
                    if (status.Intensity <= 0)
                    {
                        statusEffectsToRemove.Add(status);
                    }
                }
            }
            _statusEffectUI?.UpdateStatusEffects(StatusEffects);
            foreach (StatusEffect status in statusEffectsToRemove)
            {
                _statusEffects.Remove(status);
            }

            return poisonResolved;
        }
        
        /// <summary>
        /// Counts resolutions in a row with Thorned active. The counter resets when this resolution
        /// uses the last stack. For example, Thorned 6 resolves at 6, 5, 4, 3, 2 and 1; the sixth
        /// pass unlocks the achievement, then the counter resets.
        /// </summary>
        private void CheckForBrambledAchievement(int intensity)
        {
	        _brambleTurnCounter++;
	        if (_brambleTurnCounter >= _brambleAchievementTurnsNeeded)
		        AchievementManager.Instance.UnlockAchievement(achBrambleForTurns);
	        
	        if ((intensity - 1) <= 0)
		        _brambleTurnCounter = 0;
        }

		/// <summary>
		/// Zeroes the entry of that type and removes it. Since each type has one entry, at most one
		/// is removed.
		/// </summary>
		public void RemoveEffect(StatusEffectType type)
		{
			StatusEffect statusEffectToRemove = null;
			
            foreach (StatusEffect status in _statusEffects)
            {
                if (status.EffectType == type)
                {
                    status.Intensity = 0;
                	statusEffectToRemove = status;
                }
            }
            
            if (statusEffectToRemove != null)
            {
                _statusEffectUI?.UpdateStatusEffects(StatusEffects);
				_statusEffects.Remove(statusEffectToRemove);
            }
		}
		
		/// <summary>
		/// Returns true if the enemy has the status effect
		/// </summary>
		/// <param name="type"></param>
		public bool HasEffect(StatusEffectType type) {
			foreach(StatusEffect statusEffect in _statusEffects)
            {
                // Requires intensity above zero. GetEffect and GetEffectIntensity do not; they
                // return any entry of the type.
                if (type == statusEffect.EffectType && statusEffect.Intensity > 0) 
                    return true;
			}
			return false;
		}
		
		/// <summary>
		/// Returns the effect if the enemy has it, null otherwise
		/// </summary>
		/// <param name="type"></param>
		public StatusEffect GetEffect(StatusEffectType type) {
            foreach(StatusEffect statusEffect in _statusEffects)
            {
                if (type == statusEffect.EffectType) 
                    return statusEffect;
			}
			return null;
		}
		
		public int GetEffectIntensity(StatusEffectType type)
		{
            foreach(StatusEffect statusEffect in _statusEffects)
            {
                if (type == statusEffect.EffectType) 
                    return statusEffect.Intensity;
			}
			return 0;
		}
        
		/// <summary>
		/// A reduction at or above the current intensity removes the entry after subtracting. For
		/// example, Ballwark 5 reduced by 8 becomes -3 and is removed, while Ballwark 5 reduced by
		/// 3 becomes 2 and stays.
		/// </summary>
		public void ReduceEffectIntensity(StatusEffectType type, int reduction)
		{
			StatusEffect statusToRemove = null;
            foreach(StatusEffect statusEffect in _statusEffects)
            {
                if (type == statusEffect.EffectType)
                {
					if (reduction >= statusEffect.Intensity)
						statusToRemove = statusEffect;
					
                    statusEffect.Intensity -= reduction;
                    _statusEffectUI?.UpdateStatusEffects(StatusEffects);
                    break;
                }
			}
			
			if (statusToRemove != null)
				_statusEffects.Remove(statusToRemove);
		}
        
		void OnTriggerEnter2D(Collider2D other)
        {
            // Generic damaging components
	        DamagesEnemyOnTrigger triggerDmg = other.GetComponent<DamagesEnemyOnTrigger>();
	        // Trigger damage uses Damage's defaults. If the hit kills and the animator has a
	        // ballista_hit bool, that bool is set.
	        if (triggerDmg != null)
	        {
		        Damage(triggerDmg.Damage);
		        if (CurrentHealth <= 0 && _anim.MMHasParameterOfType("ballista_hit", AnimatorControllerParameterType.Bool))
		        {
			        _anim.SetBool("ballista_hit", true);
		        }
	        }

	        Enemy otherEnemy = other.GetComponent<Enemy>();
	        // A Thorned enemy damages any enemy it touches by stacks times brambleDamage, so 2
	        // stacks times 8 deals 16.
	        if (HasEffect(StatusEffectType.Thorned) && otherEnemy != null)
	        {
		        int thornedStacks = GetEffect(StatusEffectType.Thorned)?.Intensity ?? 0;
		        otherEnemy.Damage(thornedStacks * brambleDamage);
	        }

            // Reflect status
	        int reflectStacks = GetEffect(StatusEffectType.Reflect)?.Intensity ?? 0;
	        ShotBehavior sb = other.gameObject.GetComponent<ShotBehavior>();
	        // Reflect sends a projectile back at the player for floor(shotDamage × stacks × 0.01)
	        // damage, but only while this enemy is alive. For example, 50 shot damage with 30
	        // stacks returns 15.
	        if (sb != null && reflectStacks > 0 && CurrentHealth > 0 )
	        {
		        StartCoroutine(SimpleProjectileAttack(enemyManager.playerPosition, Mathf.FloorToInt(sb.shotDamage * reflectStacks * .01f)));
	        }
        }
 
		/// <summary>
		/// Entry point for modified hits. It adds the flat relic bonuses, checks the damage
		/// achievements, then calls Damage with screenshake. The exact-damage check compares damage
		/// times modifier with current health before the hit. The one-damage and threshold checks
		/// ignore the modifier.
		/// </summary>
		public virtual void DamageWithTypeMods(float damage = 0.0f, float modifier = 1.0f)
		{
			float damageWithBonuses = damage;
			if (enemyTypes.HasFlag(EnemyType.Slime) && _relicManager.AttemptUseRelic(RelicEffect.DAMAGE_BONUS_SLIME_FLAT))
				damageWithBonuses += 10f;
			
			if (enemyTypes.HasFlag(EnemyType.Plant) && _relicManager.AttemptUseRelic(RelicEffect.DAMAGE_BONUS_PLANT_FLAT))
				damageWithBonuses += 10f;
			
			if (Math.Abs(damageWithBonuses - 1f) < .01f)
				AchievementManager.Instance.UnlockAchievement(achOneDamage);
			
			if (Math.Abs(damageWithBonuses * modifier - CurrentHealth) < .01f)
				AchievementManager.Instance.UnlockAchievement(achExactDamage);
			
			if (damageWithBonuses >= _damageToUnlockAchievement)
				AchievementManager.Instance.UnlockAchievement(achDealXDamage);
			
			Damage(damageWithBonuses, screenshake: true, damageMod: modifier);
		}

		/// <summary>
		/// Simple damage hit with no modifiers. Lower-level than above ^
		/// </summary>
		public void SimpleDamage(float damage)
		{
			// Used by the damage-all broadcast. It has no screenshake and plays the sound at a
			// quarter volume before further scaling.
			Damage(damage, screenshake: false, audioScale: .25f);
		}
		
		public virtual void Damage(float damage = 0.0f, bool screenshake = true, float audioScale = 1.0f, float damageMod = 1.0f, bool unblockable = false)
        {
	        // Hits on an enemy already at zero health do nothing, so the death path in Damage runs
	        // only once.
	        if (CurrentHealth <= 0.0f) { return; }	// No need to process this attack

	        // The cap applies before the modifier. For example, a limit of 20 with damage 50 and
	        // modifier 2 gives 20 × 2 = 40.
	        if (_limitDamage != null)
		        damage = Mathf.Min(damage, _limitDamage.damageLimit);
	        
            float modifiedDamage = damage * damageMod;
	        // The floating text shows the capped damage and the modifier, not the amount left
	        // after Ballwark.
	        SpawnFloatingText(damage, Color.white, damageMod);
	        
	        if (screenshake)
		        DamageScreenshake(damage);

            // Get the displayed damage, as opposed to the damage that is actually applied after ballwark.
            float displayedDamage = modifiedDamage;
	        // Ballwark lowers the damage by its stack count and loses stacks equal to the whole
	        // modified damage. For example, 10 damage against 15 Ballwark leaves -5 and 5 stacks,
	        // while 20 damage leaves 5 damage and the effect is removed.
	        if (!unblockable)
	        {
		        int ballwarkStacks = GetEffectIntensity(StatusEffectType.Ballwark);
                displayedDamage -= ballwarkStacks;

                if (ballwarkStacks > 0)
                {
                    ReduceEffectIntensity(StatusEffectType.Ballwark, (int) modifiedDamage);
                }
	        }

            // Reduce audio intensity for small hits
            audioScale *= Mathf.Clamp(displayedDamage / screenShakeIntensityReference, 0.1f, 1f);

            // Blocked attacks have no other effects
            if (displayedDamage <= 0.0f)
            {
	            // A fully blocked hit still plays the damaged animation and sound, at no less than
	            // 0.1 of the volume, but leaves health and events untouched. StartCoroutine
	            // requires an active, enabled behaviour.
	            if (isActiveAndEnabled)
		            StartCoroutine(PlayDamagedAnimation(audioScale));
				return;
            }
            
            // Health drops by the floor of the damage left after Ballwark, so 12.7 removes 12. The
            // clamp keeps health within 0 to maxHealth.
            _previousHealth = CurrentHealth;
            CurrentHealth -= Mathf.Floor(displayedDamage);
            CurrentHealth = Mathf.Clamp(CurrentHealth, 0, maxHealth);
            UpdateHealthBar();
            // The damage event is raised before the animation coroutine starts, and that coroutine
            // handles death.
            OnEnemyDamaged?.Invoke(this, displayedDamage);
            
            SetHealthAnim();
            if (isActiveAndEnabled) 
	            StartCoroutine(PlayDamagedAnimation(audioScale));
        }

        /// <summary>
        /// Compares only damage times modifier with current health. For example, 10 × 1.5 = 15
        /// against 15 health is lethal.
        /// </summary>
        public bool WouldDamageKillEnemy(float damage = 0.0f, float damageMod = 1.0f)
        {
            // Damage equal to current health is lethal, as Damage brings health to 0.
            return damage * damageMod >= CurrentHealth;
        }

        /// <summary>
        /// Subscribed to OnAllEnemiesBuffed. The stacks merge into any existing Strength, which
        /// GetDamageBuff adds to attacks and heals.
        /// </summary>
        private void AddDamageBuff(int buffAmount)
        {
	        StatusEffect buff = new StatusEffect(StatusEffectType.Strength, buffAmount);
	        ApplyStatusEffect(buff);
        }
        
        /// <summary>
        /// Enemies at zero health cannot be healed. Health is clamped to max, so 90 of 100 healed
        /// by 25 ends at 100, while the floating text still shows 25.
        /// </summary>
        public virtual void Heal(float amount)
        {
	        if (CurrentHealth <= 0) { return; }
	        if (_healAnim != null) { _healAnim.gameObject.SetActive(true); }
	        
            _previousHealth = CurrentHealth;
            CurrentHealth += amount;
            CurrentHealth = Mathf.Clamp(CurrentHealth, 0, maxHealth);
            UpdateHealthBar();
            SpawnFloatingText(amount, _healTextColor);

            SetHealthAnim();
        }
        
        // Animations assume [0-1] health range
		private void SetHealthAnim()
		{
			// Set only when the animator has a float parameter of that name. For example, 30 of
			// 100 health sends 0.3.
			if (_anim != null && _anim.MMHasParameterOfType("health_percent", AnimatorControllerParameterType.Float))
	            _anim.SetFloat("health_percent", Mathf.Max((CurrentHealth / maxHealth), 0));
		}
        
        
        private void CheckForOverkill(Enemy enemy, float damage = 0f)
        {
        }
        
        /// <summary>
        /// Triggers at 50 or more Poison stacks. When achievements are on and it is not yet
        /// unlocked, it unlocks the achievement and queues a class unlock.
        /// </summary>
        private void CheckForPoisonAchievement(StatusEffect effect)
        {
	        if (effect.EffectType == StatusEffectType.Poison && effect.Intensity >= 50)
	        {
		        Achievement achPoison = AchievementData.Achievements[AchievementData.AchievementId.POISON_AMOUNT_ON_ENEMY];
		        if (!achPoison.Unlocked && AchievementManager.AchievementsOn)
		        {
			        AchievementManager.Instance.UnlockAchievement(achPoison);
			        PersistentPlayerData.Instance.QueuedClassUnlocks.Add(Class.Roundrel);
		        }
		        
	        }
        }

        /// <summary>
        /// Clones the floating text template at double scale and shows the localized overkill text.
        /// </summary>
        private void PlayOverkillFeedback()
        {
	        FloatingText txt = Instantiate(_floatingText, _floatingText.transform.position, Quaternion.identity, _floatingText.transform.parent).GetComponent<FloatingText>();
	        txt.transform.localScale *= 2;
	        txt.gameObject.SetActive(true);
	        txt.Activate(LocalizationManager.GetTranslation("overkill_stun"));
        }

        public Vector3 GetCenterPosition()
        {
	        // The centre of the sprite's world bounds. _renderer is assigned in Initialize.
	        return _renderer.bounds.center;
        }
        
        /// <summary>
        /// The template is cloned under the same parent and the clone is shown; the template itself
        /// is left unchanged.
        /// </summary>
        private void SpawnFloatingText(float damage, Color color, float damageMod = 1f)
        {
	        if (_floatingText == null) { return; }
	        
	        FloatingText txt = Instantiate(
		        _floatingText,
		        _floatingText.transform.position,
		        Quaternion.identity,
		        _floatingText.transform.parent)
		        .GetComponent<FloatingText>();
	        
	        // Scale with damage
	        float textScale = Mathf.Clamp(damage/30f, 1f, 3f);
			// Text size is damage / 30, clamped between 1 and 3. So 15 damage gives 1, 60 gives 2
			// and 200 gives 3.
			txt.transform.localScale *= textScale;
	        
	        string damageTxt = Mathf.RoundToInt(damage).ToString();
	        // Modified hits use a rich-text style and read like "40x1.5". Only unmodified values
	        // get the passed color, which is how heal text becomes green.
	        if (damageMod > 1f)
	        {
		        damageTxt = "<style=enemyBonusDmg>" + damageTxt + "x" + damageMod + "</style>";
	        }
	        else if (damageMod < 1f)
	        {
		        damageTxt = "<style=enemyNegDmg>" + damageTxt + "x" + damageMod + "</style>";
	        }
	        else
	        {
		        txt.SetColor(color);
	        }

	        txt.gameObject.SetActive(true);
	        txt.Activate(damageTxt);
        }
        
        private void DamageScreenshake(float damage)
        {
	        // Skips the shake while any tween already targets the camera, so shakes never stack.
	        if (!screenShakeBlocked && DOTween.TweensByTarget(_camera) == null)
	        {
		        float screenshakeIntensityMod = SettingsManager.Instance != null ? SettingsManager.Instance.ScreenshakeInstensity : 1.0f; 
		        float percentageDamage = damage / screenShakeIntensityReference;
		        percentageDamage *= screenshakeIntensityMod;
		        // Lerp clamps its factor to the range 0 to 1. For example, 175 damage with
		        // reference 350 and setting 1 gives 0.9 seconds and strength min(0.5, 2.5) = 0.5.
		        // With base 1, strength reaches its cap at 875 damage.
		        float screenShakeDuration = Mathf.Lerp(screenShakeDurationMin, screenShakeDurationMax, percentageDamage);
		        
		        _camera.DOShakePosition(screenShakeDuration, Mathf.Min(screenShakeIntensityBase * percentageDamage, screenShakeIntensityMax), 10, 90, true)
			        .onComplete += ScreenshakeComplete;
	        }
        }
        
        /// <summary>
        /// The camera returns to its default position only when no tween on it is still running.
        /// </summary>
        private void ScreenshakeComplete()
        {
	        List<Tween> tweenList = DOTween.TweensByTarget(_camera);
	        if (tweenList == null || tweenList.Count == 0)
	        {
		        _camera.GetComponent<ReturnCameraToDefaultPos>().ReturnToDefault();
	        }
        }
        
	    // Turn-start things go here
	    public void PreMoveTurnAction()
	    {
		    // Turn-start effects: a reflect component adds its Reflect stacks, and a shield-peg
		    // component grants Ballwark.
		    EnemyReflectProjectile reflectProjectile = GetComponent<EnemyReflectProjectile>();
		    if (reflectProjectile != null && reflectProjectile.reflectIncrease > 0)
			    ApplyStatusEffect(new StatusEffect(StatusEffectType.Reflect, reflectProjectile.reflectIncrease));
            
            GainBallwarkBasedOnShieldPegs gainBallwarkBasedOnShieldPegs = GetComponent<GainBallwarkBasedOnShieldPegs>();
            if (gainBallwarkBasedOnShieldPegs != null)
            {
                gainBallwarkBasedOnShieldPegs.ApplyBallwarkBasedOnShieldPegs();
            }
	    }
	    
	    // Common checks before any move or forced targeting behaviour
	    public bool CanMove()
	    {
	    	// Both Thorned and Stunned block movement. Move repeats the same check.
	    	return !HasEffect(StatusEffectType.Thorned) && !HasEffect(StatusEffectType.Stunned);
	    }

	    /// <summary>
		/// Move the enemy's transform to the specified location.
		/// </summary>
		/// <param name="position">destination to move to</param>
		/// <param name="slotIndex">Some enemies might want to know what slot they're moving to.</param>
		/// <returns>True if the move was successful, false if it was not possible (due to thorns, etc.)</returns>
		public virtual bool Move(Vector3 position, int slotIndex = -1)
        {
			// Thorns? You can't do that
	        if (!HasEffect(StatusEffectType.Thorned) && !HasEffect(StatusEffectType.Stunned))
	        {
		        // Moves the enemy instantly, with no tween.
		        transform.position = position;
		        return true;
	        }

	        return false;
        }
		
	    protected void PlayThornedAnimation()
		{
			if (_vineAnimation != null)
			{
				// CurrentlyActing stays true until OnVinesAnimationEnded calls EndAction. The
				// handler unsubscribes itself there, so each play adds one handler and removes it.
				CurrentlyActing = true;
				_vineAnimation.OnAnimationEnded += OnVinesAnimationEnded;
				_vineAnimation.gameObject.SetActive(true);
				_vineAnimation.Play();
			}
		}
		
		protected void PlayStunnedAnimation()
		{
		}
		
		protected virtual void OnVinesAnimationEnded()
		{
			_vineAnimation.OnAnimationEnded -= OnVinesAnimationEnded;
			_vineAnimation.gameObject.SetActive(false);
			EndAction();
		}
		
		/// <summary>
		/// Adds turns to the charge counter. If it reaches AttackChargeLength, the next Attack
		/// skips charging and attacks.
		/// </summary>
		public void IncrementAttackCharge(int turns)
		{
			currentChargeTime += turns;
		}
		
		/// <summary>
		/// Checks run in this order: stunned, dead, no attack, still charging, alternate actions,
		/// melee when adjacent, support casting, ranged within attack range, ranged-only. The first
		/// match decides the turn.
		/// </summary>
		public virtual void Attack(int range, Vector3 targetPos)
		{
            if (HasEffect(StatusEffectType.Stunned))
            {
                PlayStunnedAnimation();
                return;
            }
            
			if (CurrentHealth <= 0.0f) { return; } 			// Corpses don't attack
			if (_enemyAttack == null) { return;	}			// No attack to make
			// Counted before the charge check, so charge turns increase the count too.
			_numAttacks++;
			
			// Wait to play the charging animation
			if (AttackChargeLength > 0 && currentChargeTime < AttackChargeLength)
			{
				_anim.SetBool(CHARGE_ANIMATION_STATE, true);
				currentChargeTime++;
				if (_anim.MMHasParameterOfType(CHARGE_COUNT_ANIMATION_STATE, AnimatorControllerParameterType.Int))
					_anim.SetInteger(CHARGE_COUNT_ANIMATION_STATE, currentChargeTime);
				return;
			}

			// When the charging animation plays, remove it
			if (AttackChargeLength > 0 && currentChargeTime >= AttackChargeLength)
			{
				_anim.SetBool(CHARGE_ANIMATION_STATE, false);
				currentChargeTime = 0;
				if (_anim.MMHasParameterOfType(CHARGE_COUNT_ANIMATION_STATE, AnimatorControllerParameterType.Int))
					_anim.SetInteger(CHARGE_COUNT_ANIMATION_STATE, currentChargeTime);
			}

			// THEN do the attack
			AlternateEnemyAction[] alternateActions = GetComponents<AlternateEnemyAction>();
			if (alternateActions != null && alternateActions.Length > 0)
            {
                // Alternate actions are tried in component order, and the first whose conditions
                // hold takes the whole turn.
                foreach (AlternateEnemyAction action in alternateActions)
                {
                    if (action.ConditionsMet())
                    {
                        StartCoroutine(action.TakeAction(targetPos));
                        return;
                    }
                }
            }

			// Range 1 means the target is adjacent. Ranged-only units and those set to use their
			// ranged attack as melee skip this branch.
			if (range == 1 && !IsOnlyRanged && useRangedAttackForMelee == false)
			{
				StartCoroutine(MeleeAttack());
				return;
			}
			
			// Any unit with a buff behaviour goes to RangedAttack. A healer does so only while
			// some enemy is damaged. RangedAttack then decides whether to buff, heal or shoot.
			if (_buffAlliesBehaviour != null || (_healAlliesBehaviour != null && _enemyManager.NumDamagedEnemies() > 0))
			{
				StartCoroutine(RangedAttack(targetPos));
				return;
			}
			
			// If we're in range, but there's no enemy to attack... Fire at the wall
			if (range <= _enemyAttack.AttackRange && !IsOnlyRanged)
			{
				StartCoroutine(RangedAttack(targetPos));
				return;
			}
			
			if (IsOnlyRanged)
				StartCoroutine(RangedAttack(targetPos));
		}

		/// <summary>
		/// The Strength intensity, or 0 if there is none. It is added to melee damage, ranged
		/// damage and heal amounts.
		/// </summary>
		private float GetDamageBuff()
		{
            foreach(StatusEffect statusEffect in _statusEffects)
            {
                if (statusEffect.EffectType == StatusEffectType.Strength)
                    return statusEffect.Intensity;
            }
            
            return 0;
		}
		
		protected virtual IEnumerator MeleeAttack()
		{
			// Stays true until EndAction, which other actions wait on.
			CurrentlyActing = true;
			
			if (_enemyAttack != null && !string.IsNullOrEmpty(_enemyAttack.MeleeAttackTrigger))
				_anim.SetTrigger(_enemyAttack.MeleeAttackTrigger);

			// Waiting a frame lets the animator enter the attack state before its length is read.
			yield return new WaitForEndOfFrame();
			
			// Wait for contact or a timeout based on animation length
			_meleeAttackMadeContact = false;
			float timer = 0f;
			AnimatorStateInfo stateInfo = _anim.GetCurrentAnimatorStateInfo(0);
			// Loops until an animation event calls MeleeAttackMadeContact or the state's length
			// has passed.
			while (!_meleeAttackMadeContact && timer <= stateInfo.length)
			{
				timer += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			_audioSource?.PlayOneShot(_enemySfx.MeleeAttackClip);
 
            // A blind miss reports 0 damage. Enemies with MeleeAttackImmuneToBlind never miss this
            // way.
            if (GetComponent<MeleeAttackImmuneToBlind>() == null && MissFromBlind())
            {
             OnEnemyAttack?.Invoke(0f, this);
            }
            else 
            {
                // Damage is DamagePerMeleeAttack plus Strength, so 5 + 3 = 8.
                OnEnemyAttack?.Invoke(DamagePerMeleeAttack + GetDamageBuff(), this);
                
                if (_meleeAppliedStatusEffects.Length > 0)
                    PlayerStatusEffectController.OnStatusEffectsAdded?.Invoke(_meleeAppliedStatusEffects);

                // With this relic, an attacker that lands a hit receives Blind 10.
                if (_relicManager.AttemptUseRelic(RelicEffect.BLIND_WHEN_HIT))
                {
                    ApplyStatusEffect(new StatusEffect(StatusEffectType.Blind, 10));
                }
            }

            // An attacker that died during the swing skips this, and its own PlayDamagedAnimation
            // calls EndAction instead.
            if (CurrentHealth > 0f)
            {
                // Wait for "animation is done" signal, or a timeout
                _animationHasFinished = false;
                while (!_animationHasFinished)
                {
                    yield return new WaitForEndOfFrame();
                }

                // The enemy deals its full max health to itself, so the damaged-animation
                // coroutine takes the death path.
                if (destroyAfterAttack)
                    Damage(maxHealth);

                EndAction();		// Give back control
                OnMeleeAttackFinished?.Invoke();
            }
		}
		
		public virtual IEnumerator RangedAttack(Vector3 targetPos, float damage = -1.0f, GameObject projectileOverride = null, string animTriggerOverride = "")
		{
			// No out-of-turn attacks: wait until the current action is over, or a timeout
			float timeOutAnimationWait = 3f;
			// Waits up to 3 seconds for the current action to end, then goes ahead anyway and logs
			// a warning.
			while (CurrentlyActing && timeOutAnimationWait > 0f)
			{
				timeOutAnimationWait -= Time.deltaTime;
				if (timeOutAnimationWait <= 0f)
					Debug.LogWarning("RangedAttack: Timed out waiting for CurrentlyActing flag to stop");
				yield return new WaitForEndOfFrame();
			}
                
			CurrentlyActing = true;

			// A buff needs more enemies than numAlliesRequired, and a heal needs more damaged
			// enemies than numDamagedAlliesRequired. With 2 required, 3 enemies qualify and 2 do
			// not.
			bool shouldBuff = _buffAlliesBehaviour != null && _buffAlliesBehaviour.CheckForBuff() && _enemyManager.Enemies.Count > _buffAlliesBehaviour.numAlliesRequired;
			bool shouldHeal = _healAlliesBehaviour != null && _healAlliesBehaviour.CheckForHeal() && _enemyManager.NumDamagedEnemies() > _healAlliesBehaviour.numDamagedAlliesRequired;
			
			string rangedTrigger = animTriggerOverride;
			if (string.IsNullOrEmpty(rangedTrigger))
				rangedTrigger = shouldHeal ? "heal" : _enemyAttack.RangedAttackAnimation;

			if (shouldBuff && !string.IsNullOrEmpty(_buffAlliesBehaviour.animOverride))
			{
				_anim.SetTrigger(_buffAlliesBehaviour.animOverride);
				// Stops Update from treating the state still playing this frame as the finished
				// animation.
				_animTriggeredThisFrame = true;
			}
			else
			{
				_anim.SetTrigger(rangedTrigger);
				_animTriggeredThisFrame = true;
			}
			
		    yield return new WaitForEndOfFrame();
			
			// Wait for contact or a timeout based on animation length
			_animationHasFinished = false;
			float timer = 0f;
			AnimatorStateInfo stateInfo = _anim.GetCurrentAnimatorStateInfo(0);
			// Ends on the AnimationHasFinished callback or Update's check, and gives up after the
			// state's length.
			while (!_animationHasFinished && timer <= stateInfo.length)
			{
				timer += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}

			if (shouldBuff)
			{
				if (_enemySfx != null && _enemySfx.SpecialClips.Length > 0)
					_audioSource.PlayOneShot(_enemySfx.GetRandomEnemySpecialClip());
				
				// The broadcast reaches every enabled enemy, the caster included.
				OnAllEnemiesBuffed(_buffAlliesBehaviour.buffAmount);
			}
			else if (shouldHeal)
			{
				if (_enemySfx != null && _enemySfx.SpecialClips.Length > 0)
					_audioSource.PlayOneShot(_enemySfx.GetRandomEnemySpecialClip());
				
				// The heal is healAmount plus Strength times damageBuffHealMod, so 10 + 2 × 5 =
				// 20.
				OnEnemiesHealed(_healAlliesBehaviour.healAmount + GetDamageBuff()*_healAlliesBehaviour.damageBuffHealMod);
			}
			else
			{
				_audioSource?.PlayOneShot(_enemySfx.RangedAttackClip);
				// Yields the nested coroutine, so EndAction waits until the projectile has landed.
				yield return SimpleProjectileAttack(targetPos, damage, projectileOverride);
			}
			
			EndAction();		// Give back control
		}

		/// <summary>
		/// Also started directly by reflect in OnTriggerEnter2D. On that path CurrentlyActing is
		/// not set and EndAction is not called.
		/// </summary>
		public IEnumerator SimpleProjectileAttack(Vector3 targetPos, float damage = -1.0f, GameObject projectileOverride = null)
		{
			// Uses the override prefab when given, otherwise the Projectile field.
			GameObject projectilePrefab = projectileOverride == null ? Projectile : projectileOverride;
			Projectile projectile = Instantiate(projectilePrefab, transform.position + ProjectileStartOffset, Quaternion.identity).GetComponent<Projectile>();
			
			// A damage argument of zero or more overrides the blind check and the Strength buff.
			// The default -1 means normal ranged damage.
			if (damage >= 0f)
				projectile.damage = damage;
			else
				projectile.damage = MissFromBlind() ? 0 : DamagePerRangedAttack + GetDamageBuff();

			// Projectiles that ask for it take this enemy's sprite tint.
			if (projectile.applyEnemyColour)
				projectile.GetComponent<SpriteRenderer>().color = _renderer.color;
			
            // The projectile scales its status effects by the number of attacks this enemy has
            // made.
            projectile.CheckForStatusScaling(_numAttacks);

			_inflightProjectile = projectile;
			// The operation is created before firing and released after the hit, so the battle
			// cannot be won while the shot is in flight.
			_enemyManager.CreateVictoryBlockingOperation();
			projectile.Fire(targetPos, ProjectileStartOffset);
			
			// Checks once at each frame end until the projectile reports it has arrived.
			while (!projectile.HasHitDestination) // Before doing damage
				yield return new WaitForEndOfFrame();
				
			OnEnemyAttack?.Invoke(projectile.damage, this);
			// Status effects travel only with damage above zero, so a blind miss applies none.
			if (projectile.damage > 0f)
				PlayerStatusEffectController.OnStatusEffectsAdded?.Invoke(projectile.appliedStatusEffects);
			
			Destroy(projectile.gameObject);
			_enemyManager.ResolveVictoryBlockingOperation();
			_inflightProjectile = null;
		}

		private bool MissFromBlind()
		{
			// Miss chance is the base chance plus intensity times the per-stack amount, compared
			// with Random.value, which lies between 0 and 1. A chance of 1 or more always misses.
			return HasEffect(StatusEffectType.Blind) && 
				   UnityEngine.Random.value < (StatusEffectData.BLIND_BASE_MISS_CHANCE + GetEffect(StatusEffectType.Blind).Intensity * StatusEffectData.BLIND_ADDITIONAL_PER_STAT);
		}
		
		private void UpdateHealthBar() 
		{
			// Fill is health divided by max. Text reads like "37/120", and health stays a whole
			// number because Damage floors the damage.
			if(HealthBarSlider != null) {
				
				HealthBarSlider.UpdateSize(Mathf.Max((CurrentHealth / maxHealth), 0));
                _healthText.text = CurrentHealth.ToString() + "/" + maxHealth.ToString();
                return;
			}
		}
		
		public virtual void ToggleTargetedUI(bool on)
		{
			_targetingUI.SetTargeting(on);
			
			// Sorting order 1 while targeted draws this enemy's canvas above canvases at 0.
			if (_enemyUICanvas != null)
				_enemyUICanvas.sortingOrder = on ? 1 : 0;
		}
		
		public void ShakeLockedTargetUI()
		{
			// DOKill stops a running shake so repeated calls do not stack. The completion callback
			// restores the position saved in OnEnable.
			_targetingUI.transform.DOKill();
			_targetingUI.transform.DOShakePosition(.18f, new Vector3(1f, 0, 0)).onComplete += ResetLockedTargetUIPosition;
		}
		
		/// <summary>
		/// Restores the world position captured in OnEnable.
		/// </summary>
		private void ResetLockedTargetUIPosition()
		{
			_targetingUI.transform.position = _targetingUIInitialPosition;
		}
		
		/// <summary>
		/// Only invokes the registered callbacks; it does not trigger any animation.
		/// </summary>
		public void PlaySpawningAnimation()
		{
			_cbOnSpawnAnimationEnd?.Invoke();
		}
		
        IEnumerator PlayDamagedAnimation(float audioScale = 1.0f)
		{
			// Counts as an action even for a fully blocked hit, until EndAction runs.
			CurrentlyActing = true;
			
			// At zero health it runs the death effects, the death trigger and a death clip.
			// Otherwise it plays the damaged trigger and clip.
			if (CurrentHealth <= 0)
			{
				EffectsOnDeath();
				PlayAnimation(DEATH_ANIMATION_STATE);
				
				if (_audioSource != null) 
                    _audioSource.PlayOneShot(_enemySfx.GetRandomEnemyDeadClip(), audioScale);
			}
			else
			{
				PlayAnimation(DAMAGED_ANIMATION_STATE);
				
                if (_audioSource != null && _enemySfx != null)
                    _audioSource.PlayOneShot(_enemySfx.GetRandomEnemyDamagedClip(), audioScale);
			}

            // Wait for the animation to end
            _animationHasFinished = false;
            // an extra wait to make sure the "IsInTransition" logic gets good info after the trigger takes effect
            yield return new WaitForEndOfFrame();

            // One timer serves both waits, so the animation and audio together never exceed
            // DEATH_ANIM_TIMEOUT. For example, a 2.5 second animation leaves 0.5 seconds for the
            // audio.
            float timeSinceDeathStarted = 0.0f;
            while(!_animationHasFinished && timeSinceDeathStarted < DEATH_ANIM_TIMEOUT)
            {
                timeSinceDeathStarted += Time.deltaTime;
                yield return null;
            }

            if(timeSinceDeathStarted >= DEATH_ANIM_TIMEOUT)
            {
                Debug.LogWarning($"Enemy {gameObject.name} death animation timed out after {timeSinceDeathStarted}s");
            }

            // Wait for audioSource to complete, but no more than DEATH_ANIM_TIMEOUT seconds
            while(timeSinceDeathStarted < DEATH_ANIM_TIMEOUT && _audioSource.isPlaying)
            {
                timeSinceDeathStarted += Time.deltaTime;
                yield return null;
            }

            EndAction();		// Give back control
			// The destroyed event is raised after control is returned, and only when health is
			// zero.
			if (CurrentHealth <= 0) OnEnemyDestroyed.Invoke(this);		// We're dead
			_cbOnDamagedAnimationEnd?.Invoke(this);
		}

		/// <summary>
		/// Raises the destroyed event without checking health or waiting for any animation.
		/// </summary>
		public void ForceDestruction()
		{
			OnEnemyDestroyed.Invoke(this);
		}
		
		private void EffectsOnDeath()
		{
			BuffAlliesOnDeath buffAllyEffect = GetComponent<BuffAlliesOnDeath>();
			if (buffAllyEffect != null)
			{
				// A positive buffAmount is used as a fixed buff. Otherwise the enemy's own
				// Strength passes to all enemies, and zero sends nothing.
				int buff = buffAllyEffect.buffAmount > 0 ? buffAllyEffect.buffAmount : GetEffect(StatusEffectType.Strength)?.Intensity ?? 0;
				if (buff > 0)
					OnAllEnemiesBuffed(buff);
			}

            // Components that manage pegboard shield pegs are told that this enemy died.
            CreateOrClaimPegboardShieldPegs createOrClaimPegboardShieldPegs = GetComponent<CreateOrClaimPegboardShieldPegs>();
            if (createOrClaimPegboardShieldPegs != null)
            {
                createOrClaimPegboardShieldPegs.OnEnemyDeath();
            }
        }

		/// <summary>
		/// Passing false clears CurrentlyActing without signalling that the turn is complete.
		/// </summary>
		protected virtual void EndAction(bool endTurn = true)
		{
			CurrentlyActing = false;
			if (endTurn)
				OnEnemyTurnCompleted?.Invoke();
		}
		
		//<summary>
		// Public callbacks
		//</summary>
		
		public void AnimationHasFinished() { _animationHasFinished = true; }

		// Clicking the enemy asks for it to be targeted.
		private void OnMouseDown() { OnEnemyClicked?.Invoke(this); }

		// Ovverided by Players
		public virtual void MeleeAttackMadeContact() { _meleeAttackMadeContact = true; }
		
		/// <summary>
		/// += chains callbacks, and each registered callback runs on every spawn-animation call.
		/// </summary>
		public void RegisterOnSpawnAnimationEnd(Action cb) { _cbOnSpawnAnimationEnd += cb; }
		public void UnregisterOnSpawnAnimationEnd(Action cb) { _cbOnSpawnAnimationEnd -= cb; }
		
        /// <summary>
        /// Callbacks receive this enemy at the end of every damaged or death animation.
        /// </summary>
        public void RegisterOnDamagedAnimationEnd(Action<Enemy> cb) { _cbOnDamagedAnimationEnd += cb; }
        public void UnregisterOnDamagedAnimationEnd(Action<Enemy> cb) { _cbOnDamagedAnimationEnd -= cb; }
        
        /// <summary>
        /// A missing animator or trigger parameter counts as finished at once, so the waits in the
        /// coroutines do not run until their timeouts.
        /// </summary>
        protected void PlayAnimation(string trigger)
        {
	        if (_anim == null)
	        {
		        _animationHasFinished = true;
		        return;
	        }

	        if (AnimatorUtils.HasParameter(_anim, trigger))
	        {
		        _animationHasFinished = false;
		        _anim.SetTrigger(trigger);
	        }
	        else
		        _animationHasFinished = true;
        }

        /// <summary>
        /// Fades the first CanvasGroup found on this object or its active children. Inactive
        /// children are skipped by default.
        /// </summary>
        public void FadeOutCanvas(float fadeDuration)
        {
            CanvasGroup canvasGroup = GetComponentInChildren<CanvasGroup>();
            if (canvasGroup != null)
                canvasGroup.DOFade(0, fadeDuration);
        }
        
        /// <summary>
        /// An empty hook that subclasses override for their end-of-turn work.
        /// </summary>
        public virtual void DoEndOfTurnCleanup() { }
	}
}
