using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    /// <summary>
    /// An orb that breaks the shield of a shielded peg at once; the hit that breaks it does not
    /// activate the peg.
    /// </summary>
    public class BreakPegShieldOnHit : MonoBehaviour
    {
    }
}
