/*
 * A component that pairs a class with an orb rarity value.
 */
using Peglin.ClassSystem;
using UnityEngine;

namespace ClassSystem
{
    public class ClassOrbRarityOverride : MonoBehaviour
    {
        public Class _class;
        public PachinkoBall.OrbRarity orbRarityOverride;
    }
}
