using System;
using System.Collections.Generic;
using Cruciball;
using Relics;
using UnityEngine;

namespace Battle.Attacks
{
    /// <summary>
    /// Manage player attacks shooting off towards enemies
    /// </summary>
    public class AttackManager : MonoBehaviour
    {
        /// <summary>
        /// When attacks start, this action is triggered.
        /// Expects: string trigger
        /// </summary>
        public delegate void AttackPerformed(string trigger);
        public static AttackPerformed OnAttackPerformed;
        public static Action OnFireComplete = () => { };
        public static float PreviousAttackDamage = 0;
        public static int NumPegsHitThisBattle = 0;

        /// <summary>
        /// How long we allow a stuck attack animation before we cancel it
        /// </summary>
        private const float PANIC_KILL_SWITCH = 10f;

        // store some data in this struct when we attack, since we need it later after an animation event
        private struct AttackData
        {
            public Enemies.Enemy Target;
            public float[] DmgValues;
            public float DmgMult;
            public int DmgBonus;
            public int CriticalHitCount;

            // cheeky constructor
            public AttackData(
                Enemies.Enemy target,
                float[] dmgValues,
                float dmgMult,
                int dmgBonus,
                int criticalHitCount
            )
            {
                Target = target;
                DmgValues = dmgValues;
                DmgMult = dmgMult;
                DmgBonus = dmgBonus;
                CriticalHitCount = criticalHitCount;
            }
        }

        public EnemyManager enemyManager { get; private set; }
        public PegManager pegManager { get; private set; }

        [SerializeField]
        private AudioSource _sfxAudioSource;
        
        private Attack _attack;
        public UnityEngine.AudioSource SfxAudioSource => _sfxAudioSource;
        public bool isHeal;
        
        private bool _isAttacking = false;

        public void Initialize(Attack attack, EnemyManager em, PegManager pm)
        {
            if (attack == null)
            {
                Debug.LogError("AttackManager::Initialize(): Attack was null");
            }

            enemyManager = em;
            pegManager = pm;
            _attack = attack;
            isHeal = attack is HealAction;
        }
        
        private void OnDisable()
        {
            PeglinBattleAnimationController.OnFirePoint -= Fire;
        }
        
        // do the attack (which attack type and enemy doesn't matter)
        public void Attack(Enemies.Enemy target, float[] dmgAmounts, float dmgMultiplier, int dmgBonus, int criticalHitCount = 0)
        {
            // Counted now so pegs that start being hit during the animation are not added when
            // this shot fires.
            _cachedPegsHitThisShot = dmgAmounts.Length;

            // set flag that we are attacking
            _isAttacking = true;

            // reset cached values
            _elapsedTime = 0;
            // Cleared so an earlier attack's finished flag cannot end this one before its own
            // animation ends.
            _attackAnimationFinished = false;

            // store this data in a struct to fire after we animate
            _currentAttackData = new AttackData(
                target, dmgAmounts, dmgMultiplier, dmgBonus, criticalHitCount
            );

            // return here to do the rest after the animation. See ./Fire
            PeglinBattleAnimationController.OnFirePoint += Fire;
            // Fire runs only once the animation controller raises OnFirePoint, so the data stored
            // above must stay valid until then.
            OnAttackPerformed?.Invoke(_attack.PeglinAttackAnimationTrigger);
        }
        
        public float GetCurrentDamage(float[] dmgValues, float dmgMult, int dmgBonus, int criticalHitCount = 0, bool displayNegative = false)
        {
            if (_attack == null)
            {
                return 0;
            }
            return _attack.GetDamage(this, dmgValues, dmgMult, dmgBonus, criticalHitCount, displayNegative);
        }
        
