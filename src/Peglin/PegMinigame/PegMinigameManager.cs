/*
 * Runs the peg minigame scene. On enable it loads the map data, spawns the board, reward slots and
 * bouncers between them, and fades the curtain out; only then is the orb armed. When the orb lands
 * in a reward slot, the upgrade panel opens. Proceed or skip grants the reward or not, then either
 * fades back to the map or fades out the reward layout and spawns a two-slot navigation layout. A
 * navigation slot picks the next node and fades to the map. _indexSelected, _chooseSuccess,
 * _fadeList and _playerDied carry state between these event callbacks.
 */
using DG.Tweening;
using Relics;
using PeglinUI.PostBattle;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static PachinkoBall;

namespace Peglin.PegMinigame
{
    public class PegMinigameManager : MonoBehaviour
    {
        [Header("Debug")]
        [SerializeField] private MapDataPegMinigame _mapDataDebug;

        [Header("Prefabs")]
        [SerializeField] private GameObject _dynamicSlotPrefab;

        [Header("Scene Refs")]
        [SerializeField] private RelicManager _relicManager;
        [SerializeField] private GameObject _navigationOrb;
        [SerializeField] private Transform _ballStartTransform;
        [SerializeField] private UpgradeConfirmationPanel _upgradeConfirmationPanel;
        [SerializeField] private Image _fullCurtain;
        [SerializeField] private PredictionManager _predictionManager;
        [SerializeField] private GameObject _playfieldMouseDetection;

        [Header("Parameters")]
        [SerializeField] private float _minBoundaryX = -8f;
        [SerializeField] private float _maxBoundaryX = 8f;
        [SerializeField] private float _boundaryY = -10f;
        [SerializeField] private float _bouncerVerticalOffset = 2f;
        [SerializeField] public float _fadeTime = .6f; // Time to fade in/out
        /// <summary>
        /// -1 means no reward awaits confirmation. It is set by a reward slot and reset after
        /// proceed or skip.
        /// </summary>
        private int _indexSelected = -1;
        private GameObject _ball;
        private MapDataPegMinigame _mapData;
        /// <summary>
        /// Once true, destroyed balls are no longer replaced automatically; nothing here sets it
        /// back to false.
        /// </summary>
        private bool _chooseSuccess;
        /// <summary>
        /// FadeInOut components of every bouncer and slot spawned for the current layout, faded out
        /// before the navigation layout appears.
        /// </summary>
        private List<FadeInOut> _fadeList = new();
        private List<DynamicSlotTrigger> _slots = new();

        private float _boundaryLength;
        private float _bouncerOffset;
        private float _slotOffset;

        private string _selectedScene;
        private bool _playerDied;
        /// <summary>
        /// Subscribing before Initialize means the board is rebuilt each time the component is
        /// enabled.
        /// </summary>
        private void OnEnable()
        {
            Scenarios.NonBattleDeathHandler.NonBattleDeath += HandleDeath;
            PachinkoBall.OnPachinkoBallDestroyed += PachinkoBallDestroyed;
            UpgradeOption.OnUpgradeOptionClicked += HandleUpgradeOptionClicked;
            Initialize();
        }

        private void OnDisable()
        {
            Scenarios.NonBattleDeathHandler.NonBattleDeath -= HandleDeath;
            PachinkoBall.OnPachinkoBallDestroyed -= PachinkoBallDestroyed;
            UpgradeOption.OnUpgradeOptionClicked -= HandleUpgradeOptionClicked;
        }

        //Since this is a scene manager for a MiniGame
        //It assumes that there will always be map data to load from before entering that scene.
        public void Initialize()
        {
            // Debug data is used only when the static load data is not minigame data.
            _mapData = StaticGameData.dataToLoad as MapDataPegMinigame;

            if (_mapData == null && _mapDataDebug == null)
            {
                Debug.LogError("MapData is not MapDataPegMinigame!");
                return;
            }

            if (_mapData == null && _mapDataDebug)
            {
                _mapData = _mapDataDebug;
            }

            // Rewards must be populated before their count sizes the slot layout below.
            _mapData.PopulateRewards();

            Instantiate(_mapData.background);

            var frame = Instantiate(_mapData.pegboardFrame);
            GameObject pegsHolder = Instantiate(_mapData.pegLayout);

            _predictionManager.Initialize(pegsHolder, frame, _relicManager);

            // The serialized curtain reference is replaced by the object tagged Curtain.
            _fullCurtain = GameObject.FindGameObjectWithTag("Curtain").GetComponent<Image>();
            _fullCurtain.enabled = true;

            PauseMenu.PauseBlock = true;

            // The orb is armed only when this fade finishes, so firing stays blocked during the
            // fade-in.
            _fullCurtain.DOFade(0, _fadeTime).From(1).onComplete += HideMainCurtain;

            CreateRewardBouncersAndSlots();
            CreateOrb();
        }

