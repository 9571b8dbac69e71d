using Relics;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI.PostBattle
{
    /// <summary>
    /// One relic offered as a choice: shows the relic's sprite and, unless told not to, its
    /// tooltip while the pointer is over it.
    /// </summary>
    public class RelicIcon : MonoBehaviour
    {
        public delegate void HideRelicTooltip(bool onDisable);
        /// <summary>
        /// Closes the tooltip of whichever icon has one open, e.g. once a choice is made.
        /// </summary>
        public static HideRelicTooltip HideTooltip = (onDisable) => { };

        [SerializeField] private Image _image;
        public bool shouldShowTooltip = true;

        private bool _showingTooltip;

        public Relic relic { get; private set; }

        private void OnEnable()
        {
            HideTooltip += HandleHideTooltip;
        }

        private void OnDisable()
        {
            HideTooltip -= HandleHideTooltip;
            HandleHideTooltip(true);
        }

        public void SetRelic(Relic newRelic)
        {
            relic = newRelic;
            if (_image == null)
            {
                _image = GetComponent<Image>();
            }
            if (_image != null)
            {
                _image.sprite = newRelic != null ? newRelic.sprite : null;
            }
        }

        public void OnMouseOver()
        {
            if (!_showingTooltip && shouldShowTooltip && relic != null && TooltipManager.Instance != null)
            {
                TooltipManager.Instance.ShowTooltipRelic(relic, transform.position, TooltipManager.TOOLTIP_DEFAULT_OFFSET);
                _showingTooltip = true;
            }
        }

        public void OnMouseExit()
        {
            HandleHideTooltip(false);
        }

        private void HandleHideTooltip(bool onDisable)
        {
            if (_showingTooltip)
            {
                _showingTooltip = false;
                if (TooltipManager.Instance != null)
                {
                    TooltipManager.Instance.HideTooltip();
                }
            }
        }
    }
}
