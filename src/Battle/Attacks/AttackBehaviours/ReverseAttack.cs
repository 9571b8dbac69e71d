using UnityEngine;

namespace Battle.Attacks.AttackBehaviours
{
    /// <summary>
    /// Makes a projectile orb's shot start from the far side of the battlefield and fly back
    /// towards the player, so it reaches the rearmost enemies first.
    /// </summary>
    public class ReverseAttack : MonoBehaviour
    {
        [Tooltip("Reverse only the critical shot.")]
        public bool onlyOnCrit;
    }
}
