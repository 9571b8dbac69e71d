/*
 * These tests drive the game through the host's text commands (click, press, hold, release,
 * select, aim, show, wait) and check the returned text and the game's static state. They cover
 * settings, pause and speed-up, abandoning a run, how-to-play and orb tutorials, music and
 * jingles, achievements, tooltips and debug helpers. Each test boots with Host.Boot and feeds Run
 * command strings, then searches the output for lines such as "Clock.TimeScale: 0" or "X
 * inactive". OpenBattle fixes the random seed, loads the battle and restacks the deck so the named
 * orbs come first. Shoot and ShotEffects step time until the launcher is armed again or the battle
 * is over. A second boot inside a test stands for a new start of the program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Battle.Enemies;
using Battle.StatusEffects;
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
using TMPro;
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
            // The two outputs are joined, so a caller can find the scene change the run's start
            // printed, as in "scene ForestMap".
            return NewRun() + Run("wait 1.5");
        }

        /// <summary>
        /// This is true once the battle has ended and waits for its post-battle controller. Loops
        /// pair it with Armed so they stop either when the next shot is ready or when no further
        /// shot comes.
        /// </summary>
        private static bool Over() => BattleController.CurrentBattleState == BattleController.BattleState.AWAITING_POST_BATTLE_CONTROLLER;

        /// <summary>
        /// A battle (the easy one, or the boss's as the map loads it) with the named orbs drawn
        /// first, in that order (added on top of the deck if the deck lacks them).
        /// </summary>
        private void OpenBattle(string[] firstOrbs, bool boss = false, float enemyHealth = 0f)
        {
            Host.Boot("Init");
            // A positive value overwrites both starting healths on the three enemy prefabs before
            // the Battle scene spawns from them. The default 0 leaves the prefabs as they are.
            if (enemyHealth > 0f)
                foreach (GameObject prefab in new[] { GameAssets.BossEnemy, GameAssets.SlimeEnemy, GameAssets.ArcherEnemy })
                    prefab.GetComponent<Enemy>().StartingHealth = prefab.GetComponent<Enemy>().StartingHealthFirstCruciball = enemyHealth;
            Run("wait 0.1");
            // A fixed seed: each shot takes the same path every run.
            UnityEngine.Random.InitState(1);
            // With null the Battle scene picks its own encounter. The map scene is recorded so
            // that later loads of StaticGameData.activeMapScene have a map to return to.
            StaticGameData.dataToLoad = boss ? GameAssets.BossBattle : null;
            StaticGameData.activeMapScene = HostScenes.ForestMap;
            SceneManager.LoadScene("Battle");
            Run("wait 0.1");
            List<GameObject> order = GameAssets.DeckManager.shuffledDeck.ToList();
            // Walking the names backwards and inserting each at the front keeps the given order.
            // For example, deck [A, B] with names {Stone, Dagger}: i=1 gives [Dagger, A, B], then
            // i=0 gives [Stone, Dagger, A, B]. Names match by prefix, so "Stone" finds a clone
            // named "Stone(Clone)". An orb missing from the deck comes from GameAssets.Orb, and
            // Remove of it does nothing.
            for (int i = firstOrbs.Length - 1; i >= 0; i--)
            {
                GameObject wanted = order.FirstOrDefault(o => o.name.StartsWith(firstOrbs[i])) ?? GameAssets.Orb(firstOrbs[i]);
                order.Remove(wanted);
                order.Insert(0, wanted);
            }
            // ToList read the stack top first, so pushing from the last element back to the first
            // puts order[0] on top, where it is drawn first.
            GameAssets.DeckManager.shuffledDeck.Clear();
            for (int i = order.Count - 1; i >= 0; i--) GameAssets.DeckManager.shuffledDeck.Push(order[i]);
            // The board's bomb is taken off, so that no shot ends the battle by itself.
            foreach (Bomb bomb in Battle.GetComponentsInChildren<Bomb>()) bomb.gameObject.SetActive(false);
        }

        private void Shoot(string target, int aimX = 0)
        {
            // Aiming straight down at x=aimX sends the shot down a path the fixed seed repeats. A
            // different aimX, as in the second shots below, hits other pegs.
            WaitFor(Armed);
            if (target != null) Run("click " + target);
            Run("aim " + aimX + " -3", "press Confirm");
            WaitFor(() => Armed() || Over());
        }

        private static float Mixer(UnityEngine.Audio.AudioMixer mixer, string name)
        {
            // AudioMixer.GetFloat returns false when the mixer exposes no parameter of that name.
            // This assert therefore also checks the name, not just the value.
            Assert.True(mixer.GetFloat(name, out float value));
            return value;
        }

        [Fact]
        public void SettingsApplyAtOnceAndAreKeptAfterANewStart()
        {
            BootMenu();
            // The sliders step with the horizontal UI axis while selected. LanguageRight switches
            // to French, which the later French labels and the assert on CurrentLanguage rely on.
            string output = Run("click OptionsButton", "select BGMSlider", "press UIHorizontal-", "select SFXSlider", "press UIHorizontal+",
                "click LanguageRight", "click SpeedupLevelRight", "click ClickToAimRight", "click VignetteLeft", "click ScreenshakeLeft",
                "show BGMPercent", "show BGMLabel", "show ScreenshakeText");

            Assert.Contains("TextMeshProUGUI.text: 70%", output);
            Assert.Contains("TextMeshProUGUI.text: Musique", output);
            Assert.Contains("TextMeshProUGUI.text: Faible", output);
            // The music volume maps to decibels as log10(volume) * 24, so 0.35 gives about -10.94
            // dB. The effects use * 20, so 0.45 gives about -6.94 dB. Both are compared to three
            // decimals.
            Assert.Equal(Mathf.Log10(0.35f) * 24, Mixer(GameAssets.Shared.BgmMixer, "BGMVolume"), 3);
            Assert.Equal(Mathf.Log10(0.45f) * 20, Mixer(GameAssets.Shared.SfxMixer, "SFXVolume"), 3);

            // The second boot reopens the options to check that every choice, including the
            // mixer's level, is restored rather than reset.
            BootMenu();
            output = Run("click OptionsButton", "show BGMSlider", "show BGMLabel", "show SpeedupLevelText", "show ClickToAimText", "show VignetteText", "show ScreenshakeText");
            Assert.Equal("French", LocalizationManager.CurrentLanguage);
            Assert.Equal(0.35f, GameHost.FindAny("BGMSlider").GetComponent<UnityEngine.UI.Slider>().value, 3);
            Assert.Equal(Mathf.Log10(0.35f) * 24, Mixer(GameAssets.Shared.BgmMixer, "BGMVolume"), 3);
            Assert.Contains("TextMeshProUGUI.text: Musique", output);
            Assert.Contains("TextMeshProUGUI.text: 3x", output);
            Assert.Contains("TextMeshProUGUI.text: Oui", output);
            // One step left leaves the vignette at 1 and the screenshake at 0.5. The battle test
            // below takes two steps each and sees both effects gone.
            Assert.Equal(1, SettingsManager.Instance.VignetteIntensity);
            Assert.Equal(0.5f, SettingsManager.Instance.ScreenshakeInstensity);
            Assert.True(SettingsManager.Instance.ClickToAim);
        }

        [Fact]
        public void TheOptionCarouselsAndVolumesShowTheChoicesInForceEachTimeTheMenuOpens()
        {
            // The five labels' current texts, read straight from their TMP_Text components, not
            // from command output.
            string[] Shown() => new[] { "ControlModeText", "MusicLevelText", "PauseOnFocusLostText", "BGMPercent", "SFXPercent" }
                .Select(name => GameHost.FindAny(name).GetComponent<TMPro.TMP_Text>().text).ToArray();
            BootMenu();
            // Click-to-aim is turned on through its own carousel; the music level goes one down from full.
            Run("click OptionsButton", "click ClickToAimRight", "click MusicLevelLeft", "click PauseOnFocusLostRight", "click CloseOptionsButton",
                "click OptionsButton", "click LanguageRight");
            Assert.Equal(new[] { "Cliquer pour viser", "Moyen", "Oui", "50%", "80%" }, Shown());

            // After a new start losing the focus pauses, and the options show the stored choices.
            BootMenu();
            Assert.False(PauseMenu.Paused);
            // This stands for the window losing focus. It pauses only because "pause on focus
            // lost" was turned on before the reboot and was kept.
            UnityEngine.Object.FindObjectOfType<PauseMenu>().gameObject.SendMessage("OnApplicationFocus", false);
            Assert.True(PauseMenu.Paused);
            Assert.Equal(new[] { "Cliquer pour viser", "Moyen", "Oui", "50%", "80%" }, Shown());
        }

        [Fact]
        public void PauseStopsTimeAndItsButtonsResumeRestartAndQuit()
        {
            Host.Boot("Init");
            Assert.Contains("scene ForestMap", StartRun());
            // Ten seconds pass while paused. Unpaused, the walk reaches the first battle within
            // nine seconds (see MusicFollowsTheScenes), so the map still shows only because time
            // stood still.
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
            // UnityEngine.Object's == treats a destroyed object as null. This shows the restart
            // reloaded the scene and destroyed the old pause canvas rather than reusing it.
            Assert.True(before == null);
            Assert.Equal("ForestMap", SceneManager.GetActiveScene().name);
            Assert.False(PauseMenu.Paused);
            Assert.Equal(1f, Time.timeScale);

            Assert.Contains("scene MainMenu", Run("click PauseButton", "click QuitToMenuButton", "wait 0.04"));
            // The quit button sits in the main menu's options. Host.Quit records the request
            // instead of ending the process.
            Run("click OptionsButton", "click QuitButton");
            Assert.True(Host.Quit);
        }

        [Fact]
        public void AbandonDeletesTheRunSaveAndResetsTheStreak()
        {
            Host.Boot("Init");
            StartRun();
            // A streak of 3 makes the reset observable. The default -1 passed to GetInt below
            // tells a deleted key apart from a streak set to 0.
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
            // Holding speeds time to 2x only while held; releasing brings it back to 1x.
            Assert.Contains("Clock.TimeScale: 2", Run("hold Speedup", "show Clock"));
            Assert.Contains("Clock.TimeScale: 1", Run("release Speedup", "show Clock"));

            // The pause menu's carousels change the speed-up from held to toggled and raise its
            // level. One press of Speedup after resuming then gives 3x.
            Run("click PauseButton", "click SpeedupModeRight", "click SpeedupLevelRight", "click ResumeButton", "press Speedup");
            Assert.Contains("Clock.TimeScale: 3", Run("wait 0.1", "show Clock"));

            // Going back to the menu drops the speed-up to 1x. The new run returns to 3x without a
            // press, because the toggle was kept.
            Assert.Contains("Clock.TimeScale: 1", Run("click PauseButton", "click QuitToMenuButton", "wait 0.04", "show Clock"));
            StartRun();
            Assert.Contains("Clock.TimeScale: 3", Run("show Clock"));
        }

        [Fact]
        public void TheManualSpeedUpStaysOnAfterAPause()
        {
            Host.Boot("Init");
            StartRun();
            TimescaleManager.Instance.ManualSpeedupToggle();
            Assert.Contains("Clock.TimeScale: 2", Run("wait 0.1", "show Clock"));
            // Pausing and resuming must not undo a toggle made outside the input, here called
            // directly on the manager.
            Assert.Contains("Clock.TimeScale: 2", Run("press Pause", "press Pause", "show Clock"));
        }

        [Fact]
        public void HowToPlayPagesTurn()
        {
            BootMenu();
            string output = Run("click HowToPlayButton", "show HowToPlayPageNumber", "show HowToPlayPrev", "click HowToPlayNext", "click HowToPlayNext",
                "show HowToPlayPageNumber", "show HowToPlayPage3", "show HowToPlayNext");
            // The first page hides the previous button, and the last page hides the next button.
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
            // The walk enters the first battle; its end goes back to the map, whose music goes on.
            Assert.Contains("scene Battle", Run("wait 9"));
            Assert.Contains("Speakers.Music: [battle_theme]", Run("wait 0.1", "show Speakers"));
            // This sets the next-node choice and loads the map by hand, standing in for the
            // battle's end returning to the map.
            StaticGameData.chosenNextNodeIndex = 1;
            SceneManager.LoadScene(StaticGameData.activeMapScene);
            Assert.Contains("Speakers.Music: [forest_map_theme]", Run("wait 0.1", "show Speakers"));
        }

        [Fact]
        public void TheBossKilledOnTheFirstTurnAndItsBattleWonUnlockTheirAchievementsKeptInTheSave()
        {
            // The bramball's spell falls on the boss (the slime stands in front of it).
            OpenBattle(new[] { "Bramball", "Dagger" }, true, 5f);
            Shoot("SlimeKing(Clone)");
            Assert.Contains("StoreOverlay.Unlocked: [Defeat any boss on the first turn, Defeat forest boss 3]", Run("show StoreOverlay"));
            Shoot("Slime(Clone)", 1);
            Assert.Contains("StoreOverlay.Unlocked: [Defeat Slime Boss, Defeat any boss on the first turn, Defeat forest boss 3]", Run("show StoreOverlay"));

            // A new start: the catalogue begins locked, and the persistent save unlocks them again.
            Host.Boot("Init");
            // This check runs before PersistentPlayerData.Instance is read. The loop below sees
            // the same achievement unlocked once it has been read, so this assert must stay first.
            Assert.False(AchievementData.Achievements[AchievementData.AchievementId.DEFEAT_SLIME_BOSS].Unlocked);
            Assert.True(PersistentPlayerData.Instance.AchievementsLoaded);
            foreach (AchievementData.AchievementId id in new[] { AchievementData.AchievementId.DEFEAT_ANY_BOSS_FIRST_TURN,
                AchievementData.AchievementId.DEFEAT_FOREST_BOSS3, AchievementData.AchievementId.DEFEAT_SLIME_BOSS })
                Assert.True(AchievementData.Achievements[id].Unlocked, id.ToString());
            // The save holds only what was unlocked; an achievement never earned stays locked
            // after loading.
            Assert.False(AchievementData.Achievements[AchievementData.AchievementId.HIT_X_PEGS_IN_ONE_SHOT].Unlocked);
        }

        [Fact]
        public void InARunFromTheMenuAStatusIconsTooltipNamesAndDescribesItsEffect()
        {
            OpenBattle(new[] { "Stone" });
            // Three stacks of poison make the enemy show a status icon. The pointer is then moved
            // onto it, and a frame passes before the tooltip is checked.
            UnityEngine.Object.FindObjectOfType<Enemy>().ApplyStatusEffect(new StatusEffect(StatusEffectType.Poison, 3));
            AimAt("StatusEffectIcon(Clone)");
            Run("wait 0.1");
            Assert.True(GameHost.FindAny("StatusEffectTooltip(Clone)").activeInHierarchy);
            Assert.StartsWith("Poison: takes damage", GameHost.FindAny("StatusEffectTooltipDescription").GetComponent<TMP_Text>().text);
        }

        [Fact]
        public void AnOfferedRelicShowsItsTooltipUnderThePointerAndHidesItWhenThePointerLeaves()
        {
            BootMenu();
            // Play, a wait, then starting the run brings up the relic offer whose first choice is
            // hovered.
            Run("click PlayButton", "wait 3", "click StartRunButton", "wait 1");
            AimAt("RelicChoice1");
            Run("wait 0.1");
            Assert.True(GameHost.FindAny("RelicTooltip(Clone)").activeInHierarchy);
            Assert.Equal(GameHost.FindAny("RelicChoice1").GetComponent<PeglinUI.PostBattle.RelicIcon>().relic.englishDisplayName,
                GameHost.FindAny("RelicTooltipTitle").GetComponent<TMP_Text>().text);
            // Moving the pointer far from the choice must hide the tooltip again.
            Run("aim 9 9", "wait 0.1");
            Assert.False(GameHost.FindAny("RelicTooltip(Clone)").activeInHierarchy);
        }

        [Fact]
        public void AThousandPegsInOneShotUnlockTheirAchievementWhenTheAttackStarts()
        {
            // The board holds a few dozen pegs: the shot's thousand hits are told as the pegs tell them.
            OpenBattle(new[] { "Stone", "Dagger" });
            WaitFor(Armed);
            Peg peg = Battle.GetComponentsInChildren<RegularPeg>().First();
            Run("aim 0 -3", "press Confirm");
            // A thousand static hit reports on one real peg, sent while the shot is in flight,
            // stand in for a thousand peg hits. The achievement shows only after the shot, when
            // the attack starts.
            for (int i = 0; i < 1000; i++) Peg.OnPegHit(Peg.PegType.REGULAR, peg);
            WaitFor(() => Armed() || Over());
            Assert.Contains("Hit X pegs in one shot", Run("show StoreOverlay"));
        }

        [Fact]
        public void FiveSlimedPegHitsInARowUnlockTheSlimeBouncesAndAnUnslimedHitStartsTheCountAgain()
        {
            Host.Boot("Battle");
            RegularPeg[] pegs = Battle.GetComponentsInChildren<RegularPeg>().Take(2).ToArray();
            pegs[0].slimeType = Peg.SlimeType.Slow;
            pegs[1].slimeType = Peg.SlimeType.None;
            // Four slimed hits are followed by an unslimed one, which resets the count, then four
            // more slimed hits. Five in a row never occur, and hits on the same slimed peg count
            // here.
            foreach (int i in new[] { 0, 0, 0, 0, 1, 0, 0, 0, 0 }) Peg.OnPegHit(Peg.PegType.REGULAR, pegs[i]);
            Assert.DoesNotContain("Bounce off", Run("show StoreOverlay"));
            // This tenth hit is the fifth slimed hit in a row and unlocks the achievement.
            Peg.OnPegHit(Peg.PegType.REGULAR, pegs[0]);
            Assert.Contains("Bounce off 5 different slimed pegs", Run("show StoreOverlay"));
        }

        [Fact]
        public void VignetteScreenshakeAndClickToAimChangeTheBattle()
        {
            // A player at 40 HP whom each peg hurts (the skull wand), so that the damage vignette shows.
            OpenBattle(new[] { "Stone", "Dagger" });
            GameAssets.PlayerHealth.Set(40f);
            // The relic hurts the player on each peg hit, and from 40 HP the damage vignette
            // shows.
            GameAssets.RelicManager.AddRelic(GameAssets.Relic(Relics.RelicEffect.DOUBLE_DAMAGE_HURT_ON_PEG));
            (float shake, float vignette) = ShotEffects(() => Run("aim 0 -3", "click Playfield"));
            Assert.True(shake > 0f && vignette > 0f, shake + " " + vignette);

            // The pause menu turns on click-to-aim and takes the vignette and the screenshake two
            // steps down each, to zero.
            Run("click PauseButton", "click ClickToAimRight", "click VignetteLeft", "click VignetteLeft", "click ScreenshakeLeft", "click ScreenshakeLeft", "click ResumeButton");
            (shake, vignette) = ShotEffects(() =>
            {
                // With click-to-aim a click on the board only aims; the fire button fires.
                Run("aim 0 -3", "click Playfield", "wait 0.5");
                // Only the first battle's shot has been reported, so this click aimed and did not
                // fire.
                Assert.Single(BattleReport.Lines, l => l.StartsWith("shot fired"));
                Run("click FireButton");
            });
            // The fire button added the second shot report.
            Assert.Equal(2, BattleReport.Lines.Count(l => l.StartsWith("shot fired")));
            Assert.Equal((0f, 0f), (shake, vignette));
        }

        /// <summary>
        /// Fires as told and follows the shot and the enemies' turn (and at least the first eight
        /// seconds, in which the vignette's slow pulse first shows): how far the camera shook, how
        /// strong the vignette grew.
        /// </summary>
        private (float shake, float vignette) ShotEffects(Action fire)
        {
            WaitFor(Armed);
            Camera camera = Camera.main;
            Vector3 rest = camera.transform.position;
            var volume = camera.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>();
            // TryGetSettings finds the profile's Vignette, whose intensity is sampled every step.
            volume.profile.TryGetSettings(out UnityEngine.Rendering.PostProcessing.Vignette vignette);
            float shake = 0f, strongest = 0f;
            fire();
            // The loop runs at least five 20 ms steps, then until the next shot is ready or the
            // battle is over, and until eight seconds of unscaled time have passed. It is capped
            // at 1000 steps, which is 20 seconds.
            for (int i = 0; i < 1000 && (i < 5 || !(Armed() || Over()) || Time.unscaledTime < 8f); i++)
            {
                Run("wait 0.02");
                // Shake is the furthest the camera moved from where it rested before firing.
                shake = Mathf.Max(shake, (camera.transform.position - rest).magnitude);
                strongest = Mathf.Max(strongest, vignette.intensity.value);
            }
            return (shake, strongest);
        }

        [Fact]
        public void TheFirstDrawOfTheCursedOrbOpensItsPagedTutorialOnce()
        {
            // Drawing the cursed orb first opens its tutorial as soon as the battle starts.
            OpenBattle(new[] { "Dud" });
            WaitFor(() => TutorialWindow.isOpen);
            string output = Run("show TutorialText", "show TutorialPages", "show Clock", "press Pause", "show PausePanel", "show TutorialPrevious");
            Assert.Contains("TextMeshProUGUI.text: The cursed orb deals no damage.", output);
            Assert.Contains("TextMeshProUGUI.text: 1/3", output);
            // The open tutorial stops time, and the Pause press is ignored while it is open.
            Assert.Contains("Clock.TimeScale: 0", output);
            // The pause is blocked while the tutorial is open.
            Assert.Contains("PausePanel inactive", output);
            Assert.Contains("TutorialPrevious inactive", output);

            Assert.Contains("TextMeshProUGUI.text: 2/3", Run("click TutorialNext", "show TutorialPages"));
            Assert.Contains("TextMeshProUGUI.text: 1/3", Run("click TutorialPrevious", "show TutorialPages"));
            // Two nexts from page 1 reach the last page, where Finish replaces Next.
            output = Run("click TutorialNext", "click TutorialNext", "show TutorialText", "show TutorialNext", "show TutorialFinish");
            Assert.Contains("TextMeshProUGUI.text: You will not see this again.", output);
            Assert.Contains("TutorialNext inactive", output);
            Assert.Contains("TutorialFinish active", output);
            output = Run("click TutorialFinish", "show Clock", "show TutorialFade");
            Assert.Contains("Clock.TimeScale: 1", output);
            Assert.Contains("TutorialFade inactive", output);

            // A new battle after a reboot must not reopen the tutorial or leave time stopped. The
            // "seen" mark outlasts Host.Boot.
            OpenBattle(new[] { "Dud" });
            WaitFor(Armed);
            Assert.False(TutorialWindow.isOpen);
            Assert.Equal(1f, Time.timeScale);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(3)]
        public void TheControllersSubmitPagesThroughATutorialAndClosesIt(int pages)
        {
            OpenBattle(new[] { "Dud" });
            // The orb's tutorial keys are replaced with one or three pages, so the test covers a
            // single page as well as paging.
            GameAssets.Orb("Dud").GetComponent<TutorialElement>().Set("_tutorialTextLocKey", new[] { "Dud1", "Dud2", "Dud3" }.Take(pages).ToArray());
            WaitFor(() => TutorialWindow.isOpen);
            // Each submit turns a page, and the submit on the last page closes the window.
            for (int i = 0; i < pages; i++) Run("press UISubmit");
            Assert.False(TutorialWindow.isOpen);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void BattleMusicPegSoundsRiseInPitchAndTheVictoryJinglePlays()
        {
            OpenBattle(new[] { "Bramball", "Dagger" }, false, 5f);
            Assert.Contains("Speakers.Music: [battle_theme]", Run("show Speakers"));

            Shoot(null);
            string output = Run("show Speakers");
            // Successive peg hits within one shot raise the pitch in steps of 0.1.
            Assert.Contains("peg_hit (pitch 1.1)", output);
            Assert.Contains("peg_hit (pitch 1.2)", output);
            // The second shot, aimed one unit right at the 5 HP enemies, wins, and the victory
            // jingle follows within a second.
            Shoot(null, 1);
            Assert.Contains("victory_jingle", Run("wait 1", "show Speakers"));
        }

        [Fact]
        public void LeavingTheShopPlaysItsJingle()
        {
            Host.Boot("Init");
            MapNode node = new GameObject("CurrentNode").AddComponent<MapNode>();
            // Two child nodes give the shop's exit somewhere to lead. DontDestroyOnLoad keeps all
            // three nodes through the scene load.
            node.ChildNodes = new[] { new GameObject("LeftNode").AddComponent<MapNode>(), new GameObject("RightNode").AddComponent<MapNode>() };
            foreach (MapNode n in new[] { node, node.ChildNodes[0], node.ChildNodes[1] }) UnityEngine.Object.DontDestroyOnLoad(n.gameObject);
            StaticGameData.currentNode = node;
            StaticGameData.dataToLoad = GameAssets.Shop;
            SceneManager.LoadScene("ShopScenario");
            Assert.Contains("Speakers.Music: [room_theme]", Run("wait 1", "show Speakers"));

            string output = Run("click ExitButton", "wait 1", "show Speakers");
            // The jingle is heard once, while the room's music carries on.
            Assert.Contains("Speakers.Heard: [shop_exit_jingle]", output);
            Assert.Contains("Speakers.Music: [room_theme]", output);
        }

        [Fact]
        public void DebugHelpersCheckTheAchievementDataAndHideTheMenu()
        {
            BootMenu();
            string output = Run("click CheckAchievementDataButton", "show DebugMenu");
            // The achievement data check prints no error, and the button also hides the debug
            // menu.
            Assert.DoesNotContain("error", output);
            Assert.Contains("DebugMenu inactive", output);

            // F5 reloads the map in the editor only.
            StartRun();
            GameObject map = GameHost.FindAny("MapDebug");
            // Without an editor platform, F5 does nothing, so the map object survives.
            Run("press F5", "wait 0.04");
            Assert.True(map != null);
            // With the platform variable naming an editor, F5 reloads the map scene and destroys
            // the old map object.
            Environment.SetEnvironmentVariable("GAME_PLATFORM", "LinuxEditor");
            try
            {
                Assert.Contains("scene " + HostScenes.ForestMap, Run("press F5", "wait 0.04"));
                Assert.True(map == null);
            }
            finally
            {
                // The variable is cleared even when an assert fails, so later tests run as a
                // non-editor build.
                Environment.SetEnvironmentVariable("GAME_PLATFORM", null);
            }
        }
    }
}
