using UnityEngine;

namespace Battle.Attacks.DamageModifiers
{
    /// <summary>
    /// Rules an orb sets on how its per-peg damage takes bonuses (read by
    /// Attack.GetModifiedDamagePerPeg).
    /// </summary>
    public class AttackDamageModifiableRules : MonoBehaviour
    {
        [Tooltip("Normal per-peg damage ignores every bonus.")]
        public bool baseDamageNonMod;
        [Tooltip("Crit per-peg damage ignores every bonus.")]
        public bool critDamageNonMod;
        [Tooltip("Positive bonuses to normal damage are also added to crit damage.")]
        public bool regularBoostAppliesToCrit;
        [Tooltip("Positive bonuses to crit damage are also added to normal damage.")]
        public bool critBoostAppliesToRegular;
    }
}
