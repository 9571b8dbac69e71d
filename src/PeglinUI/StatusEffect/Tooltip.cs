using System.Globalization;
using Battle.Attacks;
using Battle.StatusEffects;
using I2.Loc;
using PeglinUI.UIUtils;
using Relics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI.StatusEffect
{
    /// <summary>
    /// One of TooltipManager's tooltip cards (orb, relic or status effect): it fills its texts and icon
    /// for what it describes, and reports its size so the manager can keep it on screen.
    /// </summary>
    public class Tooltip : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI _titleText;
        [SerializeField] TextMeshProUGUI _descriptionText;
        [SerializeField] Image _icon;
        /// <summary>
        /// Holds the damage rows of the orb card; hidden when an orb is locked.
        /// </summary>
        [SerializeField] GameObject _damageDetails;
        [SerializeField] TextMeshProUGUI _damageText;
        [SerializeField] TextMeshProUGUI _critDamageText;
        /// <summary>
        /// The status effect card reads each effect's icon and description term from this asset.
        /// </summary>
        [SerializeField] StatusEffectData _statusEffectData;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public float width => Size().x;

        public float height => Size().y;

        public void Initialize(StatusEffectType effect)
        {
            SetText(_titleText, string.Empty);
            if (_statusEffectData != null)
            {
                SetIcon(_statusEffectData.GetStatusEffectIcon(effect), Color.white);
                SetDescriptionTerm(_statusEffectData.GetStatusEffectDesc(effect));
            }
        }

        public void Initialize(Relic relic)
        {
            SetText(_titleText, LocalizationManager.GetTranslation(relic.nameKey));
            SetIcon(relic.sprite, Color.white);
            SetDescriptionTerm(relic.descKey);
        }

        /// <summary>
        /// A relic not yet unlocked: its name and how to unlock it, or the general locked text when it
        /// has no hint of its own.
        /// </summary>
        public void InitializeLocked(Relic relic)
        {
            SetText(_titleText, LocalizationManager.GetTranslation(relic.nameKey));
            SetIcon(relic.sprite, Color.black);
            SetDescriptionTerm(string.IsNullOrEmpty(LocalizationManager.GetTranslation(relic.lockedInfoKey)) ? Relic.RELIC_LOCKED_BASE_KEY : relic.lockedInfoKey);
        }

        /// <summary>
        /// The orb's name with its level, its description and its damage per peg as it stands now
        /// (relic and status bonuses included once the orb has its managers).
        /// </summary>
        public void Initialize(Attack attack)
        {
            SetText(_titleText, attack.GetNameWithLevel());
            OrbUIUtils.OrbVisuals visuals = OrbUIUtils.GetOrbVisuals(attack.gameObject);
            SetIcon(visuals.sprite, visuals.color);
            SetDescriptionText(attack.Description);
            if (_damageDetails != null)
            {
                _damageDetails.SetActive(true);
            }
            SetText(_damageText, attack.GetModifiedDamagePerPeg(0).ToString("0.##", CultureInfo.InvariantCulture));
            SetText(_critDamageText, attack.GetModifiedDamagePerPeg(1).ToString("0.##", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// An orb not yet unlocked: its name and its unlock hint, or the general locked text, and no
        /// damage.
        /// </summary>
        public void InitializeLocked(Attack attack)
        {
            SetText(_titleText, attack.Name);
            OrbUIUtils.OrbVisuals visuals = OrbUIUtils.GetOrbVisuals(attack.gameObject);
            SetIcon(visuals.sprite, Color.black);
            string hint = attack.LockedName;
            SetDescriptionText(string.IsNullOrEmpty(hint) ? LocalizationManager.GetTranslation(Attack.LOCKED_ORB_DESC_BASE_KEY) : hint);
            if (_damageDetails != null)
            {
                _damageDetails.SetActive(false);
            }
        }

        private Vector2 Size()
        {
            RectTransform rect = transform as RectTransform;
            return rect != null ? rect.rect.size : Vector2.zero;
        }

        private void SetIcon(Sprite sprite, Color color)
        {
            if (_icon != null)
            {
                _icon.sprite = sprite;
                _icon.color = color;
            }
        }

        /// <summary>
        /// Through the text's Localize component when it has one, so the parameters that TooltipManager
        /// keeps on the card are filled in and refreshed.
        /// </summary>
        private void SetDescriptionTerm(string term)
        {
            if (_descriptionText == null)
            {
                return;
            }
            Localize localize = _descriptionText.GetComponent<Localize>();
            if (localize != null)
            {
                localize.Term = term;
            }
            else
            {
                _descriptionText.text = LocalizationManager.GetTranslation(term, applyParameters: true, localParametersRoot: _descriptionText.gameObject) ?? string.Empty;
            }
        }

        private void SetDescriptionText(string description)
        {
            if (_descriptionText == null)
            {
                return;
            }
            // A term left on the card would overwrite this text when the card is shown.
            Localize localize = _descriptionText.GetComponent<Localize>();
            if (localize != null)
            {
                localize.Term = string.Empty;
            }
            _descriptionText.text = description ?? string.Empty;
        }

        private static void SetText(TMP_Text text, string value)
        {
            if (text != null)
            {
                text.text = value ?? string.Empty;
            }
        }
    }
}
