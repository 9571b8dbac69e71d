/*
 * Runs the main menu's play flow. It offers Continue when a run save exists. It fades and pans the
 * camera between the main canvas and character select. It sets the LoadMap flags for a new or
 * continued run, then loads the next scene in the build order. Awake wires up the input system and
 * modal panel and reports a corrupted save once. OnEnable reads the saved map data that
 * ContinueClicked later depends on.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Map;
using ToolBox.Serialization;
using E;
using Rewired.Integration.UnityUI;
using PeglinUI.ControllerSupport;
using DG.Tweening;
using I2.Loc;

namespace PeglinUI.MainMenu
{
	public class PlayButton : MonoBehaviour
	{
		#region Unity Methods

		private void Awake()
		{
			_button = GetComponent<Button>();
			// The event system is found by the "InputSystem" tag and used to set which UI element
			// controller input starts on.
			_rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();
			// Remembered so ReturnFromCharacterSelect can move the camera back to where the menu
			// began.
			_mainCanvasCameraY = Camera.main.transform.position.y;
			if (_modalPanel == null)
			{
				_modalPanel = FindObjectOfType<ModalPanel>();
			}
			if (_modalPanel == null)
			{
				// With no modal panel in the scene, one is made from the prefab under this
				// button's canvas.
				Canvas modalCanvas = GetComponentInParent<Canvas>();
				_modalPanel = Instantiate(_modalPanelPrefab, modalCanvas.transform).GetComponent<ModalPanel>();
			}

			if (SaveManager.SaveFileCorruptionDetector.Instance.SaveFileHasBeenCorrupted)
			{
				// The flag is cleared before notifying, so the corruption message appears only
				// once. The return skips the log warning when the panel shows it.
				SaveManager.SaveFileCorruptionDetector.Instance.SaveFileHasBeenCorrupted = false;
				if (_modalPanel != null)
				{
					_modalPanel.Notify(LocalizationManager.GetTranslation("Menu/save_data_corrupted"));
					return;
				}
				Debug.LogWarning("Save data was corrupted. The previous save data was backed up and a new save file will be created.");
			}
		}

		private void OnEnable()
		{
			bool runSaveExists = SaveManager.Instance.HasRunSaveData();
			if (runSaveExists)
			{
				// Loaded here because ContinueClicked reads its scene name. The Continue button is
				// only active when this load ran.
				_mapControllerSaveData = DataSerializer.Load<SaveObjectData>("MapController", ToolBox.Serialization.DataSerializer.SaveType.RUN) as MapControllerSaveData;
			}
			else
			{
				// With no run to continue, controller focus starts on the play button.
				_rewiredEventSystem.firstSelectedGameObject = gameObject;
			}

			continueButton.gameObject.SetActive(runSaveExists);
			// The sine wave text effect is enabled only when there is no run save.
			GetComponent<DOTweenSinWaveText>().enabled = !runSaveExists;
		}

		#endregion

		#region Screen Transition

		public void MovetoCharacterSelect()
		{
			var seq = DOTween.Sequence();
			// Append returns the sequence, so the canvas switch is hooked to the whole sequence
			// and runs only after both the fade and the camera move.
			seq.Append(_mainCanvasGroup.DOFade(0, canvasFadeTime)).onComplete += SwitchToRunConfigCanvas;
			seq.Append(Camera.main.transform.DOMoveY(characterSelectCameraY, cameraMoveTime));
			seq.Play();
		}

		public void ReturnFromCharacterSelect()
		{
			// Particles are turned off before leaving; SwitchToRunConfigCanvas turns them on when
			// entering.
			CruciballParticleSystem.DisableSystem();
			var seq = DOTween.Sequence();
			seq.Append(_characterSelectGroup.DOFade(0, characterSelectFadeTime)).onComplete += SwitchToMainCanvas;
			seq.Append(Camera.main.transform.DOMoveY(_mainCanvasCameraY, cameraMoveTime));
			seq.Play();
		}

		private void SwitchToRunConfigCanvas()
		{
			_mainCanvasGroup.gameObject.SetActive(false);
			_characterSelectGroup.gameObject.SetActive(true);
			_characterSelectGroup.GetComponent<CanvasGroup>().DOFade(1, canvasFadeTime).From(0);
			// Clears controller focus, which otherwise stays on the now hidden main menu element.
			_rewiredEventSystem.SetSelectedGameObject(null);
			CruciballParticleSystem.EnableSystem();
		}

		private void SwitchToMainCanvas()
		{
			_mainCanvasGroup.gameObject.SetActive(true);
			_mainCanvasGroup.GetComponent<CanvasGroup>().DOFade(1, canvasFadeTime).From(0);
			_characterSelectGroup.gameObject.SetActive(false);
			_rewiredEventSystem.SetSelectedGameObject(gameObject);
		}

		#endregion

		#region Button Methods

		public void LoadNextScene()
		{
			Load();
		}

		public void ConfirmRunConfigAndStartGame()
		{
			// Any existing run save is removed before the new run's LoadMap flags are set.
			SaveManager.RequestDelete();
			SetUpNewGameOnLoadMapData();
			Load();
		}

		public void ContinueClicked()
		{
			LoadMap.SceneToLoad = _mapControllerSaveData.SceneName;
			LoadMap.NewGame = false;
			LoadMap.ContinueGame = true;
			Load();
		}

		private void SaveModalCanceled()
		{
			_rewiredEventSystem.GetComponent<ControllerMenuHookup>().LastSelected = gameObject;
			_rewiredEventSystem.SetSelectedGameObject(gameObject);
		}

		private void SetUpNewGameOnLoadMapData()
		{
			LoadMap.NewGame = true;
			LoadMap.ContinueGame = false;
			LoadMap.SceneToLoad = LoadMap.NewGameScene;
		}

		public void Load()
		{
			if (fade)
			{
				fadePanel.gameObject.SetActive(true);
				fadePanel.enabled = true;
				fadePanel.DOFade(1f, screenFadeTime).From(0).onComplete += () =>
				{
					// Killing every tween before loading stops tweens from this menu running past
					// the load.
					DOTween.KillAll();
					DoLoad();
				};
			}
			else
			{
				DoLoad();
			}
		}

		private void DoLoad()
		{
			LoadSceneMode mode = additive ? LoadSceneMode.Additive : LoadSceneMode.Single;
			// Always loads the scene after the active one in the build order. Additive keeps the
			// current scene loaded as well.
			UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex + 1, mode);
		}
		#endregion
		public bool additive;
		public bool fade;
		public Image fadePanel;
		public float screenFadeTime = 0.65f;
		public float characterSelectCameraY = 2f;
		public float canvasFadeTime = 0.65f;
		public float characterSelectFadeTime = 0.35f;
		public float cameraMoveTime = 1.65f;

		[Header("Save system")]
		public LoadMapData LoadMap;

		[Header("Prefab references")]
		[SerializeField]
		private GameObject _modalPanelPrefab;

		private MapControllerSaveData _mapControllerSaveData;
		private ModalPanel _modalPanel;
		private RewiredEventSystem _rewiredEventSystem;

		[Header("GameObject Refs")]
		public CanvasGroup _mainCanvasGroup;
		public CanvasGroup _characterSelectGroup;
		public Button continueButton;
		public CruciballParticleToggle CruciballParticleSystem;

		[Header("Vars")]
		private float _mainCanvasCameraY;
		private Button _button;
	}
}
