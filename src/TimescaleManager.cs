/*
 * Owns Time.timeScale as a persistent singleton. It pauses, restores the right speed after a pause
 * and switches speed from a Rewired button or a manual toggle call. Scene loads reset the speed on
 * MainMenu, may restore it on PostMainMenu and decide whether input is handled. Update makes at
 * most one speed change per frame through an ordered if/else chain, so earlier branches take
 * priority.
 */
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TimescaleManager : MonoBehaviour
{
    public static TimescaleManager Instance;

    /// <summary>
    /// Rewired action id polled on player 0 for both hold and toggle modes.
    /// </summary>
    private const int SpeedupHoldAction = 24;

    private Player _player;
    private bool _isSpedUp;
    /// <summary>
    /// Remembers the last speed-up choice so the next PostMainMenu load can reapply it; MainMenu
    /// does not clear it.
    /// </summary>
    private bool _spedUpPrevRun;
    
    /// <summary>
    /// Set by ManualSpeedupToggle and consumed by Update; _isSpedUpManualToggle tracks manual speed
    /// apart from the button-driven _isSpedUp.
    /// </summary>
    private bool _manualToggleRequested;
    private bool _isSpedUpManualToggle;
    /// <summary>
    /// Starts true and stays true after a MainMenu load; any other scene load clears it.
    /// </summary>
    private bool _speedupToggleBlocked = true;
    
    private void Awake() {
        // A second instance destroys itself, so Instance and its subscriptions stay with the
        // first.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        
        DontDestroyOnLoad(gameObject);
        _player = ReInput.players.GetPlayer(0);
        Instance = this;
    }

    private void OnEnable()
    {
        PauseMenu.OnPauseToggled += HandlePauseToggle;

        SceneManager.sceneLoaded += HandleSceneLoaded;
    }

    private void OnDisable()
    {
        PauseMenu.OnPauseToggled -= HandlePauseToggle;
        
        SceneManager.sceneLoaded -= HandleSceneLoaded;
    }
    
    public void HandlePauseToggle(bool paused)
    {
        if (paused)
        {
            Time.timeScale = 0;
        }
        else
        {
            ReturnToNormalSpeed();
        }
    }

    public void ReturnToNormalSpeed()
    {
        // The speed-up level applies if either flag is set, otherwise 1. For example, with
        // SpeedupLevel 3 and the hold active, unpausing restores a timeScale of 3.
        Time.timeScale = _isSpedUp || _isSpedUpManualToggle ? SettingsManager.Instance.SpeedupLevel : 1;
    }

    public void ManualSpeedupToggle()
    {
        // Only records a request. It takes effect in a later Update that is not blocked or paused
        // and where no earlier branch matched.
        _manualToggleRequested = true;
    }
    
    private void HandleSceneLoaded(Scene scene, LoadSceneMode loadMode)
    {
        if (scene.name == "MainMenu")
        {
            // The main menu forces normal speed, clears both speed flags and blocks input, but
            // keeps _spedUpPrevRun.
            Time.timeScale = 1;
            _isSpedUp = false;
            _isSpedUpManualToggle = false;

            _speedupToggleBlocked = true;
        }
        else if (scene.name == "PostMainMenu")
        {
            if (PeglinUI.ReleaseDemoManager.ReleaseDemoActive)
            {
                // The demo runs at least 2x: a SpeedupLevel of 1.5 gives 2, and 3 gives 3.
                Time.timeScale = Mathf.Max(SettingsManager.Instance.SpeedupLevel, 2);
                _isSpedUp = true;
            }
            else if (_spedUpPrevRun)
            {
                Time.timeScale = SettingsManager.Instance.SpeedupLevel;
                _isSpedUp = true;
            }

            _speedupToggleBlocked = false;
        }
        else
        {
            _speedupToggleBlocked = false;
        }
    }

    void Update()
    {
        // Returning while paused keeps the pause's timeScale of 0 from being overwritten by input.
        if (_speedupToggleBlocked || PauseMenu.Paused) { return; }
        
        // Toggle mode: each press flips speed and stores the choice in _spedUpPrevRun.
        if (_player.GetButtonDown(SpeedupHoldAction) && SettingsManager.Instance.SpeedupToggle)
        {
            if (_isSpedUp) // Return to normal speed
            {
                Time.timeScale = 1;
                _isSpedUp = false;
                _spedUpPrevRun = false;
            }
            else
            {
                Time.timeScale = SettingsManager.Instance.SpeedupLevel;
                _isSpedUp = true;
                _spedUpPrevRun = true;
            }
        }
        else if (_player.GetButton(SpeedupHoldAction) && !SettingsManager.Instance.SpeedupToggle && !_isSpedUp)
        {
            // Hold mode: speeds up while the button is held and cancels any manual-toggle state.
            Time.timeScale = SettingsManager.Instance.SpeedupLevel;
            _isSpedUp = true;
            _isSpedUpManualToggle = false;
        }
        else if (!_player.GetButton(SpeedupHoldAction) && !SettingsManager.Instance.SpeedupToggle && _isSpedUp && !_isSpedUpManualToggle)
        {
            // Hold mode release returns to normal speed, unless the manual toggle is what holds
            // the speed-up.
            Time.timeScale = 1;
            _isSpedUp = false;
        }
        else if (_manualToggleRequested && !_isSpedUpManualToggle)
        {
            // The manual toggle sets only _isSpedUpManualToggle, not _isSpedUp, so the button
            // branches above leave it alone.
            Time.timeScale = SettingsManager.Instance.SpeedupLevel;
            _isSpedUpManualToggle = true;
            _manualToggleRequested = false;
            _spedUpPrevRun = true;
        }
        else if (_manualToggleRequested && _isSpedUpManualToggle)
        {
            Time.timeScale = 1;
            _isSpedUpManualToggle = false;
            _manualToggleRequested = false;
            _spedUpPrevRun = false;
        }
    }
}
