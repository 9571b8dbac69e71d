/*
 * Drives the cruciball difficulty wheel on the character select screen. It keeps the level the
 * player picked, clamps it to what the selected class has completed, and pushes it to the
 * cruciball manager. Class changes, the toggle button and the raise and lower buttons all end in
 * UpdateCruciballSelection, which sets the description, the number display and the wheel's
 * rotation. While the wheel is hidden the manager's level stays 0, and showing the wheel restores
 * the picked level, so hide and show must stay paired through cruciballActive.
 */
using DG.Tweening;
using I2.Loc;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;
using Saving;

namespace PeglinUI.MainMenu.Cruciball
{
    public class CruciballLevelSelector : MonoBehaviour
    {
        [Header("References")]
        public global::Cruciball.CruciballManager cruciballManager;

        public CharacterSelectController characterSelectController;

        public Button cruciballToggleButton;
        private TMPro.TMP_Text _cruciballToggleText;
        private RectTransform _cruciballToggleButtonRect;
        public TMPro.TMP_Text currentLevelDescText;
        public Button lowerLevelButton;
        public Button raiseLevelButton;
        public GameObject cruciballSliceContainer;
        public Image[] cruciballCompletedSlices;
        /// <summary>
        /// Found on a parent in Awake; fading its alpha shows or hides the whole wheel.
        /// </summary>
        private CanvasGroup _wheelCanvas;
        public CruciballParticleToggle cruciballParticleToggle;
        public CruciballNumberDisplayManager CruciballNumberDisplay;
        public Image cruciballCompleteOverlay;
        public Button customLoadoutButton;

        [ReorderableList]
        public string[] cruciballDescriptionKeys;

        [Header("Params")]
        public Color cruciballActiveTextColor = Color.white;

        public Color cruciballInactiveTextColor = Color.gray;
        /// <summary>
        /// Length of each wheel rotation tween; a new selection kills the running one first.
        /// </summary>
        private float _cruciballRotateDuration = 0.45f;
        public float fadeTime = 0.35f;
        public float cruciballButtonMoveTime = 0.35f;
        private const float CRUCIBALL_BUTTON_SHOWN_HEIGHT = -5f;
        public float slicePositionOffset = -2f;
        /// <summary>
        /// Degrees of wheel rotation per level; Init overwrites this default with 18.
        /// </summary>
        private float _sliceWidth = 5f;
        /// <summary>
        /// Anchored Y the toggle button slides back to when the class has no completed cruciball;
        /// read from its starting local position in Awake.
        /// </summary>
        private float _cruciballButtonHiddenHeight;
        /// <summary>
        /// Kept so a quick second selection can stop the rotation still in progress.
        /// </summary>
        private Tween currentWheelTween;

        private bool cruciballActive = true;
        /// <summary>
        /// Highest cruciball level this class has beaten; -1 means never completed or locked by the
        /// demo or IAP state.
        /// </summary>
        private int currentClassCompletedCruciballLevel = -1;

        private int _selectedCruciballLevel;
        /// <summary>
        /// Demo state seen at the last ClassChanged; OnEnable compares it to rebuild the wheel when
        /// demo mode has flipped since then.
        /// </summary>
        private bool _demoMode;

        private void Awake()
        {
            // Read before Start's Init, because ClassChanged fades this group and the toggle rect.
            _wheelCanvas = GetComponentInParent<CanvasGroup>();
            _cruciballToggleButtonRect = cruciballToggleButton.GetComponent<RectTransform>();
            _cruciballButtonHiddenHeight = cruciballToggleButton.transform.localPosition.y;
            _cruciballToggleText = cruciballToggleButton.GetComponentInChildren<TMPro.TMP_Text>();
            // The toggle text starts grey even though cruciballActive starts true; ClassChanged
            // recolours it by calling Show or Hide.
            _cruciballToggleText.color = cruciballInactiveTextColor;
        }

        private void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable keeps a disabled selector from
            // reacting to class changes.
            characterSelectController.OnSelectedClassChanged += ClassChanged;
            if (ReleaseDemoManager.ReleaseDemoActive != _demoMode)
            {
                Init();
            }
        }