        private void CreateOrb()
        {
            _ball = Instantiate(_navigationOrb, _ballStartTransform.position, Quaternion.identity);
            // Re-fetched from the scene on each spawn, replacing the serialized reference.
            _predictionManager = FindObjectOfType<PredictionManager>();
            _ball.GetComponent<PachinkoBall>().Init(_relicManager, Vector2.zero, _predictionManager);
        }

        private void CalculateBouncerOffsets(int numberOfSlots)
        {
            // Example with bounds -8 and 8 and 4 slots: the length is 16, bouncers are spaced 4
            // apart, and the slot offset is 2. The absolute values assume the bounds lie on
            // opposite sides of zero.
            _boundaryLength = Mathf.Abs(_minBoundaryX) + Mathf.Abs(_maxBoundaryX);
            _bouncerOffset = _boundaryLength / numberOfSlots;
            _slotOffset = _bouncerOffset / 2f;
        }

        private void CreateRewardBouncersAndSlots()
        {
            _fadeList.Clear();
            CalculateBouncerOffsets(_mapData.Rewards.Count);
            CreateBouncers(_mapData.Rewards.Count);

            _slots = CreateSlots(_mapData.Rewards.Count);

            for (int i = 0; i < _slots.Count; ++i)
            {
                // The slot index matches the reward index, which assumes no slot was skipped by
                // CreateSlots.
                _slots[i].Initialize(i, HandleRewardSlotTriggerActivated, _bouncerOffset / 2f, _mapData.Rewards[i]);
            }
        }

        private void CreateNavigationBouncersAndSlots()
        {
            _fadeList.Clear();
            // Navigation always uses two slots, so the current node must have at least two
            // children for the icon lookup below.
            CalculateBouncerOffsets(2);
            CreateBouncers(2);

            List<DynamicSlotTrigger> slots = CreateSlots(2);
            for (int i = 0; i < slots.Count; i++)
            {
                DynamicSlotTrigger slot = slots[i];
                slot.Initialize(i, HandleNavigationSlotTriggerActivated, _bouncerOffset / 2f);
                slot.SetSprite(StaticGameData.currentNode.ChildNodes[i].activeIcon, Color.white, Vector3.one);
            }
        }

        private void CreateBouncers(int numberOfSlots)
        {
            //We start at 1 so as to not create a bouncer at the very left.
            for (int i = 1; i < numberOfSlots; ++i)
            {
                // With spacing 4 from -8, bouncers land at x -4, 0 and 4, raised 2 above the slot
                // row (y -8). This puts them only between slots, not at the walls.
                Vector2 bouncerPosition = new Vector2(_bouncerOffset * i + _minBoundaryX, _boundaryY + _bouncerVerticalOffset);
                GameObject currentBouncer = Instantiate(_mapData.bouncerPrefab, bouncerPosition, Quaternion.identity);
                _fadeList.Add(currentBouncer.GetComponent<FadeInOut>());
            }
        }

        private List<DynamicSlotTrigger> CreateSlots(int numberOfSlots)
        {
            List<DynamicSlotTrigger> slots = new List<DynamicSlotTrigger>();
            for (int i = 0; i < numberOfSlots; ++i)
            {
                // With spacing 4 and offset 2, slots center at x -6, -2, 2 and 6 on y -10, midway
                // between bouncers.
                Vector2 slotPosition = new Vector2(_bouncerOffset * i + _minBoundaryX + _slotOffset, _boundaryY);
                GameObject intermediary = Instantiate(_dynamicSlotPrefab, slotPosition, Quaternion.identity);

                DynamicSlotTrigger slot = intermediary.GetComponentInChildren<DynamicSlotTrigger>();
                // A prefab without the trigger is skipped, so the returned list can hold fewer
                // than numberOfSlots entries.
                if (slot == null)
                {
                    Debug.LogError("A DynamicSlotTrigger was not in the prefab instantiated");
                    continue;
                }

                slots.Add(slot);

                _fadeList.Add(slot.gameObject.GetComponent<FadeInOut>());
            }

            return slots;
        }

        /// <summary>
        /// Replaces the lost orb and re-arms it, so the player can keep shooting until a reward is
        /// taken.
        /// </summary>
        private void PachinkoBallDestroyed(PachinkoBall pBall)
        {
            //We don't want the new Minigame orb if a reward has been chosen.
            if (_chooseSuccess)
                return;

            CreateOrb();
            PrepareNavigationOrbForFiring();
        }

        private void HandleRewardSlotTriggerActivated(int index)
        {
            _indexSelected = index;
            _chooseSuccess = true;

            //Load the generic upgrade screen with the data from the reward we chose.
            _upgradeConfirmationPanel.gameObject.SetActive(true);
            _upgradeConfirmationPanel.PopulateDataForReward(_mapData.Rewards[index]);

            foreach (DynamicSlotTrigger slot in _slots)
            {
                slot.DisableTooltips();
            }

            // The orb is hidden so it cannot also land in another slot while the panel is open.
            _ball.SetActive(false);
        }

