/*
 * Swaps a status icon's sprite to a flash sprite each time the player's armour is hit, then back
 * to the default sprite after flashTime seconds. It listens to PlayerHealthController.OnArmourHit
 * only while enabled, and Update counts the elapsed time.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Battle.StatusEffects
{
    [RequireComponent(typeof(Image))]
    public class FlashWithArmorHit : MonoBehaviour
    {
        private Image _icon;
        private float _elapsedFlashTime;
        private bool _flash;
        private Sprite _defaultSprite;
        /// <summary>
        /// Measured in Time.deltaTime, so the flash length follows the time scale.
        /// </summary>
        private float flashTime = 0.1f;

        public Sprite statusEffectFlash;
        
        private void OnEnable()
        {
            //Get components
            if (_icon == null)
            {
                _icon = GetComponent<Image>();
            }
            
            // Add event subscriptions
            PlayerHealthController.OnArmourHit += FlashWhite;
        }

        private void OnDisable()
        {
            // Remove event subscriptions
            PlayerHealthController.OnArmourHit -= FlashWhite;
        }

        private void Update()
        {
            // A new hit resets the elapsed time, so rapid hits lengthen one flash instead of
            // stacking.
            if (_flash && _elapsedFlashTime < flashTime)
            {
                _elapsedFlashTime += Time.deltaTime;
                if (_elapsedFlashTime >= flashTime)
                {
                    _flash = false;
                    _icon.sprite = _defaultSprite;
                }
            }
        }
        
        /// <summary>
        /// Sets only the sprite restored after a flash; it does not change the sprite shown now.
        /// </summary>
        public void SetSprite(Sprite sprite)
        {
            _defaultSprite = sprite;
        }
        
        private void FlashWhite(float armourLost)
        {
            _flash = true;
            _elapsedFlashTime = 0;
            _icon.sprite = statusEffectFlash;
        }
    }
}
