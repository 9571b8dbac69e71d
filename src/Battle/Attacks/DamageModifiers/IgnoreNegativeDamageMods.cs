using UnityEngine;

namespace Battle.Attacks.DamageModifiers
{
    /// <summary>
    /// Marks an orb whose damage is not reduced by an enemy's damage modifiers below 1
    /// (Attack.GetDamageMod).
    /// </summary>
    public class IgnoreNegativeDamageMods : MonoBehaviour
    {
    }
}
