/*
 * Steps the game language through a sorted list of localization languages, with the blocked ones
 * removed. The player steps with the arrow buttons or a controller's horizontal axis. Each step
 * wraps at the ends of the list, applies the language to the localization manager and the
 * settings, and raises OnLanguageChangeAction. It also shows a warning for any language not listed
 * in completedLanguages.
 */
using I2.Loc;
using PeglinUI.UI;
using Rewired;
using Rewired.Integration.UnityUI;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeglinUI
{
    public class LanguageSelect : MonoBehaviour
    {
        public delegate void LanguageChangeAction();
        public static LanguageChangeAction OnLanguageChangeAction;
        public GameObject warningText;
        public TMP_Text languageText;
        /// <summary>
        /// Names must match the localization language names exactly. Any language missing from this
        /// list shows warningText when selected.
        /// </summary>
        public List<string> completedLanguages = new List<string>{
            "English"
        };
        public Button leftArrow;
        public Button rightArrow;
        [Tooltip("Languages that exist in our sheet, but might have blocking issues in one form or another.")]
        public List<string> blockedLanguages;

        List<string> _languages;
        int _currentLanguage;
        bool _inputLock;
        [Tooltip("This gets really mangled while flipping through languages. Let's just hide it for now." +
            "(It's permanently hidden as soon as the player clicks the Steam link)")]
        [SerializeField] GameObject _wishlistText;
        EventSystem _eventSystem;
        Player _player;
        void OnEnable()
        {
            if (_eventSystem == null)
            {
                _eventSystem = GameObject.FindWithTag("InputSystem").GetComponent<RewiredEventSystem>();
            }
            if (_player == null)
            {
                _player = ReInput.players.GetPlayer(0);
            }

            // The list is built on the first enable only, so later changes to blockedLanguages
            // have no effect.
            if (_languages == null)
            {
                _languages = LocalizationManager.GetAllLanguages();
                // Sorting makes the stepping order alphabetical, whatever order the localization
                // data uses.
                _languages.Sort();
                foreach (string blockedLang in blockedLanguages)
                {
                    _languages.Remove(blockedLang);
                }
            }
            // IndexOf gives -1 when the current language is blocked or unknown, and that case
            // falls back to the first sorted entry.
            _currentLanguage = _languages.IndexOf(LocalizationManager.CurrentLanguage);
            if (_currentLanguage < 0)
            {
                _currentLanguage = 0;
            }
            // Runs on every enable, so showing the selector reapplies the language, saves it to
            // settings and raises the change event even when nothing changed.
            UpdateLanguage();

            // Removed first, so a later enable does not add another call per click.
            leftArrow.onClick.RemoveListener(PrevLanguage);
            rightArrow.onClick.RemoveListener(NextLanguage);
            leftArrow.onClick.AddListener(PrevLanguage);
            rightArrow.onClick.AddListener(NextLanguage);
        }

        private void Update()
        {
            float inputVal = _player.GetAxis("UIHorizontal");
            //Check for controller input only if this object is the currently selected game object
            if (Mathf.Abs(inputVal) > 0.05f && _eventSystem.currentSelectedGameObject == gameObject)
            {
                // The lock makes a held stick step only once. It releases only after the axis
                // returns to 0.05 or less, or the selector loses selection. Holding right at 0.8
                // for 30 frames moves one language, not thirty.
                if (!_inputLock)
                {
                    if (inputVal > 0.05f)
                    {
                        NextLanguage();
                    }
                    else
                    {
                        PrevLanguage();
                    }
                    _inputLock = true;
                }
            }
            else
            {
                _inputLock = false;
            }
        }

        public void NextLanguage()
        {
            _currentLanguage++;
            // Wraps past the end: with 5 languages, index 4 becomes 5 and then resets to 0.
            if (_currentLanguage >= _languages.Count)
            {
                _currentLanguage = 0;
            }
            UpdateLanguage();
            if (_wishlistText != null)
            {
                _wishlistText.SetActive(false);
            }
            ButtonHandleHover.OnUIButtonHover?.Invoke(2);
        }

        public void PrevLanguage()
        {
            _currentLanguage--;
            // Wraps before the start: from index 0 it goes to the last entry, Count - 1.
            if (_currentLanguage < 0)
            {
                _currentLanguage = _languages.Count - 1;
            }
            UpdateLanguage();
            if (_wishlistText != null)
            {
                _wishlistText.SetActive(false);
            }

            ButtonHandleHover.OnUIButtonHover?.Invoke(2);
        }

        public void UpdateLanguage()
        {
            languageText.text = _languages[_currentLanguage];
            // The display name is used both to set the language and to look up its code.
            LocalizationManager.SetLanguageAndCode(_languages[_currentLanguage], LocalizationManager.GetLanguageCode(_languages[_currentLanguage]));
            SettingsManager.Instance.Language = _languages[_currentLanguage];
            OnLanguageChangeAction?.Invoke();

            // The warning is re-evaluated on every change, so it hides again when a completed
            // language comes back.
            warningText.gameObject.SetActive(!completedLanguages.Contains(_languages[_currentLanguage]));
        }
    }
}
