using System;
using System.Linq;
using I2.Loc;
using PeglinUI.SettingsMenu.Options;
using UI;
using UnityEngine;

/// <summary>
/// The player's settings, kept in PlayerPrefs across starts. Each scene's options menu holds one;
/// it joins the menu's carousels to the settings, so choosing an entry applies it at once, and
/// shows the stored values when the menu opens.
/// </summary>
public class SettingsManager : MonoBehaviour
{
    public static SettingsManager Instance;

    private const string BGM_VOL_PREF = "BGMVol";
    private const string SFX_VOL_PREF = "SFXVol";
    private const string LANGUAGE_PREF = "Language";
    private const string SPEEDUP_LEVEL_PREF = "SpeedupLevel";
    private const string SPEEDUP_TOGGLE_PREF = "SpeedupToggle";
    private const string VIGNETTE_PREF = "VignetteIntensity";
    private const string SCREENSHAKE_PREF = "ScreenshakeIntensity";

    /// <summary>
    /// Vignette levels off, low and full; full is the default.
    /// </summary>
    private static readonly float[] VignetteIntensities = { 0f, 0.5f, 1f };

    [Serializable]
    private class OptionCarousel
    {
        public Option option;
        public CarouselOptionsInt carousel;
        [Tooltip("The PlayerPrefs key where the option's setter stores the chosen entry.")]
        public string playerPrefsKey;
    }

    [Header("Options menu")]
    [SerializeField] private CarouselOptionsFloat _speedupLevelCarousel;
    [SerializeField] private CarouselOptionsBoolean _speedupToggleCarousel;
    [SerializeField] private CarouselOptionsBoolean _clickToAimCarousel;
    [SerializeField] private CarouselOptionsInt _vignetteCarousel;
    [SerializeField] private CarouselOptionsFloat _screenshakeCarousel;
    [Tooltip("Option assets shown by a carousel: its entries are the option's, and a choice applies the option.")]
    [SerializeField] private OptionCarousel[] _optionCarousels;

    private float _bgmVol;
    private float _sfxVol;
    private string _language;
    private float _speedupLevel;
    private bool _speedupToggle;
    private int _vignetteIntensity;
    private float _screenshakeIntensity;

    /// <summary>
    /// Reaches the music at once; SaveSoundSettings stores it.
    /// </summary>
    public float BgmVol
    {
        get => _bgmVol;
        set
        {
            _bgmVol = value;
            if (BGMController.instance != null)
            {
                BGMController.instance.bgmVol = value;
            }
        }
    }

    public float SfxVol
    {
        get => _sfxVol;
        set
        {
            _sfxVol = value;
            if (BGMController.instance != null)
            {
                BGMController.instance.sfxVol = value;
            }
        }
    }

    /// <summary>
    /// Stores the chosen language; the language select applies it to the localization.
    /// </summary>
    public string Language
    {
        get => _language;
        set
        {
            _language = value;
            PlayerPrefs.SetString(LANGUAGE_PREF, value);
        }
    }

    public bool ClickToAim
    {
        get => ControllerInputManager.RequireConfirmationToFireSetting;
        set => ControllerInputManager.RequireConfirmationToFireSetting = value;
    }

    /// <summary>
    /// The time scale of the sped-up game.
    /// </summary>
    public float SpeedupLevel
    {
        get => _speedupLevel;
        set
        {
            _speedupLevel = value;
            PlayerPrefs.SetFloat(SPEEDUP_LEVEL_PREF, value);
        }
    }

    /// <summary>
    /// On: the speed-up button toggles; off: the game is sped up while it is held.
    /// </summary>
    public bool SpeedupToggle
    {
        get => _speedupToggle;
        set
        {
            _speedupToggle = value;
            PlayerPrefs.SetInt(SPEEDUP_TOGGLE_PREF, value ? 1 : 0);
        }
    }

    /// <summary>
    /// A level; VignetteLevelToIntensity gives its multiplier.
    /// </summary>
    public int VignetteIntensity
    {
        get => _vignetteIntensity;
        set
        {
            _vignetteIntensity = value;
            PlayerPrefs.SetInt(VIGNETTE_PREF, value);
        }
    }

