/*
 * Asset that holds an icon and a description string for each status effect, plus a few shared
 * constants. GetStatusEffectIcon and GetStatusEffectDesc look up the matching field for a
 * StatusEffectType. A type without a case gets null or an empty string. Adding an effect means
 * adding a field pair and a case to both switches.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Battle.Enemies;

namespace Battle.StatusEffects
{
    [CreateAssetMenu(menuName = "Battle/Status Effect Data")]
    public class StatusEffectData : ScriptableObject
    {
        /// <summary>
        /// These are static, so Unity does not serialize them, and they cannot be changed per asset
        /// in the Inspector.
        /// </summary>
        public static readonly float BLIND_BASE_MISS_CHANCE = 0.0f;
        public static readonly float BLIND_ADDITIONAL_PER_STAT = 0.01f;
        public static readonly float POISON_DAMAGE_MULTIPLIER = 10.0f;

        /// <summary>
        /// Icons and descriptions are set per asset. An icon left unassigned makes
        /// GetStatusEffectIcon return null for that effect.
        /// </summary>
        public Sprite ThornedStatusIcon;
        public string ThornedLocDesc;
        public Sprite StunnedStatusIcon;
        public string StunnedLocDesc;
        public Sprite BlindStatusIcon;
        public string BlindLocDesc;
        public Sprite ReflectStatusIcon;
        public string ReflectLocDesc;
        public Sprite PoisonIcon;
        public string PoisonLocDesc;
        public Sprite ConfusionStatusIcon;
        public string ConfusionLocDesc;
        public Sprite BalanceIcon;
        public string BalanceLocDesc;
        public Sprite FinesseIcon;
        public string FinesseLocDesc;
        public Sprite DexterityIcon;
        public string DexterityLocDesc;
        /// <summary>
        /// Ballwark is the spelling used by the StatusEffectType member it maps to.
        /// </summary>
        public Sprite BallwarkIcon;
        public string BallwarkLocDesc;
        /// <summary>
        /// FormerlySerializedAs loads data stored under DmgBuffIcon into this field when assets are
        /// read.
        /// </summary>
        [FormerlySerializedAs("DmgBuffIcon")] public Sprite StrengthIcon;
        public string StrengthLocDesc;

        /// <summary>
        /// Each handled type maps to exactly one icon field. Any type without a case falls through
        /// to null, so callers must handle a missing sprite.
        /// </summary>
        public Sprite GetStatusEffectIcon(StatusEffectType type)
        {
            switch (type)
            {
                case StatusEffectType.Thorned:
                    return ThornedStatusIcon;
                case StatusEffectType.Stunned:
                    return StunnedStatusIcon;
                case StatusEffectType.Blind:
                    return BlindStatusIcon;
                case StatusEffectType.Reflect:
                    return ReflectStatusIcon;
                case StatusEffectType.Confusion:
                    return ConfusionStatusIcon;
                case StatusEffectType.Strength:
                    return StrengthIcon;
                case StatusEffectType.Dexterity:
                    return DexterityIcon;
                case StatusEffectType.Finesse:
                    return FinesseIcon;
                case StatusEffectType.Balance:
                    return BalanceIcon;
                case StatusEffectType.Ballwark:
                    return BallwarkIcon;
                case StatusEffectType.Poison:
                    return PoisonIcon;
                default:
                    return null;
            }
        }

        /// <summary>
        /// This follows GetStatusEffectIcon case for case. The difference is that an unmatched type
        /// gives an empty string, not null.
        /// </summary>
        public string GetStatusEffectDesc(StatusEffectType type)
        {
            switch (type)
            {
                case StatusEffectType.Thorned:
                    return ThornedLocDesc;
                case StatusEffectType.Stunned:
                    return StunnedLocDesc;
                case StatusEffectType.Blind:
                    return BlindLocDesc;
                case StatusEffectType.Reflect:
                    return ReflectLocDesc;
                case StatusEffectType.Confusion:
                    return ConfusionLocDesc;
                case StatusEffectType.Strength:
                    return StrengthLocDesc;
                case StatusEffectType.Dexterity:
                    return DexterityLocDesc;
                case StatusEffectType.Finesse:
                    return FinesseLocDesc;
                case StatusEffectType.Balance:
                    return BalanceLocDesc;
                case StatusEffectType.Ballwark:
                    return BallwarkLocDesc;
                case StatusEffectType.Poison:
                    return PoisonLocDesc;
                default:
                    return "";
            }
        }
    }
}
