/*
 * Runs a text scenario scene. Awake picks the map data, using debugMapData when
 * StaticGameData.dataToLoad is null, then spawns the doodads and the navigation pegboard and fades
 * the intro curtain out. When that fade finishes, it starts the Dialogue System conversation named
 * after the scenario. The public methods are entry points for outside callers: they offer relics,
 * open the inventory for orb removal, upgrade or duplication, or leave the scene for a battle, a
 * boss or a secret tunnel. Every exit sets _navBlock so that ConversationEnded does not also start
 * navigation. Otherwise StartNavigation either picks the next node itself and loads it behind a
 * full curtain, or reveals the pegboard so the player can shoot. PauseMenu.PauseBlock is raised
 * while a curtain fades in and is lowered by most of the completion handlers.
 */
using System;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using Data;
using Data.Scenarios;
using Peglin.Achievements;
using PixelCrushers.DialogueSystem;
using PeglinUI;
using Relics;
using Scenarios;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LORVENEX.Scenarios
{
    public class DialogueSystemScenario : MonoBehaviour
    {
        /// <summary>
        /// Unlocked by HandleDeath when the player dies while this component is enabled.
        /// </summary>
        private Achievement achDieInTextScenario = AchievementData.Achievements[AchievementData.AchievementId.DIE_IN_TEXT_SCENARIO];
        
        public float introCurtainFadeTime = 0.65f;
        public float curtainFadeTime = 1f;
        public MapDataScenario debugMapData;
        public GameObject debugPegboardFrame;
        [Header("Nav Objs")]
        public InventoryViewController inventoryView;
        public GameObject navController;
        public GameObject playfieldMouseDetection;
        public Transform navOrbSpawnTransform;
        public Image fullCurtain;
        public Image navCurtain;
        [Header("Other Refs")]
        public CanvasGroup mainTextAnimatorCanvas;
        public TextScenarioInteractions textScenarioInteractions;
        public RelicManager relicManager;
        /// <summary>
        /// Being static, these handler lists are shared by every instance and stay alive across
        /// scene loads, so listeners must remove themselves.
        /// </summary>
        public static Action OnOrbAccepted = () => { };
        public static Action DialogueCurtainRemoved = () => { };
        
        
        private Image _fadeCurtain;
        private MapDataScenario _activeMapData;
        /// <summary>
        /// Set by each exit to a battle, a boss or the secret tunnel, and never cleared in this
        /// class; while it is true, ConversationEnded leaves navigation alone.
        /// </summary>
        private bool _navBlock;
        /// <summary>
        /// When set, StartNavigation rolls a random child node instead of letting the player choose
        /// by shot.
        /// </summary>
        private bool _randomNav;

        private void OnEnable()
        {
            // Subscribing only while enabled means a non-battle death triggers the achievement and
            // hides the text only in an active scenario.
            NonBattleDeathHandler.NonBattleDeath += HandleDeath;
        }

        private void OnDisable()
        {
            NonBattleDeathHandler.NonBattleDeath -= HandleDeath;
        }

        private void Awake()
        {
            // A null dataToLoad means the scene was opened directly; the debug data is used and no
            // background is spawned.
            if (StaticGameData.dataToLoad == null)
            {
                _activeMapData = debugMapData;
            }
            else
            {
                // dataToLoad must be a MapDataScenario here, because the as cast yields null for
                // any other type.
                _activeMapData = StaticGameData.dataToLoad as MapDataScenario;
                if (_activeMapData.background != null)
                {
                    Instantiate(_activeMapData.background);
                }
            }

            // An object tagged "Curtain" must exist in the scene; the pause menu stays blocked
            // until the intro fade completes.
            _fadeCurtain = GameObject.FindGameObjectWithTag("Curtain").GetComponent<Image>();
            PauseMenu.PauseBlock = true;
            _fadeCurtain.DOFade(0, introCurtainFadeTime).onComplete += DisableFadeCurtain;
            LoadData();
        }

        private void DisableFadeCurtain()
        {
            PauseMenu.PauseBlock = false;
            _fadeCurtain.enabled = false;
            // The conversation title is built from the scenario name, so a scenarioName of "Well"
            // starts "Scenario/Well".
            DialogueManager.StartConversation("Scenario/" + _activeMapData.scenarioName);
        }

        private void LoadData()
        {
            foreach (var doodad in _activeMapData.scenarioDoodads)
            {
                Instantiate(doodad);
            }

            // The navigation pegboard is built only when the data has a layout. The layout is
            // parented under this object, and the frame falls back to debugPegboardFrame when the
            // data has none.
            if (_activeMapData != null && _activeMapData.navigationPegLayout != null)
            {
                var peglayout = Instantiate(_activeMapData.navigationPegLayout.PegLayoutPrefab, transform);
                var frame = Instantiate(_activeMapData.pegboardFrame != null ? _activeMapData.pegboardFrame : debugPegboardFrame);
                navOrbSpawnTransform.position = _activeMapData.navigationPegLayout.BallStartingPosition;
                // A PredictionManager must exist in the scene; it receives the same layout, frame
                // and relic manager that the navigation shot uses.
                FindObjectOfType<PredictionManager>().Initialize(peglayout, frame, relicManager);
                navController.GetComponent<NavOnlyController>().Initialize();
                
            }
        }

        public void LoadEliteBattle()
        {
            LoadBattle(true);
        }

        public void LoadRandomBattle()
        {
            LoadBattle();
        }

        /// <summary>
        /// The Unskippable variants below pass false to the same inventory calls, which these
        /// versions call with the default argument.
        /// </summary>
        public void ChooseOrbForRemoval()
        {
            inventoryView.ShowInventoryForOrbRemoval();
        }

        public void ChooseOrbForRemovalUnskippable()
        {
            inventoryView.ShowInventoryForOrbRemoval(false);
        }
        
        public void ChooseOrbForUpgrade()
        {
            inventoryView.ShowInventoryForOrbUpgrade();
        }
        
        public void ChooseOrbForDuplication()
        {
            inventoryView.ShowInventoryForOrbDuplication();
        }
        
        public void ChooseOrbForDuplicationUnskippable()
        {
            inventoryView.ShowInventoryForOrbDuplication(false);
        }

        public void ChooseOrbForUpgradeUnskippable()
        {
            inventoryView.ShowInventoryForOrbUpgrade(false);
        }

        /// <summary>
        /// Blocks navigation, then fades the curtain to opaque; the battle is requested only after
        /// the fade completes.
        /// </summary>
        public void LoadSpecificBattle(MapDataBattle battle)
        {
            _navBlock = true;
            PauseMenu.PauseBlock = true;
            _fadeCurtain.gameObject.SetActive(true);
            _fadeCurtain.enabled = true;
            _fadeCurtain.DOFade(1, curtainFadeTime).onComplete += delegate
            {
                FinishLoadSpecificBattle(battle);
            };
        }

        private void FinishLoadSpecificBattle(MapDataBattle battle)
        {
            var mapController = FindObjectOfType<Map.MapController>();

            // With no MapController in the scene, the scenario falls back to ordinary navigation
            // instead of a battle.
            if (mapController == null)
            {
                Debug.LogWarning("MapController null when attempting to start specific Battle from Scenario. Elite?");
                StartNavigation();
                return;
            }
            
            mapController.LoadSpecificBattleFromScenario(battle);
            
        }

        public void SetRandomNav()
        {
            _randomNav = true;
        }
        
        

        public void OfferCommonRelic()
        {
            OfferRelic(RelicRarity.COMMON);
        }
        
        public void OfferRareRelic()
        {
            OfferRelic(RelicRarity.RARE);
        }
        
        public void OfferCommonOrRareRelic(float rareChance)
        {
            // rareChance is compared against a roll between 0 and 1; with 0.25, a roll of 0.1
            // gives RARE and a roll of 0.6 gives COMMON.
            RelicRarity rarity = UnityEngine.Random.value < rareChance ? RelicRarity.RARE : RelicRarity.COMMON;
            // The interactions object is activated before the offer so that its offer method runs
            // on an active object.
            textScenarioInteractions.gameObject.SetActive(true);
            textScenarioInteractions.OfferRelic(rarity);
        }

        public void OfferSpecificRelic(Relic relic)
        {
            textScenarioInteractions.gameObject.SetActive(true);
            textScenarioInteractions.OfferSpecificRelic(relic);
        }
        
        public void OfferSpecificRelicUnskippable(Relic relic)
        {
            textScenarioInteractions.gameObject.SetActive(true);
            textScenarioInteractions.OfferSpecificRelicNonSkippable(relic);
        }

        /// <summary>
        /// Both callers pass only the rarity, so a single relic is offered.
        /// </summary>
        private void OfferRelic(RelicRarity rarity, int quantity = 1)
        {
            textScenarioInteractions.gameObject.SetActive(true);
            textScenarioInteractions.OfferRelic(rarity, quantity);
        }

        /// <summary>
        /// Runs twice: the first call, with the curtain not yet opaque, starts the fade and
        /// registers itself as the fade's completion callback; the second call sees alpha 1 and
        /// asks the MapController for the boss. If the curtain is already opaque, the boss loads at
        /// once.
        /// </summary>
        public void LoadRandomBossBattle()
        {
            _navBlock = true;

            if (_fadeCurtain.color.a < 1)
            {
                PauseMenu.PauseBlock = true;
                _fadeCurtain.gameObject.SetActive(true);
                _fadeCurtain.enabled = true;
                _fadeCurtain.DOFade(1, curtainFadeTime).onComplete += LoadRandomBossBattle;
                return;
            }
            
            PauseMenu.PauseBlock = false;
            
            var mapController = FindObjectOfType<Map.MapController>();

            if (mapController == null)
            {
                Debug.LogWarning("MapController null when attempting to start Boss Battle from Scenario.");
                StartNavigation();
                return;
            }
            
            mapController.LoadBossBattleFromScenario();
        }
        
        /// <summary>
        /// The elite flag only selects which completion handler runs after the curtain reaches full
        /// opacity.
        /// </summary>
        private void LoadBattle(bool elite = false)
        {
            _navBlock = true;
            PauseMenu.PauseBlock = true;
            _fadeCurtain.gameObject.SetActive(true);
            _fadeCurtain.enabled = true;

            if (elite)
            {
                _fadeCurtain.DOFade(1, curtainFadeTime).onComplete += FinishLoadEliteBattle;
            }
            else
            {
                _fadeCurtain.DOFade(1, curtainFadeTime).onComplete += FinishLoadRegularBattle;
            }

        }

        public void ActivateSecretTunnel()
        {
            _navBlock = true;
            PauseMenu.PauseBlock = true;
            _fadeCurtain.gameObject.SetActive(true);
            _fadeCurtain.enabled = true;
            // The current node must be non-null; its secret tunnel connection replaces the next
            // node that LoadSelectedScene will load.
            StaticGameData.specificNodeOverride = StaticGameData.currentNode.secretTunnelConnection;
            navController.SetActive(true);
            _fadeCurtain.DOFade(1, curtainFadeTime).onComplete += LoadSelectedScene;
        }

        private void FinishLoadRegularBattle()
        {
            PauseMenu.PauseBlock = false;
            var mapController = FindObjectOfType<Map.MapController>();

            if (mapController == null)
            {
                Debug.LogWarning("MapController null when attempting to start non-elite Battle from Scenario. ");
                StartNavigation();
                return;
            }
            
            mapController.LoadBattleFromScenario();

        }

        private void FinishLoadEliteBattle()
        {
            PauseMenu.PauseBlock = false;
            var mapController = FindObjectOfType<Map.MapController>();

            if (mapController == null)
            {
                Debug.LogWarning("MapController null when attempting to start Elite Battle from Scenario. ");
                StartNavigation();
                return;
            }
            
            mapController.LoadBattleFromScenario(true);

        }

        /// <summary>
        /// Relays to the static event so that listeners in other objects hear that an orb was
        /// accepted.
        /// </summary>
        public void OrbAccepted()
        {
            OnOrbAccepted?.Invoke();
        }
        
        public void ConversationEnded()
        {
            // Navigation starts only if the conversation did not already leave for a battle, boss
            // or tunnel.
            if (!_navBlock)
            {
                // A relic offer still open waits for its choice before navigation starts.
                if (TextScenarioInteractions.isOpen)
                {
                    // StartNavigation removes itself from this event first thing, so it runs once
                    // when the open offer completes.
                    TextScenarioInteractions.OnInteractionComplete += StartNavigation;
                }
                else
                {
                    StartNavigation();
                }
            }
        }

        private void StartNavigation()
        {
            // Removing a handler that was never added does nothing in C#, so this is harmless on
            // the direct call from ConversationEnded.
            TextScenarioInteractions.OnInteractionComplete -= StartNavigation;
            
            // The node is picked automatically when random navigation is on, when there is no
            // current node, or when there is only one child; for example, with three children and
            // _randomNav set, Range(0, 3) yields 0, 1 or 2.
            if (_randomNav || StaticGameData.currentNode == null || StaticGameData.currentNode.ChildNodes.Length == 1)
            {
                if (_randomNav)
                {
                    StaticGameData.chosenNextNodeIndex = UnityEngine.Random.Range(0, StaticGameData.currentNode.ChildNodes.Length);
                }
                else
                {
                    StaticGameData.chosenNextNodeIndex = 0;
                }
                navController.SetActive(true);
                fullCurtain.enabled = true;
                PauseMenu.PauseBlock = true;
                // From(0, true) restarts the fade at transparent; LoadSelectedScene runs when it
                // ends, and it clears the pause block.
                fullCurtain.DOFade(1.2f, curtainFadeTime).From(0, true).onComplete += LoadSelectedScene;
            }
            else
            {
                // With several children and no random pick, the player chooses by shooting on the
                // navigation pegboard.
                StartCoroutine(NavigationDelay());

            }
        }

        private void LoadSelectedScene()
        {
            PauseMenu.PauseBlock = false;
            navController.GetComponent<NavOnlyController>().LoadSelectedScene();
        }

        private IEnumerator NavigationDelay()
        {
            // Waits one frame before the navigation controller is activated and prepared.
            yield return null;
            navController.SetActive(true);
            navController.GetComponent<NavOnlyController>().PrepareForNavigation();
            // Revealing the board ends in DisableCurtain, which raises DialogueCurtainRemoved and
            // enables playfield mouse input.
            navCurtain.DOFade(0, curtainFadeTime).onComplete += DisableCurtain;
        }

        private void HandleDeath()
        {
            AchievementManager.Instance.UnlockAchievement(achDieInTextScenario);
            HideTextCanvas();
        }

        private void HideTextCanvas()
        {
            mainTextAnimatorCanvas.gameObject.SetActive(false);
        }
        
        private void DisableCurtain()
        {
            // Raised before mouse detection is enabled, so listeners act before the player can
            // click the playfield.
            DialogueCurtainRemoved?.Invoke();
            playfieldMouseDetection.SetActive(true);
            navCurtain.enabled = false;
        }
    }
}
