/*
 * Area spell attack built on a targeted attack. When fired, it places a spell at the chosen enemy
 * and hooks the spell's hit and end events. On hit, it damages and applies status effects to every
 * enemy the enemy manager reports in splash range of the target, filtered by side-or-behind layout
 * and slot type. When the spell ends, it tells the attack manager the attack animation is over. If
 * no active target can be found, the animation is ended at once instead, so the attack manager
 * still gets its end signal.
 */
using Battle.Enemies;
using Battle.Pachinko.BallBehaviours;
using UnityEngine;
using UnityEngine.Serialization;

namespace Battle.Attacks
{
    public class AoeAttack : TargetedAttack
    {
        /// <summary>
        /// Selects which neighbours of the target the enemy manager's splash lookup returns.
        /// </summary>
        public enum AoeType
        {
            SIDE,
            BEHIND
        }

        public AoeType aoeType = AoeType.SIDE;
        /// <summary>
        /// Flags value, so both flying and stationary slots are included by default.
        /// </summary>
        public EnemyManager.SlotType slotTypes = EnemyManager.SlotType.FLYING | EnemyManager.SlotType.STATIONARY;

        protected override void SpawnSpell(SpellBehavior spell, Enemy target, int critCount)
        {
            // Swaps in the passed target only when the stored one exists but has been deactivated.
            if (_target != null && !_target.gameObject.activeSelf)
            {
                // The parent function checked as well, but if the fallback target doesn't exist either, we're screwed, so
                // we check the target param itself too
                if (target != null && target.gameObject.activeSelf)
                {
                    _target = target;
                }
            }

            if (_target == null || !_target.gameObject.activeSelf)
            {
                _attackManager.AttackAnimationEnded();
                return;
            }
            // The spell appears at the target's TargetingUI child. The true argument lets an
            // inactive UI object still be found.
            spell.gameObject.transform.position = target.GetComponentInChildren<TargetingUI>(true).transform.position;
            spell.gameObject.SetActive(true);

            // Both handlers are added on every spawn, so the spell object's events drive the rest
            // of the attack.
            spell.OnSpellHit += HandleSpellHit;
            spell.OnSpellEnded += HandleSpellEnded;
        }

        private void HandleSpellHit()
        {
            if (_target == null || !_target.gameObject.activeSelf)
            {
                return;
            }
            // Range 1 around the stored target. Each returned enemy takes the same hit damage,
            // scaled by its spell damage mod through GetDamageMod. It then gets every status
            // effect from GetStatusEffects, and the manager waits for its damage animation.
            foreach (Enemy enemy in _attackManager.enemyManager.GetSplashRangeEnemies(_target, 1, aoeType, slotTypes))
            {
                if (enemy != null)
                {
                    enemy.DamageWithTypeMods(_hitDamage, GetDamageMod(enemy.spellAttackDamageMod));
                    foreach (var effect in GetStatusEffects())
                    {
                        enemy.ApplyStatusEffect(effect);
                    }
                    _attackManager.WaitForEnemyDamageAnimationToEnd(enemy);
                }
            }
        }

        private void HandleSpellEnded()
        {
            _attackManager.AttackAnimationEnded();
        }
    }
}