    /// <summary>
    /// Multiplies the screen shake of hits.
    /// </summary>
    public float ScreenshakeInstensity
    {
        get => _screenshakeIntensity;
        set
        {
            _screenshakeIntensity = value;
            PlayerPrefs.SetFloat(SCREENSHAKE_PREF, value);
        }
    }

    public static float VignetteLevelToIntensity(int level)
    {
        return VignetteIntensities[Mathf.Clamp(level, 0, VignetteIntensities.Length - 1)];
    }

    private void Awake()
    {
        Instance = this;
        LoadSettings();

        // The saved language wins over the localization's default.
        if (!string.IsNullOrEmpty(_language) && _language != LocalizationManager.CurrentLanguage)
        {
            LocalizationManager.SetLanguageAndCode(_language, LocalizationManager.GetLanguageCode(_language));
        }

        if (_speedupLevelCarousel != null) _speedupLevelCarousel.changeSettingAction += value => SpeedupLevel = value;
        if (_speedupToggleCarousel != null) _speedupToggleCarousel.changeSettingAction += value => SpeedupToggle = value;
        if (_clickToAimCarousel != null) _clickToAimCarousel.changeSettingAction += value => ClickToAim = value;
        if (_vignetteCarousel != null) _vignetteCarousel.changeSettingAction += value => VignetteIntensity = value;
        if (_screenshakeCarousel != null) _screenshakeCarousel.changeSettingAction += value => ScreenshakeInstensity = value;
        if (_optionCarousels != null)
        {
            foreach (OptionCarousel pair in _optionCarousels)
            {
                if (pair.option == null || pair.carousel == null) continue;
                pair.carousel.locStrings = pair.option.locStrings;
                pair.carousel.changeSettingAction += pair.option.ApplyOption;
            }
        }
    }

    private void Start()
    {
        InitializePreviousSettings();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Reads the stored settings again and shows them on the menu's carousels.
    /// </summary>
    public void InitializePreviousSettings()
    {
        LoadSettings();
        if (_speedupLevelCarousel != null) _speedupLevelCarousel.ShowOption(_speedupLevel);
        if (_speedupToggleCarousel != null) _speedupToggleCarousel.ShowOption(_speedupToggle);
        if (_clickToAimCarousel != null) _clickToAimCarousel.ShowOption(ClickToAim);
        if (_vignetteCarousel != null) _vignetteCarousel.ShowOption(_vignetteIntensity);
        if (_screenshakeCarousel != null) _screenshakeCarousel.ShowOption(_screenshakeIntensity);
        if (_optionCarousels == null) return;
        foreach (OptionCarousel pair in _optionCarousels)
        {
            if (pair.option == null || pair.carousel == null) continue;
            // The control mode is click-to-aim's; the float option (the music level) the level
            // nearest the music volume; another (pause when unfocused) the entry stored under its key.
            pair.carousel.ShowOption(pair.option is ControlModeOption ? (ClickToAim ? 1 : 0)
                : pair.option is FloatOption level ? Array.IndexOf(level.floatValues, level.floatValues.OrderBy(v => Mathf.Abs(v - _bgmVol)).First())
                : PlayerPrefs.GetInt(pair.playerPrefsKey, 0));
        }
    }

    public void SaveSoundSettings()
    {
        PlayerPrefs.SetFloat(BGM_VOL_PREF, _bgmVol);
        PlayerPrefs.SetFloat(SFX_VOL_PREF, _sfxVol);
        PlayerPrefs.Save();
    }

    private void LoadSettings()
    {
        // The volume defaults are the music controller's own.
        _bgmVol = PlayerPrefs.GetFloat(BGM_VOL_PREF, 0.4f);
        _sfxVol = PlayerPrefs.GetFloat(SFX_VOL_PREF, 0.4f);
        _language = PlayerPrefs.GetString(LANGUAGE_PREF, LocalizationManager.CurrentLanguage);
        _speedupLevel = PlayerPrefs.GetFloat(SPEEDUP_LEVEL_PREF, 2f);
        _speedupToggle = PlayerPrefs.GetInt(SPEEDUP_TOGGLE_PREF, 0) != 0;
        _vignetteIntensity = PlayerPrefs.GetInt(VIGNETTE_PREF, VignetteIntensities.Length - 1);
        _screenshakeIntensity = PlayerPrefs.GetFloat(SCREENSHAKE_PREF, 1f);
    }
}