        private void OnDisable()
        {
            characterSelectController.OnSelectedClassChanged -= ClassChanged;
        }

        private void Start()
        {
            Init();
        }

        private void Init()
        {
            _sliceWidth = 18f;
            // Starts one above the completed level so the next unbeaten level is offered, capped
            // at the number of levels. With 3 completed the pick is 4; with none recorded (-1) it
            // is 0, which ClassChanged raises to 1.
            _selectedCruciballLevel =
                cruciballManager.currentCruciballLevel = Mathf.Min(
                    PersistentPlayerData.Instance.CruciballLevels[characterSelectController.currentlySelectedClass] + 1,
                    global::Cruciball.CruciballManager.AVAILABLE_CRUCIBALL_LEVELS);
            ClassChanged(characterSelectController.currentlySelectedClass);
        }

        private void ClassChanged(SelectableCharacter character)
        {
            ClassChanged(character.characterClass);
        }

        private void ClassChanged(Peglin.ClassSystem.Class newClass)
        {
            // Demo builds, and platforms whose full game is not yet bought, treat every class as
            // never completed, which hides the wheel below.
            if (ReleaseDemoManager.ReleaseDemoActive || (IAPManager.PlatformRequiresIAPUnlock && !IAPManager.FullGamePurchased))
            {
                currentClassCompletedCruciballLevel = -1;
            }
            else
            {
                currentClassCompletedCruciballLevel = PersistentPlayerData.Instance.CruciballLevels[newClass];
            }
            _demoMode = ReleaseDemoManager.ReleaseDemoActive;
            // Clamps a level carried over from another class. With 7 picked and this class at 2
            // completed, the pick becomes 3.
            _selectedCruciballLevel = Mathf.Min(_selectedCruciballLevel, currentClassCompletedCruciballLevel + 1);
            if (_selectedCruciballLevel == 0)
            {
                _selectedCruciballLevel = 1;
            }

            // Sends level 0 while the wheel is toggled off, so a run only gets a cruciball level
            // when the wheel is shown.
            cruciballManager.SetRunCruciballLevelAndClass(cruciballActive ? _selectedCruciballLevel : 0, newClass);

            //if the player has not completed this class before, bail early
            if (currentClassCompletedCruciballLevel < 0)
            {
                HideCruciballSelect();
                cruciballToggleButton.enabled = false;
                _cruciballToggleButtonRect.DOAnchorPosY(_cruciballButtonHiddenHeight, cruciballButtonMoveTime);

                customLoadoutButton.enabled = false;
                customLoadoutButton.gameObject.SetActive(false);
            }
            else if (currentClassCompletedCruciballLevel >= 0)
            {
                customLoadoutButton.enabled = true;
                customLoadoutButton.gameObject.SetActive(true);
                if (cruciballActive)
                {
                    ShowCruciballSelect();
                }

                cruciballToggleButton.enabled = true;
                // Slides the toggle button into view. The first branch slides it back to its
                // hidden height.
                _cruciballToggleButtonRect.DOAnchorPosY(CRUCIBALL_BUTTON_SHOWN_HEIGHT, cruciballButtonMoveTime);
            }
        }

        #region Button Methods

        public void ToggleCruciballActive()
        {
            // Turning the wheel on is refused for a class with no completion, so the toggle stays
            // off there.
            if (cruciballActive)
            {
                HideCruciballSelect();
            }
            else if (currentClassCompletedCruciballLevel >= 0)
            {
                ShowCruciballSelect();
            }
        }

        private void HideCruciballSelect()
        {
            cruciballActive = false;
            // Zeroing the manager's level is what disables cruciball for the run.
            // ShowCruciballSelect restores it from the picked level.
            cruciballManager.currentCruciballLevel = 0;
            _wheelCanvas.DOFade(0, fadeTime);
            _cruciballToggleText.color = cruciballInactiveTextColor;

            cruciballParticleToggle.DisableSystem();
        }

