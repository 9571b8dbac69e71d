/*
 * Displays one orb or relic in a loadout screen and turns pointer and controller input into clicks
 * and tooltips. An Initialize method sets which item it shows and clears the other. A
 * SetupTooltipEvents method sets _tooltipKind, which decides whether hover and selection show
 * anything. Only orb icons raise OnOrbIconClicked. Tooltips go through TooltipManager.Instance and
 * are skipped when it is absent.
 */
using Battle.Attacks;
using PeglinUI.UIUtils;
using Relics;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeglinUI.LoadoutManager
{
    /// <summary>
    /// An orb or relic icon in the loadout screens and the run summary. An orb icon shows its count
    /// and reports clicks through OnOrbIconClicked; once its tooltip events are set up, hovering or
    /// selecting it shows the orb's or relic's tooltip.
    /// </summary>
    public class LoadoutIcon : MonoBehaviour, IPointerClickHandler, ISubmitHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public delegate void OrbIconClicked(GameObject orbPrefab);
        /// <summary>
        /// This is a single delegate field, so assigning it replaces the previous listener. It
        /// receives the orb prefab, not the icon.
        /// </summary>
        public OrbIconClicked OnOrbIconClicked;

        [SerializeField] Image _iconImage;
        [SerializeField] TextMeshProUGUI _amountText;

        /// <summary>
        /// The kind stays None until a SetupTooltipEvents method is called. In that state the icon
        /// neither shows nor hides tooltips.
        /// </summary>
        private enum TooltipKind
        {
            None,
            Orb,
            Relic
        }

        private GameObject _orbPrefab;
        private Relic _relic;
        private TooltipKind _tooltipKind = TooltipKind.None;

        /// <summary>
        /// An amount of zero shows no count (the catalog); otherwise "x3" and the like.
        /// </summary>
        public void InitializeOrb(GameObject orbPrefab, int amount)
        {
            _orbPrefab = orbPrefab;
            // Clearing the relic means IconClicked and ShowTooltip only ever see one item, even
            // when an icon is re-initialized.
            _relic = null;
            OrbUIUtils.OrbVisuals visuals = OrbUIUtils.GetOrbVisuals(orbPrefab);
            if (_iconImage != null)
            {
                _iconImage.sprite = visuals.sprite;
                _iconImage.color = visuals.color;
                _iconImage.rectTransform.pivot = visuals.pivot;
            }
            SetAmount(amount);
        }

        public void InitializeRelic(Relic relic)
        {
            _relic = relic;
            // A null _orbPrefab turns clicks on relic icons into no-ops.
            _orbPrefab = null;
            if (_iconImage != null)
            {
                _iconImage.sprite = relic.sprite;
                _iconImage.color = Color.white;
            }
            // Relics never show a count.
            SetAmount(0);
        }

        public void SetupTooltipEventsOrb()
        {
            _tooltipKind = TooltipKind.Orb;
        }

        public void SetupTooltipEventsRelic()
        {
            _tooltipKind = TooltipKind.Relic;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Right and middle clicks are ignored. Controller presses arrive through OnSubmit
            // instead.
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                IconClicked();
            }
        }

        public void OnSubmit(BaseEventData eventData)
        {
            IconClicked();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The pointer path lets the tooltip follow the mouse. The selection path pins it to
            // the icon.
            ShowTooltip(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            HideTooltip();
        }

        /// <summary>
        /// Selection shows the tooltip only for controller input, since the pointer's hover already
        /// does.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            if (!ControllerInputManager.IsPointerBased)
            {
                ShowTooltip(false);
            }
        }

        public void OnDeselect(BaseEventData eventData)
        {
            HideTooltip();
        }

        private void IconClicked()
        {
            if (_orbPrefab != null)
            {
                OnOrbIconClicked?.Invoke(_orbPrefab);
            }
        }

        private void SetAmount(int amount)
        {
            if (_amountText == null)
            {
                return;
            }
            // An amount of 3 shows "x3". Zero or a negative amount hides the text and empties it.
            _amountText.gameObject.SetActive(amount > 0);
            _amountText.text = amount > 0 ? $"x{amount}" : string.Empty;
        }

        private void ShowTooltip(bool followMouse)
        {
            if (TooltipManager.Instance == null)
            {
                return;
            }
            // The kind and its matching data must both be present. For example, an icon set up for
            // orb tooltips but initialized with a relic shows nothing.
            if (_tooltipKind == TooltipKind.Orb && _orbPrefab != null)
            {
                TooltipManager.Instance.ShowTooltipOrb(_orbPrefab.GetComponent<Attack>(), transform.position, TooltipManager.TOOLTIP_DEFAULT_OFFSET, followMouse);
            }
            else if (_tooltipKind == TooltipKind.Relic && _relic != null)
            {
                TooltipManager.Instance.ShowTooltipRelic(_relic, transform.position, TooltipManager.TOOLTIP_DEFAULT_OFFSET, followMouse);
            }
        }

        private void HideTooltip()
        {
            // Icons without tooltips skip this, so leaving one does not close a tooltip that
            // another element is showing.
            if (_tooltipKind != TooltipKind.None && TooltipManager.Instance != null)
            {
                TooltipManager.Instance.HideTooltip();
            }
        }
    }
}
