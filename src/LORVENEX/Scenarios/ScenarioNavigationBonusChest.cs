using Data;
using UnityEngine;

namespace LORVENEX.Scenarios
{
    /// <summary>
    /// On a scenario's navigation board, clearing every bomb robs the store and sends the player to
    /// a rare bonus treasure scene.
    /// </summary>
    public class ScenarioNavigationBonusChest : MonoBehaviour
    {
        public static bool StoreRobbed = false;
        [SerializeField] private AudioClip _bonusChestSound;
        private AudioSource _audioSource;
        private int _bombsRemaining;

        private void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
            // The bomb count is taken once in Awake, so bombs spawned later are not counted and
            // the check below never reaches zero.
            _bombsRemaining = FindObjectsOfType<Bomb>().Length;
        }
        
        private void OnEnable()
        {
            Peg.OnPegActivated += HandlePegDestruction;
        }

        private void OnDisable()
        {
            Peg.OnPegActivated -= HandlePegDestruction;
        }
        
        private void HandlePegDestruction(Peg.PegType type, Peg peg)
        {
            if (type == Peg.PegType.BOMB)
            {
                _bombsRemaining--;
                // Matches only exactly zero, so the reward fires once even if further bomb events
                // push the count below zero.
                if (_bombsRemaining == 0)
                {
                    _audioSource.PlayOneShot(_bonusChestSound);
                    StoreRobbed = true;
                    global::Scenarios.ChestScenarioController.isBonusChest = true;
                    global::Scenarios.ChestScenarioController.rareChestRequested = true;
                    GameObject.FindWithTag("MapController").GetComponent<Map.MapController>().AssignTreasureDataToStatic();
                    var pachinkoBalls = FindObjectsOfType<PachinkoBall>();
                    foreach (var ball in pachinkoBalls)
                    {
                        ball.gameObject.SetActive(false);
                    }
                    // The load waits until the chest sound has finished plus 0.1 seconds.
                    FindObjectOfType<NavOnlyController>().FadeAndLoad("Treasure", _bonusChestSound.length + 0.1f);
                }
            }
        }
    }
}
