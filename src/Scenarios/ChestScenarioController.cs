/*
 * Runs the treasure chest scene. Awake takes over the static bonus flag, removes the bombs for
 * bonus chests or once the per-area limit is reached, fades the scene in, spawns the map's
 * decorations and counts the bombs. The player opens the chest by clicking it or with the accept
 * button, which rolls the relic rarity and shows the relic popup. Skip, reached through the back
 * button, the skip button or the popup's end event, moves on to navigation: it either loads the
 * only next node or moves the camera to the navigation pegboard. Destroying every bomb of a normal
 * chest reloads this scene as a bonus chest.
 */
using System.Collections;
using DG.Tweening;
using Rewired;
using Data;
using PeglinUI;
using PeglinUI.PostBattle;
using Relics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Scenarios
{
    public class ChestScenarioController : MonoBehaviour
    {
        /// <summary>
        /// Counts the bonus chests earned through bombs; this class only increments it, so once it
        /// reaches BOMB_CHESTS_ALLOWED_PER_AREA, later chests destroy their bombs in Awake.
        /// </summary>
        public static int bombChestsOpened = 0;
        /// <summary>
        /// Set just before a bonus-chest scene loads, either here or by
        /// ScenarioNavigationBonusChest, and consumed and reset by the next Awake.
        /// </summary>
        public static bool isBonusChest = false;
        /// <summary>
        /// Forces the next opened chest to rare; OpenChest clears it as soon as it is read.
        /// </summary>
        public static bool rareChestRequested = false;
        
        private const int ACCEPT_BUTTON_ID = 9; //A
        private const int BACK_BUTTON_ID = 10; //B
        private const int BOMB_CHESTS_ALLOWED_PER_AREA = 1;
        
        private static readonly int ChestOpenString = Animator.StringToHash("Open");

        public float introFadeTime = 0.6f;
        public float curtainFadeTime = 1f;
        public float cameraNavY = 2f;
        public float cameraToNavMoveTime = 2f;

        [Header("Managers")]
        public RelicManager relicManager;

        [Header("GameObject Refs")]
        public GameObject chestHighlight;
        public GameObject BombContainer;
        public GameObject clickTextContainer;
        public BattleUpgradeCanvas relicGrantPopup;
        public NavOnlyController navController;
        public GameObject playfieldMouseDetection;
        public GameObject pegLayout;
        public Image navCurtain;
        public Image skipButton;

        [Header("Audio")]
        public float chestOpenDelay = 0.1f;
        public AudioClip chestOpenSound;
        public AudioClip bonusChestSound;

        /// <summary>
        /// Moves from UNOPENED to RELIC_SELECTION when the chest opens and to AWAITING_NAV_SHOT on
        /// Skip; the mouse and button handlers check it.
        /// </summary>
        private enum State
        {
            UNOPENED,
            RELIC_SELECTION,
            AWAITING_NAV_SHOT,
            AWAITING_NAV_COMPLETE
        }

        private AudioSource _audioSource;
        private Image _fullCurtain;
        private State _state = State.UNOPENED;
        private Player _player;
        private bool _isBonusChest;
        /// <summary>
        /// Replaced with the real bomb count at the end of Awake.
        /// </summary>
        private int _bombsRemaining = int.MaxValue;

        private void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
            DOTween.Clear(); //Safeguard against array out of bounds index exception presumably due to some weird double chest tween runs happening. 
            // The flag is copied and then reset at once, so the chest that follows is a normal one
            // unless bombs set the flag again.
            _isBonusChest = isBonusChest;
            isBonusChest = false;
            
            // A bonus chest never offers bombs, and neither does any chest once bombChestsOpened
            // reaches the limit, for example 1 >= 1.
            if (_isBonusChest || bombChestsOpened >= BOMB_CHESTS_ALLOWED_PER_AREA)
            {
                Destroy(BombContainer);
            }
            
            _player = ReInput.players.GetPlayer(0);

            _fullCurtain = GameObject.FindGameObjectWithTag("Curtain").GetComponent<Image>();
            _fullCurtain.enabled = true;
            PauseMenu.PauseBlock = true;
            _fullCurtain.DOFade(0, introFadeTime).From(1, true).onComplete += HideMainCurtain;
            
            // When data is present it must be a MapDataTreasure; the navigation controller is
            // initialized only in that case.
            if (StaticGameData.dataToLoad != null)
            {
                var data = StaticGameData.dataToLoad as MapDataTreasure;

                foreach (var doodad in data.scenarioDoodads)
                {
                    Instantiate(doodad);
                }

                if (data.background != null)
                {
                    Instantiate(data.background);
                }

                if (data.pegboardFrame != null)
                {
                    Instantiate(data.pegboardFrame);
                }
                
                navController.Initialize();
            }
            
            _bombsRemaining = FindObjectsOfType<Bomb>().Length;
        }

        private void OnEnable()
        {
            Peg.OnPegActivated += HandlePegDestruction;
            // When the relic popup finishes, Skip runs, so taking a relic also leads on to
            // navigation.
            BattleUpgradeCanvas.OnBattleUpgradeOver += Skip;
        }

        private void OnDisable()
        {
            Peg.OnPegActivated -= HandlePegDestruction;
            BattleUpgradeCanvas.OnBattleUpgradeOver -= Skip;

        }

        private void OnMouseEnter()
        {
            // The highlight appears only before opening, while leaving the chest always hides it.
            if (_state == State.UNOPENED)
            {
                chestHighlight.SetActive(true);
            }
        }

        private void OnMouseExit()
        {
            chestHighlight.SetActive(false);
        }

        public void OnMouseDown()
        {
            if (_state == State.UNOPENED)
            {
                OpenChest();
            }
        }

        private void HandlePegDestruction(Peg.PegType type, Peg peg)
        {
            if (type == Peg.PegType.BOMB)
            {
                // Counts down by one for each bomb activation; with three bombs, the third
                // activation reaches zero. This differs from ScenarioNavigationBonusChest, which
                // recounts the bombs.
                _bombsRemaining--;
                if (_bombsRemaining == 0 && bombChestsOpened < BOMB_CHESTS_ALLOWED_PER_AREA
                && _isBonusChest == false)
                {
                    _audioSource.PlayOneShot(bonusChestSound);
                    bombChestsOpened++;
                    isBonusChest = true;
                    var pachinkoBalls = FindObjectsOfType<PachinkoBall>();
                    foreach (var ball in pachinkoBalls)
                    {
                        ball.gameObject.SetActive(false);
                    }
                    // The same scene is reloaded after the chime, and its Awake sees the
                    // isBonusChest set above and treats the chest as a bonus chest.
                    navController.FadeAndLoad(SceneManager.GetActiveScene().name,  bonusChestSound.length + 0.1f);
                }
                
            }
        }

        private void Update()
        {
            if (GameBlockingWindow.windowOpen)
            {
                return; //Prevent player from doing other bad stuff while a modal is open.
            }
            // Accept only opens an unopened chest, while back skips from either the unopened or
            // the selection state.
            if (_player.GetButtonDown(ACCEPT_BUTTON_ID))
            {
                if (_state == State.UNOPENED)
                {
                    OpenChest();
                }
            }

            if (_player.GetButtonDown(BACK_BUTTON_ID))
            {
                if (_state == State.UNOPENED || _state == State.RELIC_SELECTION)
                {
                    Skip();
                }
            }
        }

        private void HideMainCurtain()
        {
            PauseMenu.PauseBlock = false;
            _fullCurtain.enabled = false;
        }
        
        private void OpenChest()
        {
            var data = StaticGameData.dataToLoad as MapDataTreasure;
            // CHEST_RARE_CHANCE is used only when there is no treasure data.
            var rareChance = RelicManager.CHEST_RARE_CHANCE;
            if (data != null)
            {
                rareChance = data.rareChance;
            }
            skipButton.GetComponentInChildren<I2.Loc.Localize>().Term = "Menu/Skip Relic";
            // A roll at or below the chance gives rare, so with a chance of 0.3 a roll of 0.2
            // gives RARE; a pending request forces RARE whatever the roll.
            var forceRare = rareChestRequested || (Random.value <= rareChance);
            rareChestRequested = false;
            relicGrantPopup.gameObject.SetActive(true);
            relicGrantPopup.ConfigureForRelicGrantOnly(forceRare ? RelicRarity.RARE : RelicRarity.COMMON);
            clickTextContainer.SetActive(false);
            // The open animation starts at once, and the sound follows chestOpenDelay seconds
            // later.
            GetComponent<Animator>().SetTrigger(ChestOpenString);
            _state = State.RELIC_SELECTION;
            StartCoroutine(PlayChestOpenSound());
        }

        private IEnumerator PlayChestOpenSound()
        {
            yield return new WaitForSeconds(chestOpenDelay);
            _audioSource.PlayOneShot(chestOpenSound);
        }

        public void Skip()
        {
            clickTextContainer.SetActive(false);
            // The button is disabled before its fade, so it cannot be pressed a second time during
            // the fade.
            skipButton.GetComponent<Button>().enabled = false;
            skipButton.DOFade(0, 0.2f).onComplete += DisableSkipButton;
            
            // A later call leaves the state at AWAITING_NAV_SHOT.
            if (_state == State.UNOPENED || _state == State.RELIC_SELECTION)
            {
                _state = State.AWAITING_NAV_SHOT;
            }

            // With no current node or only one child, node 0 is loaded straight away by calling
            // FadeAndLoad with null and -1.
            if (StaticGameData.currentNode == null || StaticGameData.currentNode.ChildNodes.Length == 1)
            {
                StaticGameData.chosenNextNodeIndex = 0;
                navController.FadeAndLoad(null, -1);
            }
            else
            {
                // The pause menu stays blocked until the camera reaches cameraNavY, and the nav
                // curtain fades out while navigation is prepared 0.1 seconds later.
                PauseMenu.PauseBlock = true;
                Camera.main.transform.DOMoveY(cameraNavY, cameraToNavMoveTime).onComplete += CameraMoveComplete;
                navCurtain.enabled = true;
                navCurtain.DOFade(0, curtainFadeTime).From(1, true).onComplete += DisableCurtain;
                StartCoroutine(PrepareForNavigation());
                // This branch needs dataToLoad to be a MapDataTreasure, because its pegboardFrame
                // is passed to the prediction manager.
                var treasureData = StaticGameData.dataToLoad as MapDataTreasure;
                var predictionManager = FindObjectOfType<PredictionManager>();
                predictionManager.Initialize(pegLayout, treasureData.pegboardFrame, relicManager);
                predictionManager.CreateFakePegboard();
            }
        }

        private IEnumerator PrepareForNavigation()
        {
            yield return new WaitForSeconds(0.1f);
            navController.PrepareForNavigation();
        }
        
        private void CameraMoveComplete()
        {
            PauseMenu.PauseBlock = false;
        }

        private void DisableCurtain()
        {
            playfieldMouseDetection.SetActive(true);
            navCurtain.enabled = false;
        }
        
        private void DisableSkipButton()
        {
             skipButton.gameObject.SetActive(false);
        }
    }
}
