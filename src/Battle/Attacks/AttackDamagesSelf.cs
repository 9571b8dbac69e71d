/*
 * Self-damage data for an attack, which can grow by a fixed step each time the attack is fired
 * through the stat-modification interface. After each change, it pushes the current values into
 * the localization parameters so the description stays current. A negative self-damage is also
 * published as a positive heal amount.
 */
using UnityEngine;
using Battle.Enemies;
using Battle.Attacks.Interfaces;

namespace Battle.Attacks
{
    public class AttackDamagesSelf : MonoBehaviour, IModifiesBattleStats
    {
        /// <summary>
        /// Negative values mean the attack heals the player. SetParams shows them under
        /// HEAL_ON_FIRE.
        /// </summary>
        public float selfDamage = 3;
        public float selfDamageIncrease = 0;
        public bool blockable;

        private I2.Loc.LocalizationParamsManager _paramsMan;

        /// <summary>
        /// The params component is looked up once and cached. If it is missing, nothing is written.
        /// </summary>
        private void SetParams()
        {
            if (_paramsMan == null)
            {
                _paramsMan = GetComponent<I2.Loc.LocalizationParamsManager>();
            }
            if (_paramsMan != null)
            {
                _paramsMan.SetParameterValue("SELF_DAMAGE", selfDamage.ToString(System.Globalization.CultureInfo.InvariantCulture));
                _paramsMan.SetParameterValue("SELF_DAMAGE_INC", selfDamageIncrease.ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (selfDamage < 0)
                {
                    _paramsMan.SetParameterValue("HEAL_ON_FIRE", Mathf.Abs(selfDamage).ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// With selfDamage 3 and an increase of 1, successive fires give 4, 5, 6. A zero increase
        /// leaves the value and the text untouched.
        /// </summary>
        public void IncreaseSelfDamage()
        {
            if (selfDamageIncrease != 0)
            {
                selfDamage += selfDamageIncrease;
                SetParams();
            }
        }

        /// <summary>
        /// Interface hook for per-fire stat changes. Its only effect is the self-damage step.
        /// </summary>
        public void ModifyStatsOnFire()
        {
            IncreaseSelfDamage();
        }
    }
}
