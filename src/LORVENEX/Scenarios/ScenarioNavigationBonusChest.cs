/*
 * Watches bomb pegs on a scenario's navigation board. When an activated bomb leaves no uncleared
 * bomb in this scene, it plays the chest sound, sets the static flags that make the next chest a
 * rare bonus chest, has the tagged MapController store treasure data, hides the pachinko balls and
 * loads the "Treasure" scene once the sound has played. StoreRobbed is set at the same moment for
 * other code to read.
 */
using Data;
using UnityEngine;

namespace LORVENEX.Scenarios
{
    public class ScenarioNavigationBonusChest : MonoBehaviour
    {
        /// <summary>
        /// Static, so it stays true across scene loads; this class only ever sets it to true.
        /// </summary>
        public static bool StoreRobbed = false;
        [SerializeField] private AudioClip _bonusChestSound;
        private AudioSource _audioSource;
        private int _bombsRemaining;

        private void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
            // The first count; each bomb that goes off counts again the board's bombs still
            // standing, so bombs spawned after Awake are counted too.
            _bombsRemaining = FindObjectsOfType<Bomb>().Length;
        }
        
        private void OnEnable()
        {
            // Only peg activations that happen while this component is enabled are counted.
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
                // The aim preview's copies, in a scene of their own, are not the board's.
                _bombsRemaining = System.Array.FindAll(FindObjectsOfType<Bomb>(), b => !b.Cleared && b.gameObject.scene == gameObject.scene).Length;
                // Reaches zero only once every bomb in this scene reports Cleared.
                if (_bombsRemaining == 0)
                {
                    _audioSource.PlayOneShot(_bonusChestSound);
                    StoreRobbed = true;
                    // ChestScenarioController reads isBonusChest in its Awake and resets it there,
                    // so the flag affects only the chest scene loaded next.
                    global::Scenarios.ChestScenarioController.isBonusChest = true;
                    global::Scenarios.ChestScenarioController.rareChestRequested = true;
                    // An object tagged "MapController" carrying a MapController must exist, or
                    // this line throws.
                    GameObject.FindWithTag("MapController").GetComponent<Map.MapController>().AssignTreasureDataToStatic();
                    var pachinkoBalls = FindObjectsOfType<PachinkoBall>();
                    foreach (var ball in pachinkoBalls)
                    {
                        ball.gameObject.SetActive(false);
                    }
                    // The load waits out the chime plus 0.1 seconds, so a 1.5 second clip delays
                    // it to 1.6 seconds.
                    FindObjectOfType<NavOnlyController>().FadeAndLoad("Treasure", _bonusChestSound.length + 0.1f);
                }
            }
        }
    }
}
