/*
 * A projectile attack whose damage adds a share of the previous attack's final damage, read from
 * the static AttackManager.PreviousAttackDamage. It shows that bonus in its tooltip text through
 * the ECHO_DMG localization parameter.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Serialization;

namespace Battle.Attacks
{
    /// <summary>
    /// Echo attack (individual attack) state
    /// </summary>
    public class EchoAttack : ProjectileAttack
    {
        [Header("Echo Specific")]
        public float prevAttackDmgMod = 0.5f;
        
        private LocalizationParamsManager _paramsManager;
        /// <summary>
        /// Fetches the sibling LocalizationParamsManager on first use and caches it.
        /// </summary>
        private LocalizationParamsManager paramsManager
        {
            get
            {
                if (_paramsManager == null)
                    _paramsManager = GetComponent<LocalizationParamsManager>();
                return _paramsManager;
            }
        }
        
        public override void UpdateBattleParameters()
        {
            base.UpdateBattleParameters();

            string echoText = "";
            // Example: previous damage 7 with modifier 0.5 gives floor(3.5) = 3, so the text shows
            // +3; a bonus below 1 leaves the text empty.
            int echoBonus = Mathf.FloorToInt(AttackManager.PreviousAttackDamage * prevAttackDmgMod);
            if (echoBonus >= 1)
            {
                // only display when we have bonus from echo
                echoText = $"(<style=dmg_bonus>+{echoBonus.ToString()}</style>)";
            }
            
            // update ui prefab text
            paramsManager.SetParameterValue("ECHO_DMG", echoText);
        }

        public override void ClearBattleParameters()
        {
            base.ClearBattleParameters();
            paramsManager.SetParameterValue("ECHO_DMG", "");
        }
        
        public override float GetDamage(AttackManager attackManager, float[] dmgValues, float dmgMult, int bonus, int critCount = 0, bool displayNegative = false) {
            // Unlike the displayed bonus, this one is also scaled by dmgMult before flooring: 7 *
            // 0.5 * 2 = 7, which is then added to the base damage.
            return Mathf.FloorToInt(AttackManager.PreviousAttackDamage * prevAttackDmgMod * dmgMult) + base.GetDamage(attackManager, dmgValues, dmgMult, bonus, critCount, displayNegative);
        }
    } // class
} // namespace