        private void HandleNavigationSlotTriggerActivated(int index)
        {
            // The left slot always leads to child 0; any other slot leads to the last child.
            if (index < 1)
            {
                StaticGameData.chosenNextNodeIndex = 0;
            }
            else
            {
                //We can't assume Navigation orb on right leads to node 1.
                StaticGameData.chosenNextNodeIndex = StaticGameData.currentNode.ChildNodes.Length - 1;
            }

            FadeAndLoad();
        }

        /// <summary>
        /// Called when either proceed or skip buttons are pressed after choosing an upgrade.
        /// </summary>
        private void HandleUpgradeOptionClicked(UpgradeOption.UpgradeType type, GameObject clickedButton, GameObject chosen)
        {
            // Clicks with no pending reward, or inspect clicks, leave the panel open.
            if (_indexSelected < 0 || type is UpgradeOption.UpgradeType.INSPECT_ORB_FOR_UPGRADE)
                return;

            // Anything but skip grants the selected reward.
            if (type != UpgradeOption.UpgradeType.SKIP)
                _mapData.Rewards[_indexSelected].Grant();

            _indexSelected = -1;
            _upgradeConfirmationPanel.gameObject.SetActive(false);

            //Node data could be null if coming straight from a debug scene.
            if (StaticGameData.currentNode == null || StaticGameData.currentNode.ChildNodes.Length == 1)
            {
                StaticGameData.chosenNextNodeIndex = 0;
                FadeAndLoad();
            }
            else
            {
                // Otherwise it waits 0.5s, letting the reward layout fade out before the
                // navigation layout spawns.
                StartCoroutine(WaitAndSpawnNav(.5f));
            }
        }

        private void HideMainCurtain()
        {
            _fullCurtain.enabled = false;
            PauseMenu.PauseBlock = false;

            PrepareNavigationOrbForFiring();
        }

        private void PrepareNavigationOrbForFiring()
        {
            // Arm, trajectory and mouse detection are all needed before the orb can be aimed and
            // fired again.
            _ball.GetComponent<PachinkoBall>().Arm();

            //Reenables the trajectory component.
            _ball.GetComponent<TrajectorySimulation>().enabled = true;

            //Allows mouse to be detected again so we can fire the orb.
            _playfieldMouseDetection.SetActive(true);
        }

        /// <summary>
        /// A null scene loads the active map. A fadeTime of zero or less falls back to _fadeTime;
        /// for example, -1 becomes 0.6.
        /// </summary>
        public void FadeAndLoad(string selectedScene = null, float fadeTime = -1)
        {
            _selectedScene = selectedScene;

            fadeTime = fadeTime > 0 ? fadeTime : _fadeTime;

            // Without a curtain the scene loads immediately, with no fade.
            Image curtain = GameObject.FindGameObjectWithTag("Curtain")?.GetComponent<Image>();
            if (curtain == null)
            {
                Debug.LogWarning("PegMinigame Manager trying to navigate with a missing curtain fade!");
                LoadSelectedScene();
                return;
            }

            curtain.enabled = true;
            // Killing running curtain tweens keeps an earlier fade from fighting this one or
            // firing its own completion.
            curtain.DOKill();

            PauseMenu.PauseBlock = true;

            curtain.DOFade(1, fadeTime).From(0).onComplete += LoadSelectedScene;
        }

        private void LoadSelectedScene()
        {
            PauseMenu.PauseBlock = false;

            // After a death, only the curtain is hidden and no scene is loaded.
            if (_playerDied)
            {
                _fullCurtain.gameObject.SetActive(false);
                return;
            }

            if (_selectedScene != null)
            {
                SceneManager.LoadScene(_selectedScene);
                return;
            }

            //On a normal run we want to reload the central map for the selected biome.
            //If active map scene is not set, try to load "ForestMap".
            if (StaticGameData.activeMapScene == null || StaticGameData.activeMapScene == "")
            {
                // Both a null and an empty scene name fall back to the forest map.
                Debug.LogWarning("No active map set in treasure/scenario room!");
                SceneManager.LoadScene("ForestMap");
                return;
            }

            SceneManager.LoadScene(StaticGameData.activeMapScene);
        }

        private IEnumerator WaitAndSpawnNav(float waitTime)
        {
            //We need to fade in the next nodes.
            if (_fadeList != null && _fadeList.Count > 0)
            {
                // Destroyed entries are skipped; the list is then cleared when the navigation
                // layout is built.
                foreach (FadeInOut fadeObj in _fadeList)
                {
                    if (fadeObj != null)
                        fadeObj.FadeOut(true);
                }
            }

            yield return new WaitForSeconds(waitTime);
            CreateOrb();
            PrepareNavigationOrbForFiring();
            CreateNavigationBouncersAndSlots();
        }

        private void HandleDeath()
        {
            // This is read only when the curtain finishes fading in LoadSelectedScene.
            _playerDied = true;
        }
    }
}
