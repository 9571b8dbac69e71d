/*
 * Health bar for scenarios: it mirrors the shared health and max-health variables in a slider and
 * a "current/max" label, and forwards external damage requests to the dialogue interactions
 * object. Subscriptions follow enable and disable, while Start draws the initial state.
 */
using TMPro;
using UnityEngine;

namespace Peglin
{
    public class PlayerScenarioHealthBar : MonoBehaviour
    {
        public FloatVariable playerHealth;
        public FloatVariable playerMaxHealth;
        public TMP_Text healthText;

        private UpdateSlider _updateSlider;
        public Scenarios.DialogueScriptableObjectInteractions _soInteractions;

        void OnEnable()
        {
            Battle.PlayerHealthController.OnExternalDamageRequested += DealDamage;
            playerHealth.onValueChanged += UpdateHealth;
            playerMaxHealth.onValueChanged += UpdateHealth;            
        }
        void Start()
        {
            _updateSlider = GetComponent<UpdateSlider>();
           
            // Fill is the plain ratio: 30 of 60 health gives 0.5 and the text "30/60". A max of 0
            // gives an infinite or NaN float rather than an exception.
            _updateSlider.UpdateSize(playerHealth.Value / playerMaxHealth.Value);
            healthText.text = playerHealth.Value.ToString() + "/" + playerMaxHealth.Value.ToString();
        }
        private void OnDisable()
        {
            Battle.PlayerHealthController.OnExternalDamageRequested -= DealDamage;
            playerHealth.onValueChanged -= UpdateHealth;
            playerMaxHealth.onValueChanged -= UpdateHealth;       
        }
        void UpdateHealth(float newVar, float oldVar)
        {
            // OnEnable subscribes before Start assigns the slider, so a value change arriving in
            // between fetches the slider here.
            if (_updateSlider == null)
            {
                _updateSlider = GetComponent<UpdateSlider>();
            }

            // Keeps the fill at or below 1 by writing health back down to the maximum.
            if(playerHealth.Value > playerMaxHealth.Value)
            {
                playerHealth.Set(playerMaxHealth.Value);
            }

            _updateSlider.UpdateSize(playerHealth.Value / playerMaxHealth.Value);
            healthText.text = playerHealth.Value.ToString() + "/" + playerMaxHealth.Value.ToString();
        }
        void DealDamage(float damage = 0f)
        {
            _soInteractions.DamagePlayer(damage);
        }        
    }
}
