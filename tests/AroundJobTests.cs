using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Battle.Enemies;
using Data;
using Peglin.Achievements;
using Tutorial;
using UI.OrbDisplay;
using Host;
using Peglin.ClassSystem;
using Saving;
using Worldmap;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>The jobs around the game: achievements, settings, pause, speed-up, tutorials, audio, debug helpers.</summary>
    public class AroundJobTests : HostTest
    {
        /// <summary>A new start of the program: the first scene, then the title screen.</summary>
        private string BootMenu()
        {
            Host.Boot();
            return Run("wait 0.1");
        }

        /// <summary>A new run as the menu's confirm starts it; the relic offer skipped, the forest map shown.</summary>
        private string StartRun()
        {
            GameAssets.CruciballManager.SetRunCruciballLevelAndClass(0, Class.Peglin);
            StaticGameData.StartingOrbs = GameAssets.Loadout(Class.Peglin).StartingOrbs.ToArray();
            StaticGameData.StartingRelics = GameAssets.Loadout(Class.Peglin).StartingRelics.ToArray();
            GameAssets.LoadMapData.NewGame = true;
            GameAssets.LoadMapData.SceneToLoad = GameAssets.LoadMapData.NewGameScene;
            SceneManager.LoadScene(HostScenes.RunStart);
            return Run("wait 0.1", "click SkipButton", "wait 1.5");
        }

        private static float Mixer(UnityEngine.Audio.AudioMixer mixer, string name)
        {
            Assert.True(mixer.GetFloat(name, out float value));
            return value;
        }

        [Fact]
        public void SettingsApplyAtOnceAndAreKeptAfterANewStart()
        {
            BootMenu();
            string output = Run("click OptionsButton", "select BGMSlider", "press UIHorizontal-", "select SFXSlider", "press UIHorizontal+",
                "click LanguageRight", "click SpeedupLevelRight", "click ClickToAimRight", "click VignetteLeft", "click ScreenshakeLeft",
                "show BGMPercent", "show BGMLabel", "show ScreenshakeText");

            Assert.Contains("TextMeshProUGUI.text: 70%", output);
            Assert.Contains("TextMeshProUGUI.text: Musique", output);
            Assert.Contains("TextMeshProUGUI.text: Faible", output);
            Assert.Equal(Mathf.Log10(0.35f) * 24, Mixer(GameAssets.Shared.BgmMixer, "BGMVolume"), 3);
            Assert.Equal(Mathf.Log10(0.45f) * 20, Mixer(GameAssets.Shared.SfxMixer, "SFXVolume"), 3);

            BootMenu();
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
            BootMenu();
            string output = Run("click OptionsButton", "select BGMSlider", "hold UIHorizontal+", "wait 3", "release UIHorizontal+", "show BGMPercent");
            Assert.Contains("TextMeshProUGUI.text: 100%", output);
            Assert.Equal(Mathf.Log10(0.5f) * 24, Mixer(GameAssets.Shared.BgmMixer, "BGMVolume"), 3);
        }

        [Fact]
        public void PauseStopsTimeAndItsButtonsResumeRestartAndQuit()
        {
            Host.Boot("Init");
            Assert.Contains("scene ForestMap", StartRun());
            string output = Run("press Pause", "show PausePanel", "show Clock", "wait 10", "scene");
            Assert.Contains("PausePanel active", output);
            Assert.Contains("Clock.TimeScale: 0", output);
            // Time stands still: the walk to the first node waits.
            Assert.Contains("scene ForestMap", output);

            // Pausing a second time resumes, and the walk goes on into the battle.
            output = Run("press Pause", "show PausePanel", "show Clock");
            Assert.Contains("PausePanel inactive", output);
            Assert.Contains("Clock.TimeScale: 1", output);

            GameObject before = GameHost.FindAny("PauseCanvas");
            Run("click PauseButton", "click RestartButton", "wait 1");
            Assert.True(before == null);
            Assert.Equal("ForestMap", SceneManager.GetActiveScene().name);
            Assert.False(PauseMenu.Paused);
            Assert.Equal(1f, Time.timeScale);

            Assert.Contains("scene MainMenu", Run("click PauseButton", "click QuitToMenuButton", "wait 0.04"));
            Run("click OptionsButton", "click QuitButton");
            Assert.True(Host.Quit);
        }

        [Fact]
        public void AbandonDeletesTheRunSaveAndResetsTheStreak()
        {
            Host.Boot("Init");
            StartRun();
            PlayerPrefs.SetInt(GameInit.BOSS_STREAK_PREF_STRING, 3);
            Assert.True(SaveManager.Instance.HasRunSaveData());

            Assert.Contains("scene MainMenu", Run("click PauseButton", "click AbandonButton", "wait 0.04"));
            Assert.False(File.Exists(Path.Combine(DataPath, "save_run.json")));
            Assert.False(SaveManager.Instance.HasRunSaveData());
            Assert.Equal(0, PlayerPrefs.GetInt(GameInit.BOSS_STREAK_PREF_STRING, -1));
            Assert.False(PauseMenu.Paused);
        }

        [Fact]
        public void SpeedUpIsHeldOrToggledAndTheToggleIsKeptForTheNextRun()
        {
            Host.Boot("Init");
            StartRun();
            Assert.Contains("Clock.TimeScale: 2", Run("hold Speedup", "show Clock"));
            Assert.Contains("Clock.TimeScale: 1", Run("release Speedup", "show Clock"));

            Run("click PauseButton", "click SpeedupModeRight", "click SpeedupLevelRight", "click ResumeButton", "press Speedup");
            Assert.Contains("Clock.TimeScale: 3", Run("wait 0.1", "show Clock"));

            Assert.Contains("Clock.TimeScale: 1", Run("click PauseButton", "click QuitToMenuButton", "wait 0.04", "show Clock"));
            StartRun();
            Assert.Contains("Clock.TimeScale: 3", Run("show Clock"));
        }

        [Fact]
        public void HowToPlayPagesTurn()
        {
            BootMenu();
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
            BootMenu();
            Assert.Contains("Speakers.Music: [menu_theme]", Run("show Speakers"));
            StartRun();
            Assert.Contains("Speakers.Music: [forest_map_theme]", Run("show Speakers"));
        }

        [Fact]
        public void LeavingTheShopPlaysItsJingle()
        {
            Host.Boot("Init");
            MapNode node = new GameObject("CurrentNode").AddComponent<MapNode>();
            node.ChildNodes = new[] { new GameObject("LeftNode").AddComponent<MapNode>(), new GameObject("RightNode").AddComponent<MapNode>() };
            foreach (MapNode n in new[] { node, node.ChildNodes[0], node.ChildNodes[1] }) UnityEngine.Object.DontDestroyOnLoad(n.gameObject);
            StaticGameData.currentNode = node;
            StaticGameData.dataToLoad = GameAssets.Shop;
            SceneManager.LoadScene("ShopScenario");
            Assert.Contains("Speakers.Music: [room_theme]", Run("wait 1", "show Speakers"));

            string output = Run("click ExitButton", "wait 1", "show Speakers");
            Assert.Contains("Speakers.Heard: [shop_exit_jingle]", output);
            Assert.Contains("Speakers.Music: [room_theme]", output);
        }

        [Fact]
        public void DebugHelpersCheckTheAchievementDataAndHideTheMenu()
        {
            BootMenu();
            string output = Run("click CheckAchievementDataButton", "show DebugMenu");
            Assert.DoesNotContain("error", output);
            Assert.Contains("DebugMenu inactive", output);

            // F5 reloads the map in the editor only; this is the player.
            StartRun();
            GameObject map = GameHost.FindAny("MapDebug");
            Run("press F5", "wait 0.04");
            Assert.True(map != null);
        }
    }
}
