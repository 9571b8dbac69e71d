/*
 * Watches the player health variable outside battle. When a change leaves it at zero or below, it
 * sets the player's dead animation flag, destroys the pachinko balls, requests save deletion,
 * raises NonBattleDeath and shows the game-over object.
 */
using System;
using UnityEngine;

namespace Scenarios
{
    public class NonBattleDeathHandler : MonoBehaviour
    {
        private static readonly int Dead = Animator.StringToHash("dead");
        public FloatVariable _playerHealth;
        public GameObject gameOverObject;
        /// <summary>
        /// DialogueSystemScenario subscribes to this static event to unlock an achievement and hide
        /// its text.
        /// </summary>
        public static Action NonBattleDeath = () => { };

        private void OnEnable()
        {
            _playerHealth.onValueChanged += CheckForDeath;
        }

        private void OnDisable()
        {
            _playerHealth.onValueChanged -= CheckForDeath;
        }

        private void CheckForDeath(float newVal, float oldVal)
        {
            // Runs on every change that ends at or below zero, for example 3 to -2, not only on
            // the first such change.
            if (newVal <= 0)
            {
                var player = GameObject.FindWithTag("Player");
                // The animation flag is set only if an object tagged "Player" exists.
                if (player != null) player.GetComponent<Animator>().SetBool(Dead, true);
                var balls = FindObjectsOfType<PachinkoBall>();
                if (balls != null && balls.Length > 0)
                {
                    foreach (var b in balls)
                    {
                        Destroy(b.gameObject);
                    }
                }

                SaveManager.RequestDelete();
                
                // Listeners run before the game-over object appears.
                NonBattleDeath?.Invoke();
        
                gameOverObject.SetActive(true);
            }
        
        }
    }
}
