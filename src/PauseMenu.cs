/*
 * Shows and hides a pause panel when Rewired player 0 presses Pause, when the application loses
 * focus (if that option is on), or when the public UI methods are called. The pause state is
 * published through the static Paused flag and the OnPauseToggled callback. Every pause change
 * goes through SetPaused, which honours PauseBlock, refreshes the volume sliders from
 * SettingsManager, and moves UI selection to the music slider and back. LateUpdate copies Paused
 * into WasPausedAtStartOfFrame. The scene-changing actions unpause first, because the static
 * Paused flag would otherwise stay set across the load.
 */
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Rewired;
using Rewired.Integration.UnityUI;

public class PauseMenu : MonoBehaviour
{

    public string mainMenuScene = "MainMenu";
    public delegate void PauseToggle(bool pauseState);
    /// <summary>
    /// Starts as an empty lambda so invoking it never needs a subscriber; the null-conditional call
    /// in SetPaused still covers the case where every handler has been removed.
    /// </summary>
    public static PauseToggle OnPauseToggled = pauseState => { /* Do nothing */ };

    [Tooltip("Are we controlling this from another menu? It does not play nicely with submenu")]
    [SerializeField] private bool _isSubMenu; 
    
    /// <summary>
    /// These statics are shared by all PauseMenu instances and keep their values across scene
    /// loads.
    /// </summary>
    public static bool Paused = false;
    public static bool WasPausedAtStartOfFrame = false;
    /// <summary>
    /// When true, requests to pause are ignored but resuming still works.
    /// </summary>
    public static bool PauseBlock = false;
    
    [SerializeField] private GameObject _pausePanel;
    [SerializeField] private Slider _bgmSlider;
    [SerializeField] private Slider _sfxSlider;
    [SerializeField] private Toggle _clickToAimToggle; 
    private bool pauseOnFocusLost = false;

    private Player _player;
    private RewiredEventSystem _rewiredEventSystem;
    private GameObject _previouslySelected; 

    private void Awake()
    {
        // Reset here so a block left over from an earlier scene does not carry into this one.
        PauseBlock = false;
        _player = ReInput.players.GetPlayer(0);
        // Needs an object tagged InputSystem that carries a RewiredEventSystem; without one, this
        // line throws.
        _rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();
        // Stored as an int where 1 means on; a missing key reads as off.
        pauseOnFocusLost = PlayerPrefs.GetInt("PauseOnFocusLost", 0) == 1; 

        // Uses the no-notify setter so loading the value does not call ToggleClickToFire.
        _clickToAimToggle?.SetIsOnWithoutNotify(ControllerInputManager.RequireConfirmationToFireSetting);
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus && pauseOnFocusLost)
        {
            SetPaused(true);
        }

    }

    void Update()
    {
        // A submenu ignores the button and relies on another menu calling Pause or Resume.
        if (!_isSubMenu && _player.GetButtonDown("Pause"))
        {
            SetPaused(!Paused);
        }
    }

    private void LateUpdate() {
        // Runs after every Update, so during the next frame's Update this still holds the state
        // from before any toggle made in that frame.
        WasPausedAtStartOfFrame = Paused;
    }

    private void SetPaused(bool paused)
    {
        if (paused && PauseBlock) return;
        
        Paused = paused;
        OnPauseToggled?.Invoke(paused);

        // Sliders are set without notify so UpdateBGMVol and UpdateSFXVol do not run and re-save
        // the settings.
        if (paused && SettingsManager.Instance && _bgmSlider != null && _sfxSlider != null)
        {
            _bgmSlider.SetValueWithoutNotify(SettingsManager.Instance.BgmVol);
            _sfxSlider.SetValueWithoutNotify(SettingsManager.Instance.SfxVol);
        }

        if (Paused)
        {
            SettingsManager.Instance?.InitializePreviousSettings();
        }

        _pausePanel.SetActive(Paused);

        if (!_isSubMenu)
        {
            if (Paused)
            {
                // Remembers the current selection for restoring on resume, then focuses the music
                // slider so controller navigation starts inside the panel.
                _previouslySelected = _rewiredEventSystem.currentSelectedGameObject; 
                _rewiredEventSystem.SetSelectedGameObject(_bgmSlider.gameObject);
            }

            else
            {
                // If nothing was selected before pausing, the selection is left as it is.
                if (_previouslySelected != null)
                {
                    _rewiredEventSystem.SetSelectedGameObject(_previouslySelected);
                }
            }
        }
    }

    public void Pause()
    {
        SetPaused(true);
    }

    public void Resume()
    {
        SetPaused(false);
    }

    public void ToggleFocusPause(bool value)
    {
        this.pauseOnFocusLost = value; 
        PlayerPrefs.SetInt("PauseOnFocusLost", value ? 1 : 0); 
    }

    public void ToggleClickToFire(bool value)
    {
        ControllerInputManager.RequireConfirmationToFireSetting = value;
    }

    public void Restart()
    {
        SetPaused(false);
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void AbandonRun()
    {
        //set to 0 for boss reward
        if (!StaticGameData.hasReachedBoss)
        {
            // The boss streak preference is zeroed unless the run reached the boss.
            PlayerPrefs.SetInt(GameInit.BOSS_STREAK_PREF_STRING, 0);
        }
        SetPaused(false);
        SaveManager.RequestDelete();
        SceneManager.LoadScene(mainMenuScene);

    }

    public void QuitToMenu()
    {
        SetPaused(false);
        SceneManager.LoadScene(mainMenuScene);
    }

    public void QuitToDesktop()
    {
        Application.Quit();

    }

    void OnApplicationQuit()
    {
        //set to 0 for boss reward
        if (!StaticGameData.hasReachedBoss)
        {
            // Quitting the application applies the same streak rule as AbandonRun.
            PlayerPrefs.SetInt(GameInit.BOSS_STREAK_PREF_STRING, 0);
        }
    }

    public void UpdateBGMVol(float val)
    {
        if(SettingsManager.Instance != null)
        {
            SettingsManager.Instance.BgmVol = val;
            // Every slider change is saved immediately.
            SettingsManager.Instance.SaveSoundSettings();
        }
    }

    public void UpdateSFXVol(float val)
    {
        if(SettingsManager.Instance != null)
        {
            SettingsManager.Instance.SfxVol = val;
            SettingsManager.Instance.SaveSoundSettings();
        }
    }
}
