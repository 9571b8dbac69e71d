/*
 * Defines a relic as a Unity asset that holds a localization stem, sprite, sound, effect and
 * rarity, and builds its name and description lookup keys from that stem. Equality and hashing
 * both combine the base object comparison with the effect value.
 */
using UnityEngine;
using NaughtyAttributes;

namespace Relics
{
    [CreateAssetMenu(fileName = "NewRelic", menuName = "Relics/Relic")]
    public class Relic : ScriptableObject,    System.IEquatable<Relic>
    {
        public static string RELIC_LOCKED_BASE_KEY = "Menu/locked_relic_description";

        public string locKey;
        [ReadOnly] public string englishDisplayName;
        [ReadOnly] public string englishDescription;
        [ReadOnly] public string englishLockedDescription;

        public string nameKey => $"Relics/{locKey}_name";
        /// <summary>
        /// With locKey "boots" and descMod "2" this gives "Relics/boots_desc2"; the empty default
        /// gives "Relics/boots_desc".
        /// </summary>
        public string descKey => $"Relics/{locKey}_desc{descMod}";
        public string lockedInfoKey => $"Relics/{locKey}_desc{descMod}_locked";
        [Tooltip("Used in case we need an alternate description. For example super_boots_desc2 since we're tweaking it so frequently")]
        public string descMod = "";
        
        public Sprite sprite;
        public AudioClip useSfx;
        public RelicEffect effect;
        public RelicRarity globalRarity; 

        public override bool Equals(object obj) => Equals(obj as Relic);

        /// <summary>
        /// Equal only when the other is non-null, passes the base comparison and has the same
        /// effect; GetHashCode mixes the same two parts so equal relics hash alike.
        /// </summary>
        public bool Equals(Relic other) => other != null &&
                   base.Equals(other) &&
                   effect == other.effect;

        public override int GetHashCode() => ((unchecked(-1818206230 * -1521134295) + base.GetHashCode()) * -1521134295) + effect.GetHashCode();
    }

}
