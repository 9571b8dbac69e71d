using UnityEngine;

namespace Audio
{
    /// <summary>
    /// The sounds of pegs being hit, one per peg type, and of a coin being collected. Types without
    /// a sound of their own use the regular peg's.
    /// </summary>
    public class PegSfx : ScriptableObject
    {
        [SerializeField] private AudioClip _regularPegClip;
        [SerializeField] private AudioClip _critPegClip;
        [SerializeField] private AudioClip _resetPegClip;
        [SerializeField] private AudioClip _bouncerPegClip;
        [SerializeField] private AudioClip _coinCollectedClip;

        public AudioClip GetAudioClip(Peg.PegType pegType)
        {
            switch (pegType)
            {
                case Peg.PegType.CRIT:
                    return _critPegClip;
                case Peg.PegType.RESET:
                    return _resetPegClip;
                case Peg.PegType.BOUNCER:
                    return _bouncerPegClip;
                default:
                    return _regularPegClip;
            }
        }

        public AudioClip GetCoinCollectedClip()
        {
            return _coinCollectedClip;
        }
    }
}
