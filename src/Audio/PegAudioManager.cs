/*
Audio Explanations:
    Pegs raise an audio request when they are destroyed; the clip played depends on their PegType.
    
    Pitch goes up as you hit more pegs.
*/

using UnityEngine;
using Battle.PegBehaviour;
using Battle.Attacks;

namespace Audio
{
    public class PegAudioManager : MonoBehaviour
    {
        [SerializeField] private float _pegAudioPitchUpAmount = 0.1f;
        [SerializeField] private float _pitchMax = 2.5f;
        [SerializeField] private PegSfx _pegSfx;
        [SerializeField] private AudioClip _wallbounceSfx;
        [SerializeField] private AudioClip _bombExplosionSfx;

        [SerializeField] private AudioSource _pegAudioSource;
        [SerializeField] private AudioSource _sfxAudioSource;

        private BattleController _battleController;
        /// <summary>
        /// Incremented only when no BattleController was found on this object; nothing in this
        /// class resets it, so pitch keeps rising across hits until clamped at _pitchMax.
        /// </summary>
        private int localPegCount = 0; // backup pitch up for peg slingers

        private void OnEnable()
        {
            // Looks only on this same GameObject, and retries on each enable while still unset.
            if (_battleController == null) _battleController = GetComponent<BattleController>();
            Peg.OnPegAudioRequest += OnPegDestroyed;
            PegCoinOverlay.OnCoinCollected += OnCoinCollected;
            PachinkoBall.OnPachinkoWallBounceAudio += PlayWallBounce;
            BombLob.OnBombExplosionPoint += PlayBombExplosion;
            BattleController.onCriticalHitActivated += OnCritActivated;
        }

        private void OnDisable()
        {
            Peg.OnPegAudioRequest -= OnPegDestroyed;
            PegCoinOverlay.OnCoinCollected -= OnCoinCollected;
            PachinkoBall.OnPachinkoWallBounceAudio -= PlayWallBounce;
            BombLob.OnBombExplosionPoint -= PlayBombExplosion;
            BattleController.onCriticalHitActivated -= OnCritActivated;
        }

        /// <summary>
        /// Only REGULAR and DELAYED_DEATH get the rising pitch on the peg source; RESET and BOUNCER
        /// play on the sfx source at its own pitch, and every other type plays nothing.
        /// </summary>
        private void OnPegDestroyed(Peg.PegType pegType)
        {
            if (_battleController == null)
            {
                localPegCount++;
            }

            switch (pegType)
            {
                case Peg.PegType.REGULAR:
                case Peg.PegType.DELAYED_DEATH:
                    // Pitch is set on the shared peg source before each shot, so any clip still
                    // sounding from it shifts too.
                    _pegAudioSource.pitch = CalculatePitch();
                    _pegAudioSource.PlayOneShot(_pegSfx.GetAudioClip(pegType));
                    break;
                case Peg.PegType.RESET:
                case Peg.PegType.BOUNCER:
                    _sfxAudioSource.PlayOneShot(_pegSfx.GetAudioClip(pegType));
                    break;
            }
        }

        /// <summary>
        /// pos is ignored; every coin plays the same clip.
        /// </summary>
        private void OnCoinCollected(Vector3 pos)
        {
            _sfxAudioSource.PlayOneShot(_pegSfx.GetCoinCollectedClip());
        }

        private void OnCritActivated()
        {
            _sfxAudioSource.PlayOneShot(_pegSfx.GetAudioClip(Peg.PegType.CRIT));
        }

        private void PlayWallBounce(float vol)
        {
            // vol comes from the bounce event and scales only this shot.
            _sfxAudioSource.PlayOneShot(_wallbounceSfx, vol);
        }

        private void PlayBombExplosion()
        {
            _sfxAudioSource.PlayOneShot(_bombExplosionSfx);
        }

        /// <summary>
        /// Linear rise per peg: with the defaults, 12 pegs give 1 + 0.1 × 12 = 2.2, while 20 pegs
        /// give 3.0, clamped down to 2.5.
        /// </summary>
        private float CalculatePitch()
        {
            if (_battleController != null)
            {
                // A found controller's NumPegsHit takes priority; the local count is used only
                // when none was found.
                return Mathf.Clamp((1f + (_pegAudioPitchUpAmount * _battleController.NumPegsHit)), 1f, _pitchMax);
            }
            else
            {
                return Mathf.Clamp((1f + (_pegAudioPitchUpAmount * localPegCount)), 1f, _pitchMax);
            }
        }
    }
}
