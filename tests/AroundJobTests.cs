using System;
using System.IO;
using Host;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>The jobs around the game: achievements, settings, pause, speed-up, tutorials, audio, debug helpers.</summary>
    public class AroundJobTests : HostTest
    {
        // Until the menu and map scenes hold these parts, the test builds them into its own copies.
        private string BootWith(string scene, Action parts)
        {
            Host.Boot();
            SceneManager.RegisterScene(scene, parts);
            SceneManager.LoadScene(scene);
            return Run("wait 0.04");
        }

        private static void MapParts() => HostParts.MapParts(GameAssets.Shared.ForestMusic);

        private static float Mixer(UnityEngine.Audio.AudioMixer mixer, string name)
        {
            Assert.True(mixer.GetFloat(name, out float value));
            return value;
        }

        [Fact]
        public void SettingsApplyAtOnceAndAreKeptAfterANewStart()
        {
            BootWith("MainMenu", HostParts.MainMenuParts);
            string output = Run("click OptionsButton", "select BGMSlider", "press UIHorizontal-", "select SFXSlider", "press UIHorizontal+",
                "click LanguageRight", "click SpeedupLevelRight", "click ClickToAimRight", "click VignetteLeft", "click ScreenshakeLeft",
                "show BGMPercent", "show BGMLabel", "show ScreenshakeText");

            Assert.Contains("TextMeshProUGUI.text: 70%", output);
            Assert.Contains("TextMeshProUGUI.text: Musique", output);
            Assert.Contains("TextMeshProUGUI.text: Faible", output);
            Assert.Equal(Mathf.Log10(0.35f) * 24, Mixer(GameAssets.Shared.BgmMixer, "BGMVolume"), 3);
            Assert.Equal(Mathf.Log10(0.45f) * 20, Mixer(GameAssets.Shared.SfxMixer, "SFXVolume"), 3);

            BootWith("MainMenu", HostParts.MainMenuParts);
            output = Run("click OptionsButton", "show BGMSlider", "show BGMLabel", "show SpeedupLevelText", "show ClickToAimText", "show VignetteText", "show ScreenshakeText");
            Assert.Equal("French", LocalizationManager.CurrentLanguage);
            Assert.Equal(0.35f, GameHost.FindAny("BGMSlider").GetComponent<UnityEngine.UI.Slider>().value, 3);
            Assert.Equal(Mathf.Log10(0.35f) * 24, Mixer(GameAssets.Shared.BgmMixer, "BGMVolume"), 3);
            Assert.Contains("TextMeshProUGUI.text: Musique", output);
            Assert.Contains("TextMeshProUGUI.text: 3x", output);
            Assert.Contains("TextMeshProUGUI.text: Oui", output);
            Assert.Equal(1, SettingsManager.Instance.VignetteIntensity);
            Assert.Equal(0.5f, SettingsManager.Instance.ScreenshakeInstensity);
            Assert.True(SettingsManager.Instance.ClickToAim);
        }

        [Fact]
        public void AVolumePushedPastItsRangeStopsAtTheTop()
        {
            BootWith("MainMenu", HostParts.MainMenuParts);
            string output = Run("click OptionsButton", "select BGMSlider", "hold UIHorizontal+", "wait 3", "release UIHorizontal+", "show BGMPercent");
            Assert.Contains("TextMeshProUGUI.text: 100%", output);
            Assert.Equal(Mathf.Log10(0.5f) * 24, Mixer(GameAssets.Shared.BgmMixer, "BGMVolume"), 3);
        }

        [Fact]
        public void PauseStopsTimeAndItsButtonsResumeRestartAndQuit()
        {
            BootWith("ForestMap", MapParts);
            string output = Run("press Pause", "show PausePanel", "show Clock");
            Assert.Contains("PausePanel active", output);
            Assert.Contains("Clock.TimeScale: 0", output);
            float time = Time.time;
            Run("wait 1");
            Assert.Equal(time, Time.time);

            // Pausing a second time resumes.
            output = Run("press Pause", "show PausePanel", "show Clock");
            Assert.Contains("PausePanel inactive", output);
            Assert.Contains("Clock.TimeScale: 1", output);

            GameObject before = GameHost.FindAny("PauseCanvas");
            Run("click PauseButton", "click RestartButton", "wait 0.04");
            Assert.True(before == null);
            Assert.Equal("ForestMap", SceneManager.GetActiveScene().name);
            Assert.False(PauseMenu.Paused);
            Assert.Equal(1f, Time.timeScale);

            SceneManager.RegisterScene("MainMenu", HostParts.MainMenuParts);
            Assert.Contains("scene MainMenu", Run("click PauseButton", "click QuitToMenuButton", "wait 0.04"));
            Run("click OptionsButton", "click QuitButton");
            Assert.True(Host.Quit);
        }

        [Fact]
        public void AbandonDeletesTheRunSaveAndResetsTheStreak()
        {
            BootWith("ForestMap", MapParts);
            SceneManager.RegisterScene("MainMenu", HostParts.MainMenuParts);
            SaveManager.SaveRun();
            PlayerPrefs.SetInt(GameInit.BOSS_STREAK_PREF_STRING, 3);
            Assert.True(File.Exists(Path.Combine(DataPath, "save_run.json")));

            Assert.Contains("scene MainMenu", Run("click PauseButton", "click AbandonButton", "wait 0.04"));
            Assert.False(File.Exists(Path.Combine(DataPath, "save_run.json")));
            Assert.Equal(0, PlayerPrefs.GetInt(GameInit.BOSS_STREAK_PREF_STRING, -1));
            Assert.False(PauseMenu.Paused);
        }

        [Fact]
        public void SpeedUpIsHeldOrToggledAndTheToggleIsKeptForTheNextRun()
        {
            BootWith("ForestMap", MapParts);
            Assert.Contains("Clock.TimeScale: 2", Run("hold Speedup", "show Clock"));
            Assert.Contains("Clock.TimeScale: 1", Run("release Speedup", "show Clock"));

            Run("click PauseButton", "click SpeedupModeRight", "click SpeedupLevelRight", "click ResumeButton", "press Speedup");
            Assert.Contains("Clock.TimeScale: 3", Run("wait 0.1", "show Clock"));

            SceneManager.RegisterScene("MainMenu", HostParts.MainMenuParts);
            Assert.Contains("Clock.TimeScale: 1", Run("click PauseButton", "click QuitToMenuButton", "wait 0.04", "show Clock"));
            SceneManager.RegisterScene(HostScenes.RunStart, MapParts);
            SceneManager.LoadScene(HostScenes.RunStart);
            Assert.Contains("Clock.TimeScale: 3", Run("wait 0.04", "show Clock"));
        }

        [Fact]
        public void HowToPlayPagesTurn()
        {
            BootWith("MainMenu", HostParts.MainMenuParts);
            string output = Run("click HowToPlayButton", "show HowToPlayPageNumber", "show HowToPlayPrev", "click HowToPlayNext", "click HowToPlayNext",
                "show HowToPlayPageNumber", "show HowToPlayPage3", "show HowToPlayNext");
            Assert.Contains("TextMeshProUGUI.text: 1/3", output);
            Assert.Contains("HowToPlayPrev inactive", output);
            Assert.Contains("TextMeshProUGUI.text: 3/3", output);
            Assert.Contains("TextMeshProUGUI.text: Refresh pegs bring back the pegs you hit.", output);
            Assert.Contains("HowToPlayNext inactive", output);
            Assert.Contains("HowToPlay inactive", Run("click HowToPlayPrev", "click HowToPlayClose", "show HowToPlay"));
        }

        [Fact]
        public void MusicFollowsTheScenes()
        {
            BootWith("MainMenu", HostParts.MainMenuParts);
            Assert.Contains("Speakers.Music: [menu_theme]", Run("wait 0.04", "show Speakers"));
            SceneManager.RegisterScene("ForestMap", MapParts);
            SceneManager.RegisterScene("Battle", () => HostParts.PersistentUI(GameAssets.Shared.BattleMusic, true));
            SceneManager.LoadScene("ForestMap");
            Assert.Contains("Speakers.Music: [forest_map_theme]", Run("wait 0.04", "show Speakers"));
            SceneManager.LoadScene("Battle");
            Assert.Contains("Speakers.Music: [battle_theme]", Run("wait 0.04", "show Speakers"));
            SceneManager.LoadScene("ForestMap");
            Assert.Contains("Speakers.Music: [forest_map_theme]", Run("wait 0.04", "show Speakers"));
        }

        [Fact]
        public void DebugHelpersCheckTheAchievementDataAndHideTheMenu()
        {
            BootWith("MainMenu", HostParts.MainMenuParts);
            string output = Run("click CheckAchievementDataButton", "show DebugMenu");
            Assert.DoesNotContain("error", output);
            Assert.Contains("DebugMenu inactive", output);

            // F5 reloads the map in the editor only; this is the player.
            BootWith("ForestMap", MapParts);
            GameObject map = GameHost.FindAny("MapDebug");
            Run("press F5", "wait 0.04");
            Assert.True(map != null);
        }
    }
}
