/*
 * Base for enemy projectiles. It carries their damage, the status effects they apply, and an
 * arrival flag. Subclasses implement Fire to move toward a target and set HasHitDestination back
 * to true on arrival. The effects' intensity can be raised according to how many turns have
 * passed.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Battle.Enemies.Attacks
{
    public class Projectile : MonoBehaviour
    {
        [Tooltip("Used for things like slime goop where it should match the slime.")] public bool applyEnemyColour;

        public Battle.StatusEffects.StatusEffect[] appliedStatusEffects;
        public float statusEffectScaleByTurn;

        [HideInInspector]
        public float damage;

        /// <summary>
        /// Starts true, so an unfired projectile reads as having arrived. Subclasses clear it when
        /// they fire.
        /// </summary>
        public bool HasHitDestination { get; protected set; } = true;

        /// <summary>
        /// Adds ceil(scale × turns) to every listed effect. For example, 0.5 × 3 turns adds 2. The
        /// effects are changed in place, so repeated calls keep adding.
        /// </summary>
        public void CheckForStatusScaling(int numTurns)
        {
            if (statusEffectScaleByTurn > 0 && appliedStatusEffects.Length > 0)
            {
                foreach (var effect in appliedStatusEffects)
                {
                    effect.Intensity += Mathf.CeilToInt(statusEffectScaleByTurn * numTurns);
                }
            }
        }

        public virtual void Fire(Vector3 target, Vector3 projectileStartOffset)
        {
            Debug.LogWarning("Projectile::Fire(): Instantiated base projectile class, only subclasses should be created");
        }
    }
}
