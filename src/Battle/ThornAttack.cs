/*
 * A projectile attack that also applies thorns. Each hit sets the enemy's bramble damage to
 * ThornDamage, and the status list gains one Thorned effect at ThornIntensity.
 */
using System.Collections.Generic;
using Battle.Attacks;
using Battle.Enemies;
using Battle.StatusEffects;

namespace Battle
{
    public class ThornAttack : ProjectileAttack
    {
        public int ThornIntensity = 1;
        public int ThornDamage = 10;
        
        protected override void OnEnemyHit(Enemy enemy, ShotBehavior shot, bool attackFinished)
        {
            base.OnEnemyHit(enemy, shot, attackFinished);

            if (enemy != null)
            {
                // This assigns the value rather than adding to it, so repeated hits keep it at
                // ThornDamage.
                enemy.brambleDamage = ThornDamage;
            }
        }

        public override List<StatusEffect> GetStatusEffects()
        {
            var effects = base.GetStatusEffects();
            // Appended to whatever the base attack already returns, so its own effects are kept.
            effects.Add(new StatusEffect(StatusEffectType.Thorned, ThornIntensity));
            return effects;
        }
    }
}
