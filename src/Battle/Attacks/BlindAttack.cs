/*
 * A projectile attack that adds one Blind status of strength BlindIntensity to the statuses the
 * base projectile attack returns; ProjectileAttack applies these to each enemy the shot hits.
 */
using System.Collections.Generic;
using Battle.StatusEffects;
using UnityEngine;

namespace Battle.Attacks
{
    /// <summary>
    /// Blind attack (individual attack) state
    /// </summary>
    public class BlindAttack : ProjectileAttack
    {
        public int BlindIntensity = 1;
        
        #region OVERRIDES
        
        public override List<StatusEffect> GetStatusEffects()
        {
            List<StatusEffect> statuses = base.GetStatusEffects();
            
            // Appended after the base list, so base effects are applied first.
            statuses.Add(new StatusEffect(StatusEffectType.Blind, BlindIntensity));
            return statuses;
        }

        #endregion
    } // class
} // namespace
