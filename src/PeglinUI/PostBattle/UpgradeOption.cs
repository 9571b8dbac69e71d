using PeglinUI.UIUtils;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI.PostBattle
{
    /// <summary>
    /// A clickable choice in the post-battle, deck, shop and scenario panels. A click raises
    /// OnUpgradeOptionClicked with the option's type, the clicked object and the orb it stands for;
    /// whichever panel is listening decides what the type means.
    /// </summary>
    public class UpgradeOption : MonoBehaviour
    {
        public enum UpgradeType
        {
            HEALTH_HEAL,
            INSPECT_ORB_FOR_UPGRADE,
            UPGRADE_CONFIRMED,
            INSPECT_NEW_ORB,
            NEW_ORB_CONFIRMED,
            RANDOM_ORB,
            REMOVE_ORB_CONFIRMED,
            DUPLICATE_ORB_CONFIRMED,
            INSPECT_RELIC,
            ACCEPT_RELIC,
            SKIP
        }

        public delegate void UpgradeOptionClicked(UpgradeType type, GameObject clickedButton, GameObject chosen);
        /// <summary>
        /// Initialized to an empty delegate so a click with no listener does nothing.
        /// </summary>
        public static UpgradeOptionClicked OnUpgradeOptionClicked = delegate { };

        public UpgradeType upgradeType;

        /// <summary>
        /// Optional; when set, it shows the icon of SpecifiedOrb.
        /// </summary>
        [SerializeField] Image _orbImage;
        [SerializeField] GameObject _specifiedOrb;

        /// <summary>
        /// The orb this option stands for, passed as the chosen object of the click. Setting it
        /// shows that orb's icon.
        /// </summary>
        public GameObject SpecifiedOrb
        {
            get => _specifiedOrb;
            set
            {
                _specifiedOrb = value;
                ShowOrbIcon();
            }
        }

        private void Awake()
        {
            // The option wires itself to its own button, so a button copied from a prefab raises
            // the click once.
            Button button = GetComponent<Button>();
            if (button != null)
            {
                button.onClick.AddListener(OptionClicked);
            }
        }

        private void Start()
        {
            ShowOrbIcon();
        }

        private void OptionClicked()
        {
            OnUpgradeOptionClicked?.Invoke(upgradeType, gameObject, _specifiedOrb);
        }

        private void ShowOrbIcon()
        {
            if (_orbImage == null || _specifiedOrb == null)
            {
                return;
            }
            OrbUIUtils.OrbVisuals visuals = OrbUIUtils.GetOrbVisuals(_specifiedOrb);
            _orbImage.sprite = visuals.sprite;
            _orbImage.color = visuals.color;
            _orbImage.rectTransform.pivot = visuals.pivot;
        }
    }
}
