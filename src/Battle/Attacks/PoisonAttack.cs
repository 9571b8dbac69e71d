/*
 * A projectile attack that adds a Poison status of strength PoisonIntensity to the base statuses
 * and mirrors that strength into the tooltip text.
 */
using System.Collections.Generic;
using Battle.StatusEffects;
using I2.Loc;
using UnityEngine;

namespace Battle.Attacks
{
    /// <summary>
    /// Poison attack (individual attack) state
    /// </summary>
    public class PoisonAttack : ProjectileAttack
    {
        public int PoisonIntensity = 5;
        
        /// <summary>
        /// Runs when values change in the inspector and keeps STATUS_EFFECT_AMOUNT in step with
        /// PoisonIntensity; it expects a LocalizationParamsManager on the same object.
        /// </summary>
        private void OnValidate()
        {
            var m = GetComponent<LocalizationParamsManager>();
            m.SetParameterValue("STATUS_EFFECT_AMOUNT", PoisonIntensity.ToString());
        }

        #region OVERRIDES
        
        public override List<StatusEffect> GetStatusEffects()
        {
            List<StatusEffect> statuses = base.GetStatusEffects();
            
            statuses.Add(new StatusEffect(StatusEffectType.Poison, PoisonIntensity));
            return statuses;
        }
        
        #endregion
    } // class
} // namespace
