using Battle.StatusEffects;
using UnityEngine;

namespace Battle.Attacks.DamageModifiers
{
    /// <summary>
    /// Multiplies what one of the player's damage stats (Strength, Finesse or Balance) adds to
    /// this orb's per-peg damage.
    /// </summary>
    public class StatusEffectDamageBooster : MonoBehaviour
    {
        public StatusEffectType typeToBoost = StatusEffectType.Strength;
        public float multiplier = 2f;
    }
}
