using PeglinUI.UI;
using UI;
using UnityEngine;

namespace PeglinUI
{
    /// <summary>
    /// Plays the menu sounds that UI parts ask for through static events: the click, a custom
    /// clip, the invalid-selection buzz and the hover note, pitched by the button's note offset.
    /// </summary>
    public class UIAudioManager : MonoBehaviour
    {
        public delegate void SfxRequest();
        public static SfxRequest InvalidSelectionSfxRequested;

        /// <summary>
        /// A note offset of 12 plays the hover sound an octave up: the pitch is 2^(offset / 12).
        /// </summary>
        private const float SEMITONES_PER_OCTAVE = 12f;

        [SerializeField] private AudioSource _sfxAudioSource;
        /// <summary>
        /// Its own source, since its pitch changes with every hover.
        /// </summary>
        [SerializeField] private AudioSource _hoverAudioSource;
        [SerializeField] private AudioClip _clickSfx;
        [SerializeField] private AudioClip _hoverSfx;
        [SerializeField] private AudioClip _invalidSelectionSfx;

        private void OnEnable()
        {
            InvalidSelectionSfxRequested += PlayInvalidSelection;
            UIButtonClickEventDispatcher.OnUIButtonClicked += PlayClick;
            UIButtonClickEventDispatcher.OnUIButtonCustomSfx += PlayClip;
            ButtonHandleHover.OnUIButtonHover += PlayHover;
        }

        private void OnDisable()
        {
            InvalidSelectionSfxRequested -= PlayInvalidSelection;
            UIButtonClickEventDispatcher.OnUIButtonClicked -= PlayClick;
            UIButtonClickEventDispatcher.OnUIButtonCustomSfx -= PlayClip;
            ButtonHandleHover.OnUIButtonHover -= PlayHover;
        }

        private void PlayClick()
        {
            PlayClip(_clickSfx);
        }

        private void PlayInvalidSelection()
        {
            PlayClip(_invalidSelectionSfx);
        }

        private void PlayClip(AudioClip clip)
        {
            if (_sfxAudioSource != null && clip != null)
            {
                _sfxAudioSource.PlayOneShot(clip);
            }
        }

        private void PlayHover(int noteOffset)
        {
            if (_hoverAudioSource == null || _hoverSfx == null)
            {
                return;
            }
            _hoverAudioSource.pitch = Mathf.Pow(2f, noteOffset / SEMITONES_PER_OCTAVE);
            _hoverAudioSource.PlayOneShot(_hoverSfx);
        }
    }
}
