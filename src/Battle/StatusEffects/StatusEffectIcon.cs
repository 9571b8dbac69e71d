/*
 * Shows one status effect as an icon with an intensity number, and destroys itself if it is given
 * zero or less. Mouse over shows the effect's tooltip next to the icon, and mouse exit hides it.
 * An optional hit-flash helper is kept showing the same sprite as the icon.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Battle.StatusEffects
{
    public class StatusEffectIcon : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _intensityText;
        [SerializeField] private UnityEngine.UI.Image _image;
        [FormerlySerializedAs("_effectType")] public StatusEffectType effectType;

        FlashWithArmorHit _hitFlash = null;
        /// <summary>
        /// The setter copies the current sprite at once, so a flash assigned after SetData still
        /// matches. It needs _image to be assigned.
        /// </summary>
        public FlashWithArmorHit hitFlash { set { _hitFlash = value; _hitFlash.SetSprite(_image.sprite); } }

        public void SetData(Sprite icon, int intensity, StatusEffectType type)
        {
            _image.sprite = icon;
            if (_hitFlash != null)
            {
                // Without this, a flash attached earlier would keep showing the previous sprite.
                _hitFlash.SetSprite(icon);
            }
            effectType = type;
            SetData(intensity);
        }

        public void SetData(int intensity)
        {
            // Non-positive intensity destroys the icon instead of showing 0. Destroy takes effect
            // at the end of the frame, so callers still hold a live reference until then.
            if (intensity <= 0)
            {
                Debug.LogWarning("StatusEffectIcon::SetData: Intensity was <= 0, deleting icon...");
                Destroy(gameObject);
                return;
            }
            _intensityText.text = intensity.ToString();
        }

        public void OnMouseOver()
        {
            // Display status effect card information
            TooltipManager.Instance.ShowTooltipStatusEffect(effectType,
                transform.position,
                new Vector3(1, -1));
        }
        public void OnMouseExit()
        {
            TooltipManager.Instance.HideTooltip();
        }
    }
}
