/*
 * Holds buffAmount and, in the editor, writes it to the BUFF_AMOUNT text parameter.
 */
using I2.Loc;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class PachinkoBuff : MonoBehaviour
    {
        public int buffAmount = 1;

        private void OnValidate()
        {
            LocalizationParamsManager locParamManager = GetComponent<LocalizationParamsManager>();
            locParamManager.SetParameterValue(LocParamKeys.BUFF_AMOUNT, buffAmount.ToString());
        }
    }
}
