using Battle.Attacks.AttackBehaviours;
using Battle.Enemies;
using Battle.StatusEffects;
using Relics;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    /// <summary>
    /// Gives each enemy the orb's attack hits one status effect at random; the battle adds it
    /// under the relic that grants this.
    /// </summary>
    public class AddRandomStatusEffectOnHit : MonoBehaviour, IAffectEnemyOnHit
    {
        // The effects that attacks put on enemies, at the poison, blind and thorn orbs' intensity.
        private static readonly StatusEffectType[] Effects = { StatusEffectType.Poison, StatusEffectType.Blind, StatusEffectType.Thorned };
        private static readonly int[] Intensities = { 5, 1, 1 };

        public void AffectEnemy(Enemy enemy, RelicManager relicManager)
        {
            if (!relicManager.AttemptUseRelic(RelicEffect.RANDOM_STATUS_EFFECT_ON_HIT)) return;
            int index = Random.Range(0, Effects.Length);
            enemy.ApplyStatusEffect(new StatusEffect(Effects[index], Intensities[index]));
        }
    }
}
