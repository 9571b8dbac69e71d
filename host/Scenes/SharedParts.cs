// The parts around the game that several scenes hold, each built as the scene files hold them (blank
// art): the time-scale manager, the music controller with its sources, the pause menu with its
// settings menu and pause button, the how-to-play pages, the tutorial window, the peg sounds, the
// achievement checkers and the debug helpers. A scene's builder calls the parts it holds.
using System.Collections.Generic;
using Audio;
using I2.Loc;
using Peglin.Achievements;
using PeglinUI;
using PeglinUI.LORVENEXDebug;
using PeglinUI.SettingsMenu;
using PeglinUI.SettingsMenu.Options;
using Rewired.Integration.UnityUI;
using TMPro;
using Tutorial;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class HostParts
    {
        /// <summary>The event system tagged "InputSystem" that menus select through, unless the scene has one.</summary>
        private static void InputSystem()
        {
            foreach (RewiredEventSystem system in Object.FindObjectsOfType<RewiredEventSystem>(true))
                if (system.gameObject.scene == UnityEngine.SceneManagement.SceneManager.GetActiveScene()) return;
            new GameObject("InputSystem") { tag = "InputSystem" }.AddComponent<RewiredEventSystem>();
        }

        /// <summary>
        /// What every scene holds around its own content: the time-scale manager (the first one
        /// lives on), the speakers, the music controller playing the scene's track (the first one
        /// lives on and takes the track of each later scene) and the pause menu with its settings.
        /// </summary>
        public static PauseMenu PersistentUI(AudioClip track, bool battleMusic = false)
        {
            Managers(track, battleMusic);
            return PauseMenu(false);
        }

        /// <summary>What a map holds around its own content: the persistent parts and the F5 reload.</summary>
        public static PauseMenu MapParts(AudioClip track)
        {
            PauseMenu menu = PersistentUI(track);
            DebugHelpers(true);
            return menu;
        }

        /// <summary>
        /// What the battle holds around its own content: the persistent parts (with the battle's
        /// music), the tutorial window, the peg sounds on the battle object, the achievement
        /// checkers and the boss's unlocks, and the game-over music on the player's game-over screen.
        /// </summary>
        public static PauseMenu BattleParts(BattleController battle, GameObject gameOver, GameObject bossPrefab)
        {
            PauseMenu menu = PersistentUI(GameAssets.Shared.BattleMusic, true);
            Tutorial();
            PegAudio(battle.gameObject);
            Achievements(bossPrefab);
            if (gameOver != null) gameOver.AddComponent<ChangeMusicOnEnable>().gameOverTrack = GameAssets.Shared.GameOverMusic;
            return menu;
        }

        /// <summary>
        /// What the title screen holds around its own menus: the music controller with the menu's
        /// music, the options (the pause menu as a sub-menu), the how-to-play pages and the debug
        /// helpers.
        /// </summary>
        public static void MainMenuParts()
        {
            Managers(GameAssets.Shared.MenuMusic, false);
            new GameObject("MainMenuBGM").AddComponent<LoadMainMenuBGM>().MainMenuBGM = GameAssets.Shared.MenuMusic;
            PauseMenu(true);
            HowToPlay();
            DebugHelpers(false);
        }

        // The event system (unless the scene has one), the time-scale manager, the senses and the music.
        private static void Managers(AudioClip track, bool battleMusic)
        {
            InputSystem();
            new GameObject("TimescaleManager").AddComponent<TimescaleManager>();
            Senses();
            Music(track, battleMusic);
            ExtraParts.Managers();
        }

        /// <summary>
        /// The host's stand-ins for what a person hears and feels, kept across scenes: "show
        /// Speakers" (the music playing and the sounds heard), "show Clock" (the game speed) and "show
        /// StoreOverlay" (the achievements unlocked, as the store's overlay would list them).
        /// </summary>
        private static void Senses()
        {
            if (Object.FindObjectOfType<Speakers>() != null) return;
            GameObject go = new GameObject("Speakers");
            go.AddComponent<Speakers>();
            Object.DontDestroyOnLoad(go);
            go = new GameObject("Clock");
            go.AddComponent<Clock>();
            Object.DontDestroyOnLoad(go);
            go = new GameObject("StoreOverlay");
            go.AddComponent<StoreOverlay>();
            Object.DontDestroyOnLoad(go);
        }

        /// <summary>The music controller: map, battle and jingle sources, the two mixers, the jingles.</summary>
        private static BGMController Music(AudioClip track, bool battleMusic)
        {
            GameAssets.SharedSet assets = GameAssets.Shared;
            GameObject go = new GameObject("BGMController");
            BGMController music = go.AddComponent<BGMController>();
            music.track = track;
            music.isBattleMusic = battleMusic;
            music.victoryTrack = assets.VictoryJingle;
            music.shopExitJingle = assets.ShopExitJingle;
            music.mapAudioSource = go.CreateChild("MapMusic").AddComponent<AudioSource>();
            music.battleAudioSource = go.CreateChild("BattleMusic").AddComponent<AudioSource>();
            music.oneTimeJingleAudioSource = go.CreateChild("Jingle").AddComponent<AudioSource>();
            music.mapAudioSource.loop = music.battleAudioSource.loop = true;
            music.Set("_bgmMixer", assets.BgmMixer).Set("_sfxMixer", assets.SfxMixer);
            return music;
        }

        /// <summary>
        /// The pause menu on its own canvas: the pause button, and the panel (shown while paused)
        /// with resume, restart, abandon, quit to menu and quit buttons and the settings menu. As a
        /// sub-menu (the title screen's options) an options button opens it and a close button
        /// shuts it, and the run's buttons are left out.
        /// </summary>
        private static PauseMenu PauseMenu(bool subMenu)
        {
            GameObject canvas = new GameObject(subMenu ? "OptionsCanvas" : "PauseCanvas");
            canvas.AddComponent<Canvas>();
            PauseMenu menu = canvas.AddComponent<PauseMenu>();
            GameObject panel = canvas.CreateChild(subMenu ? "OptionsPanel" : "PausePanel");
            panel.SetActive(false);
            // The panel's column stands beside the title's buttons and the pause button; the options
            // button stands below the title's buttons, as the how-to-play button does.
            panel.transform.localPosition = new Vector3(6f, 0f, 0f);
            Label(panel, subMenu ? "OptionsTitle" : "PauseTitle", subMenu ? "Menu/Options" : "Menu/Paused");
            if (subMenu)
            {
                ButtonTo(canvas, "OptionsButton", "Menu/Options", menu, "Pause").transform.localPosition = new Vector3(0f, -4f, 0f);
                Row(ButtonTo(panel, "CloseOptionsButton", "Menu/Close", menu, "Resume").gameObject);
            }
            else
            {
                ButtonTo(canvas, "PauseButton", null, null, null).gameObject.AddComponent<PauseButton>();
                Row(ButtonTo(panel, "ResumeButton", "Menu/Resume", menu, "Resume").gameObject);
                Row(ButtonTo(panel, "RestartButton", "Menu/Restart", menu, "Restart").gameObject);
                Row(ButtonTo(panel, "AbandonButton", "Menu/Abandon", menu, "AbandonRun").gameObject);
                Row(ButtonTo(panel, "QuitToMenuButton", "Menu/QuitToMenu", menu, "QuitToMenu").gameObject);
            }
            Row(ButtonTo(panel, "QuitButton", "Menu/QuitToDesktop", menu, "QuitToDesktop").gameObject);
            SettingsMenu(canvas, Place(panel.CreateChild("Settings")), menu);
            menu.Set("_isSubMenu", subMenu).Set("_pausePanel", panel);
            return menu;
        }

        /// <summary>
        /// The settings menu under the panel, its manager on the always-active holder: the music and
        /// sound sliders (through the pause menu to the mixers, with their percentages), the
        /// language switch, the click-to-aim toggle and the carousels of speed-up level and mode,
        /// click-to-aim, vignette, screen shake and pause-when-unfocused.
        /// </summary>
        private static SettingsManager SettingsMenu(GameObject holder, GameObject menu, PauseMenu pauseMenu)
        {
            Slider bgm = VolumeSlider(menu, "BGM", "Menu/Music", pauseMenu, "UpdateBGMVol");
            Slider sfx = VolumeSlider(menu, "SFX", "Menu/Sounds", pauseMenu, "UpdateSFXVol");
            Toggle clickToFire = menu.CreateChild("ClickToAimToggle").AddComponent<Toggle>();
            clickToFire.onValueChanged.AddPersistentListener(pauseMenu, "ToggleClickToFire");
            pauseMenu.Set("_bgmSlider", bgm).Set("_sfxSlider", sfx).Set("_clickToAimToggle", clickToFire);

            GameObject language = Row(menu.CreateChild("Language"));
            Label(language, "LanguageLabel", "Menu/Language");
            LanguageSelect select = language.AddComponent<LanguageSelect>();
            select.languageText = language.CreateChild("LanguageText").AddComponent<TextMeshProUGUI>();
            select.leftArrow = language.CreateChild("LanguageLeft").AddComponent<Button>();
            select.rightArrow = language.CreateChild("LanguageRight").AddComponent<Button>();
            select.warningText = language.CreateChild("LanguageWarning");
            select.blockedLanguages = new List<string>();

            BooleanOption focusPause = ScriptableObject.CreateInstance<BooleanOption>();
            focusPause.name = "PauseOnFocusLost";
            focusPause.locStrings = new[] { "Options/Off", "Options/On" };
            focusPause.changeSettingAction.AddPersistentListener(pauseMenu, "ToggleFocusPause");

            SettingsManager settings = holder.AddComponent<SettingsManager>();
            settings.Set("_speedupLevelCarousel", FloatCarousel(menu, "SpeedupLevel", new[] { 1.5f, 2f, 3f }, "Options/Speed1_5", "Options/Speed2", "Options/Speed3"))
                .Set("_speedupToggleCarousel", Carousel<CarouselOptionsBoolean>(menu, "SpeedupMode", "Options/Hold", "Options/Toggle"))
                .Set("_clickToAimCarousel", Carousel<CarouselOptionsBoolean>(menu, "ClickToAim", "Options/Off", "Options/On"))
                .Set("_vignetteCarousel", Carousel<CarouselOptionsInt>(menu, "Vignette", "Options/Off", "Options/Low", "Options/Full"))
                .Set("_screenshakeCarousel", FloatCarousel(menu, "Screenshake", new[] { 0f, 0.5f, 1f }, "Options/Off", "Options/Low", "Options/Full"));
            // The inspector's list of option assets and their carousels.
            System.Type pairType = typeof(SettingsManager).GetNestedType("OptionCarousel", System.Reflection.BindingFlags.NonPublic);
            System.Array pairs = System.Array.CreateInstance(pairType, 1);
            object pair = System.Activator.CreateInstance(pairType);
            pair.Set("option", focusPause).Set("carousel", Carousel<CarouselOptionsInt>(menu, "PauseOnFocusLost")).Set("playerPrefsKey", "PauseOnFocusLost");
            pairs.SetValue(pair, 0);
            settings.Set("_optionCarousels", pairs);
            ExtraParts.Settings(settings, menu, pauseMenu);
            return settings;
        }

        /// <summary>The title screen's how-to-play pages, opened by its button.</summary>
        private static HowToPlayController HowToPlay()
        {
            GameObject canvas = new GameObject("HowToPlayCanvas");
            canvas.AddComponent<Canvas>();
            HowToPlayController howToPlay = canvas.AddComponent<HowToPlayController>();
            ButtonTo(canvas, "HowToPlayButton", "Menu/HowToPlay", howToPlay, "ShowModal").transform.localPosition = new Vector3(0f, -5f, 0f);
            GameObject container = canvas.CreateChild("HowToPlay");
            container.SetActive(false);
            container.transform.localPosition = new Vector3(6f, 0f, 0f);
            howToPlay.howToPlayContainer = container;
            howToPlay.pages = new GameObject[3];
            for (int i = 0; i < howToPlay.pages.Length; i++)
                howToPlay.pages[i] = Label(container, "HowToPlayPage" + (i + 1), "HowToPlay/Page" + (i + 1)).gameObject;
            howToPlay.pageText = container.CreateChild("HowToPlayPageNumber").AddComponent<TextMeshProUGUI>();
            howToPlay.prevButton = Place(ButtonTo(container, "HowToPlayPrev", null, howToPlay, "PrevButtonClicked").gameObject);
            howToPlay.nextButton = Place(ButtonTo(container, "HowToPlayNext", null, howToPlay, "NextButtonClicked").gameObject);
            Place(ButtonTo(container, "HowToPlayClose", "Menu/Close", howToPlay, "CloseModal").gameObject);
            return howToPlay;
        }

        /// <summary>
        /// The battle's tutorial manager: its canvas (shown with a tutorial), the fade panel and the
        /// prefab of the paged window with its text, page count and buttons.
        /// </summary>
        private static TutorialManager Tutorial()
        {
            GameObject canvas = new GameObject("TutorialCanvas");
            canvas.AddComponent<Canvas>();
            GameObject fade = canvas.CreateChild("TutorialFade");
            fade.SetActive(false);
            canvas.SetActive(false);

            GameObject window = GameObject.CreateAsset("TutorialWindow");
            TutorialWindow script = window.AddComponent<TutorialWindow>();
            script.Set("_mainText", window.CreateChild("TutorialText").AddComponent<TextMeshProUGUI>())
                .Set("_pagesText", window.CreateChild("TutorialPages").AddComponent<TextMeshProUGUI>())
                .Set("_nextPageButton", ButtonTo(window, "TutorialNext", null, script, "NextPage"))
                .Set("_previousPageButton", ButtonTo(window, "TutorialPrevious", null, script, "PreviousPage"))
                .Set("_finishTutorialButton", ButtonTo(window, "TutorialFinish", "Menu/Close", script, "FinishTutorial"));

            TutorialManager manager = new GameObject("TutorialManager").AddComponent<TutorialManager>();
            manager.Set("_tutorialCanvas", canvas.GetComponent<Canvas>()).Set("_tutorialWindowPrefab", window).Set("_fadePanel", fade);
            return manager;
        }

        /// <summary>The peg sounds on the battle object: a source for pegs (pitch rises) and one for the rest.</summary>
        private static PegAudioManager PegAudio(GameObject battleObject)
        {
            GameAssets.SharedSet assets = GameAssets.Shared;
            PegAudioManager pegAudio = battleObject.AddComponent<PegAudioManager>();
            pegAudio.Set("_pegSfx", assets.PegSounds)
                .Set("_wallbounceSfx", assets.WallBounce)
                .Set("_bombExplosionSfx", assets.BombExplosion)
                .Set("_pegAudioSource", battleObject.CreateChild("PegAudio").AddComponent<AudioSource>())
                .Set("_sfxAudioSource", battleObject.CreateChild("SfxAudio").AddComponent<AudioSource>());
            return pegAudio;
        }

        /// <summary>
        /// The battle's achievement checker of the pegs hit in one shot, and the boss prefab's
        /// unlocks (added once to the prefab of this boot): the slime boss's achievement when its
        /// battle is won, the forest's boss achievement when it dies, and the first-turn kill.
        /// </summary>
        private static void Achievements(GameObject bossPrefab)
        {
            new GameObject("PegCountAchievementChecker").AddComponent<PegCountAchievementChecker>();
            if (bossPrefab == null || bossPrefab.GetComponent<UnlockAchievementOnFirstTurnDeath>() != null) return;
            bossPrefab.AddComponent<SpawnAchievementUnlockerForBattleEnd>().AchievementToUnlock = AchievementData.AchievementId.DEFEAT_SLIME_BOSS;
            bossPrefab.AddComponent<UnlockAchievementOnThisEnemyDying>().AchToUnlock = AchievementData.AchievementId.DEFEAT_FOREST_BOSS3;
            bossPrefab.AddComponent<UnlockAchievementOnFirstTurnDeath>();
        }

        /// <summary>
        /// The debug helpers: on a map, F5 reloads it (in the editor); on the title screen, the debug
        /// achievement unlocker with its check button, the store client's debug line and the debug
        /// menu (which hides itself).
        /// </summary>
        private static void DebugHelpers(bool map)
        {
            if (map)
            {
                new GameObject("MapDebug").AddComponent<MapDebug>();
                return;
            }
            GameObject canvas = new GameObject("DebugCanvas");
            canvas.AddComponent<Canvas>();
            DebugAchievementUnlocker unlocker = canvas.AddComponent<DebugAchievementUnlocker>();
            ButtonTo(canvas, "CheckAchievementDataButton", null, unlocker, "SetupAchievementData");
            canvas.AddComponent<SteamworksDebug>();
            DebugMenu debugMenu = canvas.CreateChild("DebugMenu").AddComponent<DebugMenu>();
            debugMenu.RootPanel = debugMenu.gameObject;
        }

        private static Slider VolumeSlider(GameObject menu, string name, string term, PauseMenu pauseMenu, string method)
        {
            Label(menu, name + "Label", term);
            GameObject go = menu.CreateChild(name + "Slider");
            Slider slider = go.AddComponent<Slider>();
            Row(go);
            SliderOption option = go.AddComponent<SliderOption>();
            option.slider = slider;
            option.minValue = 0.001f;
            option.maxValue = 0.5f;
            SetAudioPercentage percentage = menu.CreateChild(name + "Percent").AddComponent<SetAudioPercentage>();
            slider.onValueChanged.AddPersistentListener(pauseMenu, method);
            slider.onValueChanged.AddPersistentListener(percentage, "SetPercentageText");
            return slider;
        }

        private static CarouselOptionsFloat FloatCarousel(GameObject menu, string name, float[] values, params string[] terms)
        {
            CarouselOptionsFloat carousel = Carousel<CarouselOptionsFloat>(menu, name, terms);
            carousel.FloatValues = values;
            return carousel;
        }

        private static T Carousel<T>(GameObject menu, string name, params string[] terms) where T : CarouselOptions
        {
            GameObject go = Row(menu.CreateChild(name));
            Label(go, name + "Label", "Menu/" + name);
            T carousel = go.AddComponent<T>();
            carousel.locStrings = terms;
            carousel.Set("_leftArrow", go.CreateChild(name + "Left").AddComponent<Button>())
                .Set("_rightArrow", go.CreateChild(name + "Right").AddComponent<Button>())
                .Set("_optionText", go.CreateChild(name + "Text").AddComponent<TextMeshProUGUI>());
            return carousel;
        }

        /// <summary>Places the object on its parent's next row, below the ones made before it.</summary>
        private static GameObject Place(GameObject go)
        {
            go.transform.localPosition = new Vector3(0f, -go.transform.parent.childCount, 0f);
            return go;
        }

        /// <summary>
        /// A control of the menu's column, on its row: the controller's moves go up and down between
        /// the rows, and left and right change a slider's, carousel's or language's value.
        /// </summary>
        public static GameObject Row(GameObject go)
        {
            Selectable control = go.GetComponent<Selectable>();
            if (control == null) control = go.AddComponent<Selectable>();
            control.navigation = new Navigation { mode = Navigation.Mode.Vertical };
            return Place(go);
        }

        private static Button ButtonTo(GameObject parent, string name, string term, Object target, string method)
        {
            GameObject go = parent.CreateChild(name);
            Button button = go.AddComponent<Button>();
            if (target != null) button.onClick.AddPersistentListener(target, method);
            if (term != null) Label(go, name + "Label", term);
            return button;
        }

        private static TextMeshProUGUI Label(GameObject parent, string name, string term)
        {
            GameObject go = parent.CreateChild(name);
            TextMeshProUGUI text = go.AddComponent<TextMeshProUGUI>();
            go.AddComponent<Localize>().mTerm = term;
            return text;
        }
    }

    /// <summary>
    /// Stands for the speakers: what the audio sources play, for the host to print. "show Speakers"
    /// lists the music playing now and the sounds heard since the last look (clip and pitch).
    /// </summary>
    public class Speakers : MonoBehaviour
    {
        private static readonly List<string> _heard = new List<string>();

        static Speakers()
        {
            AudioSource.Played += Hear;
            EngineLoop.ResetAll += _heard.Clear;
        }

        public List<string> Music
        {
            get
            {
                var playing = new List<string>();
                foreach (AudioSource source in FindObjectsOfType<AudioSource>())
                    if (source.loop && source.isPlaying) playing.Add(source.clip.name);
                return playing;
            }
        }

        public List<string> Heard
        {
            get
            {
                var heard = new List<string>(_heard);
                _heard.Clear();
                return heard;
            }
        }

        private static void Hear(AudioSource source, AudioClip clip)
        {
            _heard.Add(source.pitch == 1f ? clip.name : clip.name + " (pitch " + source.pitch.ToString("0.0#", System.Globalization.CultureInfo.InvariantCulture) + ")");
        }
    }

    /// <summary>Stands for the sense of time: "show Clock" prints the game speed and whether the game is paused.</summary>
    public class Clock : MonoBehaviour
    {
        public float TimeScale => Time.timeScale;
        public bool Paused => PauseMenu.Paused;
    }

    /// <summary>Stands for the store's overlay: "show StoreOverlay" lists the achievements unlocked.</summary>
    public class StoreOverlay : MonoBehaviour
    {
        public List<string> Unlocked
        {
            get
            {
                var unlocked = new List<string>();
                foreach (Achievement achievement in AchievementData.Achievements.Values)
                    if (achievement.Unlocked) unlocked.Add(achievement.Name);
                return unlocked;
            }
        }
    }
}
