/*
 * Publishes the max-HP change of this attack to the sibling localization parameters component, so
 * the attack's text can show it. Negative values are written as a positive decrease amount, and
 * zero or positive values as an increase.
 */
using I2.Loc;
using System.Globalization;
using UnityEngine;

namespace Battle.Attacks
{
    public class AdjustMaxHPOnFire : MonoBehaviour
    {
        public float maxHPChange = 2;
        private LocalizationParamsManager _paramsMan;

        /// <summary>
        /// Fetches the params component lazily and caches it. If the GameObject has no such
        /// component, nothing is written.
        /// </summary>
        private void SetDamageParam()
        {
            if (_paramsMan == null)
            {
                _paramsMan = GetComponent<LocalizationParamsManager>();
            }
            if (_paramsMan != null)
            {
                // Only one of the two keys is set per call. For example, -2 writes MAX_HP_DEC as
                // "2", and 2 writes MAX_HP_INC as "2".
                if (maxHPChange < 0)
                {
                    _paramsMan.SetParameterValue("MAX_HP_DEC", Mathf.Abs(maxHPChange).ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    _paramsMan.SetParameterValue("MAX_HP_INC", maxHPChange.ToString(CultureInfo.InvariantCulture));
                }
            }
        }
    }
}
