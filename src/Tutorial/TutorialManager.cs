/*
 * Shows a tutorial window the first time a drawn ball carries an enabled TutorialElement, and
 * pauses the game until the window reports it is finished. ShouldPopupTutorial checks PlayerPrefs,
 * creates a single window on first use and reuses it, fills it, subscribes to its finish event and
 * marks the key as seen. HandleTutorialFinished unpauses and unsubscribes. At the end of the frame
 * it also clears the window's just-opened flag.
 */
using UnityEngine;

namespace Tutorial
{
    public class TutorialManager : MonoBehaviour
    {
        [SerializeField] private Canvas _tutorialCanvas;
        [SerializeField] private GameObject _tutorialWindowPrefab;
        [SerializeField] private GameObject _fadePanel;
        private TutorialWindow _tutorialWindow;
        private bool _paused;

        public static bool WasPausedAtStartOfFrame { get; protected set; }

        private void OnEnable()
        {
            DeckManager.onBallDrawn += HandleBallDrawn;
        }

        private void LateUpdate()
        {
            // Code that runs in the next frame's Update reads the pause state as it stood at the
            // end of the previous frame.
            WasPausedAtStartOfFrame = _paused;
        }

        public bool ShouldPopupTutorial(TutorialElement element)
        {
            // While the release demo is active, the seen key is ignored and tutorials show every
            // time.
            if (PlayerPrefs.HasKey(element.prefSaveKey) && !PeglinUI.ReleaseDemoManager.ReleaseDemoActive)
            {
                return false;
            }

            if (_tutorialWindow == null)
            {
                _tutorialWindow = Instantiate(_tutorialWindowPrefab, _tutorialCanvas.transform).GetComponent<TutorialWindow>();
            }

            _tutorialWindow.SetData(element);

            _tutorialCanvas.gameObject.SetActive(true);
            _tutorialWindow.gameObject.SetActive(true);
            // This handler is removed again in HandleTutorialFinished, so each finish is handled
            // once per popup.
            _tutorialWindow.OnFinishedTutorial += HandleTutorialFinished;

            // Already marked as seen even though the user hasn't got all the way through the tutorial
            PlayerPrefs.SetInt(element.prefSaveKey, 1);

            return true;
        }

        private void HandleBallDrawn(GameObject ball)
        {
            TutorialElement ballTutorialElement = ball.GetComponent<TutorialElement>();
            if (ballTutorialElement != null && ballTutorialElement.enabled && ShouldPopupTutorial(ballTutorialElement))
            {
                // Only this path pauses the game. A direct call to ShouldPopupTutorial shows the
                // window without pausing.
                TimescaleManager.Instance.HandlePauseToggle(true);
                _paused = true;
                _fadePanel.SetActive(true);
            }
        }

        private void HandleTutorialFinished()
        {
            TimescaleManager.Instance.HandlePauseToggle(false);
            _paused = false;
            _fadePanel.SetActive(false);
            _tutorialWindow.OnFinishedTutorial -= HandleTutorialFinished;
            // The flag is cleared only after the frame ends, so code still running this frame sees
            // that the window was open.
            StartCoroutine(MarkClosedAtEndOfFrame());
        }

        private System.Collections.IEnumerator MarkClosedAtEndOfFrame()
        {
            yield return new WaitForEndOfFrame();
            TutorialWindow.wasOpenThisFrame = false;
        }

        private void OnDisable()
        {
            DeckManager.onBallDrawn -= HandleBallDrawn;
        }
    }
}