        // actually fire the attack after the animation has played
        private void Fire()
        {
            // remove listener, we only want this to happen once
            PeglinBattleAnimationController.OnFirePoint -= Fire;
            
            ///////////// ATTACK!
            _attack.Fire(
                this,
                _currentAttackData.Target,
                _currentAttackData.DmgValues,
                _currentAttackData.DmgMult,
                _currentAttackData.DmgBonus,
                _currentAttackData.CriticalHitCount
            );

            // Recomputed after firing so the next attack sees this shot's damage, for example as
            // the echo bonus.
            PreviousAttackDamage = GetCurrentDamage(_currentAttackData.DmgValues, _currentAttackData.DmgMult, _currentAttackData.DmgBonus, _currentAttackData.CriticalHitCount);
            OnFireComplete?.Invoke();

            // Adds the count cached at Attack, not at fire time.
            NumPegsHitThisBattle += _cachedPegsHitThisShot;
        }

        private void Update()
        {
            if (_isAttacking)
            {
                _elapsedTime += Time.deltaTime;
                // Also drops the Fire listener and the waiting enemy list, so the stuck attack
                // cannot fire with the next one or keep it waiting.
                if (_elapsedTime > PANIC_KILL_SWITCH)
                {
                    Debug.LogWarning($"KILLING STUCK ATTACK. Stuck for {_elapsedTime} seconds!");
                    PeglinBattleAnimationController.OnFirePoint -= Fire;
                    foreach (Enemies.Enemy enemy in _enemiesWaitingForAnimationList)
                    {
                        enemy.UnregisterOnDamagedAnimationEnd(OnEnemyDamageAnimationEnded);
                    }
                    _enemiesWaitingForAnimationList.Clear();
                    _isAttacking = false;
                }
            }
        }

        public TargetingType GetCurrentAttackTargetingType()
        {
            if (_attack == null)
            {
                return TargetingType.SINGLE;
            }
            return _attack.targetingType;
        }
        public bool IsAttacking() { return _isAttacking; }

        // Called when attack animation is finished
        public void AttackAnimationEnded()
        {
            _attackAnimationFinished = true;
            // With no enemy still playing its damage animation the attack ends now; otherwise a
            // coroutine polls until the list is empty.
            if (_enemiesWaitingForAnimationList.Count == 0)
            {
                _isAttacking = false;
            }
            else
            {
                StartCoroutine(ForceWaitUntilEnemiesFinishAnimating());
            }
        }

        private System.Collections.IEnumerator ForceWaitUntilEnemiesFinishAnimating()
        {
            while (_enemiesWaitingForAnimationList.Count > 0)
            {
                // Polls once per frame; the flag clears only after every registered enemy has
                // reported its damage animation ending.
                yield return new WaitForEndOfFrame();
            }
            _isAttacking = false;
        }

        // this is to trigger the next turn on animation finish
        public void WaitForEnemyDamageAnimationToEnd(Enemies.Enemy enemy)
        {
            // Subscribed before the enemy is added, so the callback can always remove it from the
            // list.
            enemy.RegisterOnDamagedAnimationEnd(OnEnemyDamageAnimationEnded);
            _enemiesWaitingForAnimationList.Add(enemy);
        }

        private void OnEnemyDamageAnimationEnded(Enemies.Enemy enemy)
        {
            enemy.UnregisterOnDamagedAnimationEnd(OnEnemyDamageAnimationEnded);
            _enemiesWaitingForAnimationList.Remove(enemy);
            // Both conditions are needed: enemies may finish before the hero's animation does, and
            // the reverse.
            if (_enemiesWaitingForAnimationList.Count == 0 && _attackAnimationFinished)
            {
                _isAttacking = false;
            }
        }

        /// <summary>
        /// Enemies whose damage animation must end before the attack counts as finished.
        /// </summary>
        private List<Battle.Enemies.Enemy> _enemiesWaitingForAnimationList = new List<Enemies.Enemy>();
        /// <summary>
        /// Starts true so the attack is not blocked before the first Attack call resets it.
        /// </summary>
        private bool _attackAnimationFinished = true;
        
        // the current attack data we store when attacking and clear after firing
        private AttackData _currentAttackData;

        // cached time this attack has taken, for panic killing a stuck attack
        private float _elapsedTime = 0;

        // cache the number of pegs that are getting hit at the time this shot executes, this is to avoid new pegs from reproccing on this shot
		private int _cachedPegsHitThisShot = 0;
    }
}
