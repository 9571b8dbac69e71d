using System.Globalization;
using Battle.Attacks;
using TMPro;
using UnityEngine;

namespace UI.OrbDisplay
{
    /// <summary>
    /// The info card an upcoming orb shows while hovered in battle: name, description and the damage
    /// per peg with the current bonuses. It comes from a pool and is only deactivated when hidden.
    /// </summary>
    public class OrbInfoWidget : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI _nameText;
        [SerializeField] TextMeshProUGUI _descriptionText;
        [SerializeField] TextMeshProUGUI _damageText;
        [SerializeField] TextMeshProUGUI _critDamageText;

        public void Initialize(Attack attack)
        {
            SetText(_nameText, attack.GetNameWithLevel());
            SetText(_descriptionText, attack.Description);
            SetText(_damageText, attack.GetModifiedDamagePerPeg(0).ToString("0.##", CultureInfo.InvariantCulture));
            SetText(_critDamageText, attack.GetModifiedDamagePerPeg(1).ToString("0.##", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Places the card at the orb's position plus the offset, e.g. (5, 0) puts it to the right.
        /// </summary>
        public void MoveToPosition(Vector3 position, Vector3 offset)
        {
            transform.position = position + offset;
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
