/*
 * Holds the self-damage value for discarding this orb and writes it into two localization
 * parameters of a sibling LocalizationParamsManager, if one exists.
 */
using I2.Loc;
using UnityEngine;

namespace Battle.Attacks
{
    public class DamageSelfOnDiscard : MonoBehaviour
    {
        public float selfDamage = 4f;
        public bool unblockable = false;
        private LocalizationParamsManager _paramsMan;

        void SetDamageParam()
        {
            // The manager is looked up once and cached; if none is found, nothing is set.
            if (_paramsMan == null)
                _paramsMan = GetComponent<LocalizationParamsManager>();
            if (_paramsMan != null)
            {
                _paramsMan.SetParameterValue("DISCARD_DAMAGE", selfDamage.ToString(), true);
                _paramsMan.SetParameterValue("DISCARD_DAMAGE_INC", selfDamage.ToString(), true);
            }
        }
    }
}
