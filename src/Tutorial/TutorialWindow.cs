/*
 * Pages through a TutorialElement's text, one string per page, using next, previous and finish
 * buttons. At any time only one of next or finish is visible. SetData must come before paging: it
 * resets to page 0, blocks the pause menu and sets the static open flags. FinishTutorial lifts the
 * block, clears isOpen, raises OnFinishedTutorial and then hides the window. When a focused button
 * is about to hide, controller focus is moved to another button through the RewiredEventSystem.
 */
using PeglinUI;
using Rewired.Integration.UnityUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Tutorial
{
    public class TutorialWindow : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _mainText;
        [SerializeField] private TextMeshProUGUI _pagesText;

        [SerializeField] private Button _nextPageButton;
        [SerializeField] private Button _previousPageButton;

        [SerializeField] private Button _finishTutorialButton;

        public delegate void TutorialFinished();

        /// <summary>
        /// This is a public delegate field, so subscribers add and remove handlers with += and -=.
        /// It is null-checked when invoked.
        /// </summary>
        public TutorialFinished OnFinishedTutorial;

        public static bool isOpen = false;
        /// <summary>
        /// SetData sets this to true and FinishTutorial leaves it true. TutorialManager clears it
        /// at the end of the frame.
        /// </summary>
        public static bool wasOpenThisFrame = false;

        private TutorialElement _tutorialData;
        private string[] _tutorialText;
        private int _currentPage;
        private int _maxPage;

        public void SetData(TutorialElement element)
        {
            _tutorialData = element;
            _currentPage = 0;

            _tutorialText = element.TutorialText;
            // The index of the last page. With 3 strings it is 2 and the counter shows "1/3". With
            // a single string it is 0, so only the finish button shows.
            _maxPage = _tutorialText.Length - 1;

            SetMainText();
            SetPagesText();
            SetButtonsStatus();

            // Needs an object tagged "InputSystem" with a RewiredEventSystem, so controller
            // navigation starts on the shown one of the next and finish buttons.
            GameObject.FindWithTag("InputSystem").GetComponent<RewiredEventSystem>().SetSelectedGameObject((_currentPage < _maxPage ? _nextPageButton : _finishTutorialButton).gameObject);
            PauseMenu.PauseBlock = true;
            isOpen = true;
            wasOpenThisFrame = true;
        }

        private void SetMainText()
        {
            _mainText.text = _tutorialText[_currentPage];
        }

        private void SetPagesText()
        {
            if (_pagesText != null)
            {
                _pagesText.text = (_currentPage + 1).ToString() + "/" + (_maxPage + 1).ToString();
            }
        }

        public void NextPage()
        {
            // Together with PreviousPage's guard, this keeps _currentPage within 0 to _maxPage.
            if (_currentPage >= _maxPage)
            {
                return;
            }

            _currentPage += 1;
            SetMainText();
            SetPagesText();
            SetButtonsStatus();
            if (_currentPage == _maxPage)
            {
                // The next button has just been hidden, so the focus goes to the finish button.
                GameObject.FindWithTag("InputSystem").GetComponent<RewiredEventSystem>().SetSelectedGameObject(_finishTutorialButton.gameObject);
            }
        }

        public void PreviousPage()
        {
            if (_currentPage <= 0)
            {
                return;
            }

            _currentPage -= 1;
            SetMainText();
            SetPagesText();
            SetButtonsStatus();
            if (_currentPage == 0)
            {
                // The previous button has just been hidden, so the focus goes to the next button.
                GameObject.FindWithTag("InputSystem").GetComponent<RewiredEventSystem>().SetSelectedGameObject(_nextPageButton.gameObject);
            }
        }

        public void FinishTutorial()
        {
            PauseMenu.PauseBlock = false;
            isOpen = false;
            // Handlers run while the window is still active. TutorialManager's handler
            // unsubscribes itself here.
            OnFinishedTutorial?.Invoke();
            this.gameObject.SetActive(false);
        }

        private void SetButtonsStatus()
        {
            // With 3 pages: page 0 shows only next, page 1 shows next and previous, and page 2
            // shows previous and finish.
            _nextPageButton.gameObject.SetActive(_currentPage < _maxPage);
            _previousPageButton.gameObject.SetActive(_currentPage > 0);
            _finishTutorialButton.gameObject.SetActive(_currentPage == _maxPage);
        }
    }
}
