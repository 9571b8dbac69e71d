using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    /// <summary>
    /// While this orb is the active one, each rigged bomb thrown hurts the player by reductionAmount
    /// less.
    /// </summary>
    public class ReduceRiggedDamageThisTurn : MonoBehaviour
    {
        public float reductionAmount = 1f;
    }
}
