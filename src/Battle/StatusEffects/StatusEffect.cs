using System.Collections.Generic;
using Data;
using UnityEngine;

namespace Battle.StatusEffects
{
    /// <summary>
    /// Status effects can either be "Sticky" or "Ephemeral"
    ///  - Ephemeral effects (e.g. Confusion) are applied with some amount of duration attached,
    ///     and that duration is decremented once each end of turn, and are removed once the duration reaches 0
    ///
    ///  - Sticky effects (e.g. Reroll) are applied to the player indefinitely (unless otherwise stated, like in the case of relics)
    ///     and will remain so until a condition is met (e.g. reroll will only remain until the player uses a reroll battle)
    /// </summary>
    [System.Serializable]
    public class StatusEffect 
    {
        public StatusEffectType EffectType;
        public int Intensity;


        public StatusEffect(StatusEffectType effectType = StatusEffectType.None, int intensity = 1)
        {
            EffectType = effectType;
            Intensity = intensity;
        }

        /// <summary>
        /// Is this status effect removed once the turn duration hits 0 
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsStatusEffectPerishable(StatusEffectType type)
        {
            // These lose one intensity each time ResolveStatusEffects runs and are removed at zero
            // or below.
            switch (type)
            {
                case StatusEffectType.Stunned:
                case StatusEffectType.Thorned:
                case StatusEffectType.Confusion:
                case StatusEffectType.Poison:
                    return true;
            }
            return false;
        }
        
        /// <summary>
        /// Is this a An effect that was required to be handled at moment of application?
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsStatusEffectEphemeral(StatusEffectType type)
        {
            switch (type)
            {
                case StatusEffectType.Slimed:
                case StatusEffectType.Webbed:
                    return true;
            }
            return false;
        }

        public static IEqualityComparer<StatusEffect> EffectTypeComparer { get; } = new EffectTypeEqualityComparer();

        private sealed class EffectTypeEqualityComparer : IEqualityComparer<StatusEffect>
        {
            /// <summary>
            /// Compares by EffectType only, ignoring Intensity.
            /// </summary>
            public bool Equals(StatusEffect x, StatusEffect y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                if (x.GetType() != y.GetType()) return false;
                return x.EffectType == y.EffectType;
            }

            public int GetHashCode(StatusEffect obj)
            {
                return (int) obj.EffectType;
            }
        }
    }
}
