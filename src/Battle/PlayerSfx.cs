using UnityEngine;

namespace Battle
{
    /// <summary>
    /// The sounds of the player being hit: a hit the Ballwark fully blocks, one that breaks through
    /// it, a plain hit and a miss.
    /// </summary>
    [CreateAssetMenu(menuName = "Battle/Player Sfx")]
    public class PlayerSfx : ScriptableObject
    {
        public AudioClip ArmourBlockSfx;
        public AudioClip ArmourBreakSfx;
        public AudioClip PlayerHitSfx;
        public AudioClip PlayerDodgeSfx;
    }
}
