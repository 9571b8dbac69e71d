/*
 * Plays three minion knight animators around the boss's ranged attack and triggers their deaths
 * when the boss dies. RangedAttack staggers their attack triggers and emotes before handing off to
 * the base attack. A handler on the static Enemy.OnEnemyDamaged event fires their death triggers
 * once the boss's own Enemy component reaches zero health.
 */
using System.Collections;
using UnityEngine;

namespace Battle.Enemies
{
    public class BallistaBoss : StationaryEnemy
    {
        [Header("Ballista Boss References")]
        public Animator FloorKnight;
        public Animator ArcherKnight;
        public Animator LadderKnight;
        
        [Header("Ballista Boss Properties")]
        [SerializeField] private float _minionKnightAttackDelay = 0.5f;
        [SerializeField] private float _delayBetweenShoutAndFire = 0.25f;
        [SerializeField] private float _minionKnightEmoteTime = 0.25f;
        
        private Enemy _enemy;
        private bool _dead;
        
        private static readonly int AttackParam = Animator.StringToHash("attack");
        private static readonly int DeathParam = Animator.StringToHash("death");

        protected override void OnEnable()
        {
            base.OnEnable();
            _enemy = GetComponent<Enemy>();
            // The event is static, so it is subscribed here and removed in OnDisable, which stops
            // a disabled boss from still receiving it.
            Enemy.OnEnemyDamaged += HandleEnemyDamaged;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Enemy.OnEnemyDamaged -= HandleEnemyDamaged;
        }

        public override IEnumerator RangedAttack(Vector3 targetPos, float damage = -1, GameObject projectileOverride = null, string animTriggerOverride = "")
        {
            CurrentlyActing = true;
            LadderKnight.SetTrigger(AttackParam);
            
            // Timing with the defaults: the ladder knight attacks at 0 s and the other two at 0.5
            // s. CurrentlyActing is cleared and the base attack starts at 0.75 s.
            yield return new WaitForSeconds(_minionKnightAttackDelay);

            FloorKnight.SetTrigger(AttackParam);
            FloorKnight.GetComponent<Emoter>().ShowEmote(Emoter.Emote.EXCLAMATION, _minionKnightEmoteTime);
            ArcherKnight.SetTrigger(AttackParam);
            ArcherKnight.GetComponent<Emoter>().ShowEmote(Emoter.Emote.EXCLAMATION, _minionKnightEmoteTime);
            
            yield return new WaitForSeconds(_delayBetweenShoutAndFire);
            CurrentlyActing = false;

            yield return base.RangedAttack(targetPos);
        }

        private void HandleEnemyDamaged(Enemy enemy, float damage)
        {
            // Every enemy's damage arrives here. Only this boss's Enemy at zero health or below
            // passes, and _dead keeps the death triggers from firing twice.
            if (enemy != _enemy || enemy.CurrentHealth > 0 || _dead)
                return;

            _dead = true;
            
            LadderKnight.SetTrigger(DeathParam);
            FloorKnight.SetTrigger(DeathParam);
            ArcherKnight.SetTrigger(DeathParam);
        }
    }
}
