using System.Globalization;
using Battle.Attacks;
using I2.Loc;
using Relics;
using TMPro;
using UnityEngine;

namespace PeglinUI.PostBattle
{
    /// <summary>
    /// The text side of the confirmation panel: an orb's name, description and damage per peg, an
    /// upgrade's before and after, or a relic's name and description.
    /// </summary>
    public class UpgradeDetailsManager : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI _nameText;
        [SerializeField] TextMeshProUGUI _descriptionText;
        /// <summary>
        /// Holds the damage rows; relics have no damage, so it is hidden for them.
        /// </summary>
        [SerializeField] GameObject _damageDetails;
        [SerializeField] TextMeshProUGUI _damageText;
        [SerializeField] TextMeshProUGUI _critDamageText;

        /// <summary>
        /// Shows what the upgrade gives: the next level's name and description, and each damage as
        /// "now > next", e.g. "5 > 7". The orb's own values are read, without relic bonuses, so both
        /// sides compare alike. A max-level orb (no next) shows its own details.
        /// </summary>
        public void PopulateUpgradeDetails(Attack current, Attack next)
        {
            if (next == null)
            {
                PopulateSingleOrbDetails(current);
                return;
            }
            SetText(_nameText, next.GetNameWithLevel());
            SetDescription(next.Description);
            ShowDamage(true);
            SetText(_damageText, FormatDamage(current.DamagePerPeg) + " > " + FormatDamage(next.DamagePerPeg));
            SetText(_critDamageText, FormatDamage(current.CritDamagePerPeg) + " > " + FormatDamage(next.CritDamagePerPeg));
        }

        public void PopulateSingleOrbDetails(Attack attack)
        {
            if (attack == null)
            {
                return;
            }
            SetText(_nameText, attack.GetNameWithLevel());
            SetDescription(attack.Description);
            ShowDamage(true);
            SetText(_damageText, FormatDamage(attack.DamagePerPeg));
            SetText(_critDamageText, FormatDamage(attack.CritDamagePerPeg));
        }

        /// <summary>
        /// The description goes through the text's Localize component when it has one, so its
        /// parameters are filled in.
        /// </summary>
        public void PopulateRelicDetails(Relic relic)
        {
            if (relic == null)
            {
                return;
            }
            SetText(_nameText, LocalizationManager.GetTranslation(relic.nameKey));
            Localize localize = _descriptionText != null ? _descriptionText.GetComponent<Localize>() : null;
            if (localize != null)
            {
                localize.Term = relic.descKey;
            }
            else
            {
                SetText(_descriptionText, LocalizationManager.GetTranslation(relic.descKey, applyParameters: true, localParametersRoot: _descriptionText != null ? _descriptionText.gameObject : null));
            }
            ShowDamage(false);
        }

        private void SetDescription(string description)
        {
            if (_descriptionText == null)
            {
                return;
            }
            // A term left from a relic would overwrite the orb's text when the panel is enabled again.
            Localize localize = _descriptionText.GetComponent<Localize>();
            if (localize != null)
            {
                localize.Term = string.Empty;
            }
            _descriptionText.text = description;
        }

        private void ShowDamage(bool show)
        {
            if (_damageDetails != null)
            {
                _damageDetails.SetActive(show);
            }
        }

        private static void SetText(TMP_Text text, string value)
        {
            if (text != null)
            {
                text.text = value ?? string.Empty;
            }
        }

        private static string FormatDamage(float damage)
        {
            return damage.ToString("0.##", CultureInfo.InvariantCulture);
        }
    }
}