        private void ShowCruciballSelect()
        {
            if (cruciballManager.currentCruciballLevel == 0)
            {
                // Takes at least 1 so showing the wheel never leaves the run at level 0.
                cruciballManager.currentCruciballLevel = Mathf.Max(_selectedCruciballLevel, 1);
            }

            cruciballActive = true;
            _wheelCanvas.DOFade(1, fadeTime);
            _cruciballToggleText.color = cruciballActiveTextColor;
            for (int i = 0; i < cruciballCompletedSlices.Length; i++)
            {
                // Slices below the completed count are lit. With 3 completed, slices 0 to 2 fade
                // in.
                bool slotComplete = i < currentClassCompletedCruciballLevel;
                // Slices from index 15 upward are faded in whatever the class has completed.
                bool demoSlot = i >= 15;
                float showImage = (slotComplete || demoSlot) ? 1f : 0f;

                cruciballCompletedSlices[i].DOFade(showImage, fadeTime);
            }

            // With 0 completed only level 1 can be picked, so cycling buttons would have nothing
            // to switch to.
            if (currentClassCompletedCruciballLevel <= 0)
            {
                lowerLevelButton.gameObject.SetActive(false);
                raiseLevelButton.gameObject.SetActive(false);
            }
            else
            {
                lowerLevelButton.gameObject.SetActive(true);
                raiseLevelButton.gameObject.SetActive(true);
            }

            cruciballParticleToggle.EnableSystem();
            UpdateCruciballSelection();
        }

        public void LowerCruciballLevel()
        {
            int preindex = _selectedCruciballLevel;
            int index = preindex - 1;
            // Going below level 1 wraps to the highest open level. With 3 completed, lowering from
            // 1 gives 4, capped at AVAILABLE_CRUCIBALL_LEVELS.
            if (index <= 0)
            {
                index = Mathf.Min(currentClassCompletedCruciballLevel + 1, global::Cruciball.CruciballManager.AVAILABLE_CRUCIBALL_LEVELS);
            }

            _selectedCruciballLevel = index;
            cruciballManager.currentCruciballLevel = index;
            // Only redraws when the level really changed, for example not when 1 wraps back to 1.
            if (preindex != index)
            {
                UpdateCruciballSelection();
            }
        }

        public void RaiseCruciballLevel()
        {
            int preindex = _selectedCruciballLevel;
            int index = preindex + 1;
            // The highest level the player may pick is one past the completed level. With 3
            // completed, raising from 4 gives 5, which is over 4 and wraps to 1.
            int maxIndex = Mathf.Min(currentClassCompletedCruciballLevel + 1, global::Cruciball.CruciballManager.AVAILABLE_CRUCIBALL_LEVELS);
            if (index > maxIndex)
            {
                index = 1;
            }

            _selectedCruciballLevel = index;
            cruciballManager.currentCruciballLevel = index;
            if (preindex != index)
            {
                UpdateCruciballSelection();
            }
        }

        private void UpdateCruciballSelection()
        {
            int sliceIndex = _selectedCruciballLevel;
            if (sliceIndex > 0)
            {
                currentLevelDescText.text = sliceIndex + ". " +
                                            LocalizationManager.GetTranslation("Cruciball/" +
                                                                               cruciballDescriptionKeys[sliceIndex -
                                                                                   1], applyParameters: true);
                CruciballNumberDisplay.UpdateDisplay(sliceIndex);
                // Points the wheel at the centre of the chosen slice. With width 18 and offset -2,
                // level 1 gives 7 degrees and level 3 gives 43.
                float angle = slicePositionOffset + _sliceWidth * 0.5f + (sliceIndex - 1) * _sliceWidth;
                if (currentWheelTween != null)
                {
                    // Killing without completing leaves the wheel at its current angle, so the new
                    // tween starts from there and does not snap to the old target first.
                    currentWheelTween.Kill(false);
                }

                currentWheelTween = transform.DORotate(Vector3.forward * angle, _cruciballRotateDuration);
            }
        }

        /// <summary>
        /// Reports whether the wheel is toggled on, which is when a run gets a nonzero cruciball
        /// level.
        /// </summary>
        public bool GetCruciballActive()
        {
            return cruciballActive;
        }

        #endregion
    }
}
