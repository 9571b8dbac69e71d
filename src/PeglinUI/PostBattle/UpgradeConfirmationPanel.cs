/*
 * Fills the shared confirmation panel with a preview of an orb or relic and sets up its confirm
 * button for one action. The button's UpgradeOption type decides what the canvas does on the next
 * click: upgrade, add, remove, duplicate or accept a relic. For inspect-only views the button is
 * hidden. Orb views set the sprite, tint and level badge and pass the stats to
 * UpgradeDetailsManager. Relic views hide the level badge.
 */
using Battle.Attacks;
using Currency;
using I2.Loc;
using Peglin.PegMinigame;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI.PostBattle
{
    /// <summary>
    /// Each Populate method resets the button and the visuals for its own mode, so the panel can be
    /// reused in any order.
    /// </summary>
    public class UpgradeConfirmationPanel : MonoBehaviour
    {
        [SerializeField] Image _orbImage;
        [SerializeField] Image _levelTextHolder;
        [SerializeField] GameObject _confirmationButton;
        [SerializeField] TMPro.TextMeshProUGUI _confirmationText;

        [SerializeField] UpgradeDetailsManager _upgradeDetailsManager;

        // Orb Level Text Textures
        [SerializeField] Sprite _orbLevel1Sprite, _orbLevel2Sprite, _orbLevel3Sprite;

        public GameObject confirmationButton { get => _confirmationButton; }

        private void Awake()
        {
        }

        /// <summary>
        /// Populates with previous and next orb data converted
        /// </summary>
        public void PopulateDataForOrbUpgrade(GameObject orb)
        {
            var attack = orb.GetComponent<Attack>();

            // Button Enablement
            if (attack.NextLevelPrefab == null)
            {
                _confirmationButton.SetActive(false);
            }
            else
            {
                _confirmationButton.SetActive(true);
                _confirmationText.text = LocalizationManager.GetTranslation("Menu/Upgrade");
                var upgradeOption = _confirmationButton.GetComponent<UpgradeOption>();
                upgradeOption.upgradeType = UpgradeOption.UpgradeType.UPGRADE_CONFIRMED;
                // The orb is also stored on the button itself for the upgrade action.
                upgradeOption.SpecifiedOrb = orb;
            }


            var pb = orb.GetComponent<PachinkoBall>();
            _orbImage.sprite = pb.sprite;
            _orbImage.color = pb.color;

            PopulateOrbLevelDisplay(attack);

            // Next Attack Orb Calc

            var profileOrb = orb.GetComponent<Attack>();
            Attack nextProfileOrb = null;
            if (profileOrb.NextLevelPrefab != null)
            {
                nextProfileOrb = profileOrb.NextLevelPrefab.GetComponent<Attack>();
            }

            _upgradeDetailsManager.PopulateUpgradeDetails(profileOrb, nextProfileOrb);
        }

        /// <summary>
        /// Populates new orb panel to be set to view mode
        /// </summary>
        public void PopulateDataForNewOrb(GameObject orb)
        {
            if (_confirmationButton != null)
            {
                _confirmationButton.SetActive(true);
                _confirmationText.text = LocalizationManager.GetTranslation("Menu/Add");
                _confirmationButton.GetComponent<UpgradeOption>().upgradeType = UpgradeOption.UpgradeType.NEW_ORB_CONFIRMED;
            }
            PopulateSingleOrbDetails(orb);
        }


        public void PopulateDataForRemoveOrb(GameObject orb)
        {
            if (_confirmationButton != null)
            {
                _confirmationButton.SetActive(true);
                _confirmationText.text = LocalizationManager.GetTranslation("Menu/Remove");
                var upgradeOption = _confirmationButton.GetComponent<UpgradeOption>();
                upgradeOption.upgradeType = UpgradeOption.UpgradeType.REMOVE_ORB_CONFIRMED;
                upgradeOption.SpecifiedOrb = orb;
            }
            PopulateSingleOrbDetails(orb);
        }

        public void PopulateDataForDuplication(GameObject orb)
        {
            if (_confirmationButton != null)
            {
                _confirmationButton.SetActive(true);
                _confirmationText.text = LocalizationManager.GetTranslation("Menu/Duplicate");
                var upgradeOption = _confirmationButton.GetComponent<UpgradeOption>();
                upgradeOption.upgradeType = UpgradeOption.UpgradeType.DUPLICATE_ORB_CONFIRMED;
                upgradeOption.SpecifiedOrb = orb;
            }
            PopulateSingleOrbDetails(orb);
        }

        public void PopulateDataForInspectOrb(GameObject orb)
        {
            if (_confirmationButton != null)
            {
                _confirmationButton.SetActive(false);
            }
            PopulateSingleOrbDetails(orb);
        }

        public void PopulateDataForRelic(Relics.Relic relic)
        {
            if (_confirmationButton != null)
            {
                _confirmationButton.SetActive(true);
                _confirmationText.text = LocalizationManager.GetTranslation("Menu/Add");
                _confirmationButton.GetComponent<UpgradeOption>().upgradeType = UpgradeOption.UpgradeType.ACCEPT_RELIC;
            }

            _orbImage.sprite = relic.sprite;
            _orbImage.color = Color.white;

            if (_levelTextHolder != null)
                _levelTextHolder.gameObject.SetActive(false);


            _upgradeDetailsManager.PopulateRelicDetails(relic);
        }

        /// <summary>
        /// Orb rewards show as an add-orb confirmation and relic rewards as a relic confirmation.
        /// Any other reward type leaves the panel as it was.
        /// </summary>
        public void PopulateDataForReward(Reward reward)
        {
            if (reward is OrbReward ro)
            {
                PopulateDataForNewOrb(ro.Orb);
            }
            else if (reward is RelicReward rr)
            {
                PopulateDataForRelic(rr.Relic);
            }
        }

        /// <summary>
        /// A null orb leaves the panel unchanged.
        /// </summary>
        void PopulateSingleOrbDetails(GameObject orb)
        {
            if (orb != null)
            {
                // Orb Images
                var pb = orb.GetComponent<PachinkoBall>();
                _orbImage.sprite = pb.sprite;
                _orbImage.color = pb.color;

                var attack = orb.GetComponent<Attack>();
                // The level badge is set only when the orb has an Attack.
                if (attack != null)
                {
                    PopulateOrbLevelDisplay(attack);
                }

                var profileOrb = orb.GetComponent<Attack>();

                _upgradeDetailsManager.PopulateSingleOrbDetails(profileOrb);

            }
        }

        /// <summary>
        /// The badge is shown when the orb has a level above 0 or can still be upgraded. Levels 1
        /// and 2 get their own sprites. Any other level gets the third sprite, including 0 when a
        /// next level exists.
        /// </summary>
        void PopulateOrbLevelDisplay(Attack attack)
        {
            if (attack != null && (attack.Level > 0 || attack.NextLevelPrefab != null))
            {
                _levelTextHolder.gameObject.SetActive(true);
                if (attack.Level == 1)
                {
                    _levelTextHolder.GetComponent<Image>().sprite = _orbLevel1Sprite;
                }
                else if (attack.Level == 2)
                {
                    _levelTextHolder.GetComponent<Image>().sprite = _orbLevel2Sprite;
                }
                else
                {
                    _levelTextHolder.GetComponent<Image>().sprite = _orbLevel3Sprite;
                }
            }
            else
            {
                _levelTextHolder?.gameObject.SetActive(false);
            }
        }

    }
}
