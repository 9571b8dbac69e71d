/*
 * Drives the main menu scene through the host's text commands and checks what each screen shows
 * and what it hands on to the run. Tests that need a returning player first call Played, which
 * restores the shared statics, sets the first class's best difficulty, marks achievements done and
 * saves. The following Boot then reads that save from the test's folder. Assertions find scene
 * objects by name and read the static run setup that the start button fills: the difficulty
 * manager, StaticGameData's starting orbs and relics, and whether achievements count.
 */
using System;
using System.IO;
using System.Linq;
using Host;
using Map;
using Peglin.Achievements;
using Peglin.ClassSystem;
using PeglinUI.LoadoutManager;
using Saving;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests
{
    /// <summary>The main menu's jobs (title, class select, difficulty, loadout, purchase, demo, controller) through its scene.</summary>
    public class MenuJobTests : HostTest
    {
        /// <summary>
        /// The enum's default member, which these tests treat as the first class in the selector;
        /// its ToString is what the class panel shows as the name.
        /// </summary>
        private static readonly Class First = default(Class);

        private static string Text(string name) => GameHost.FindAny(name).GetComponent<TMP_Text>().text;
        private static bool Active(string name) => GameHost.FindAny(name).activeInHierarchy;
        private static float Alpha(string name) => GameHost.FindAny(name).GetComponent<CanvasGroup>().alpha;

        /// <summary>A player who has played: the first class's best difficulty level and the achievements done, saved before the start.</summary>
        private static void Played(int firstClassLevel, params AchievementData.AchievementId[] done)
        {
            // Restored before the player data is touched, so the values below are set on state
            // reset for this test, not on what an earlier test left in the statics.
            StaticState.Restore();
            // The best level reached; the selector offers one past it, so Played(3) opens the
            // difficulty at 4.
            PersistentPlayerData.Instance.CruciballLevels[First] = firstClassLevel;
            foreach (AchievementData.AchievementId id in done) AchievementData.Achievements[id].Unlocked = true;
            // Written to the save folder before Boot, so the menu starts from these values.
            PersistentPlayerData.Instance.SavePersistentData();
        }

        private string ToCharacterSelect() => Host.Boot() + Run("click PlayButton", "wait 3");

        [Fact]
        public void PlayGoesToCharacterSelectAndContinueStaysHiddenWithoutARunSave()
        {
            Host.Boot();
            // A fresh save folder holds no run save, so Continue is hidden.
            Assert.False(Active("ContinueButton"));

            Run("click PlayButton", "wait 3");

            Assert.False(Active("TitleCanvas"));
            Assert.True(Active("CharacterSelectPanel"));
        }

        [Fact]
        public void ContinueShowsWithARunSaveAndResumesItsScene()
        {
            StaticState.Restore();
            // A map save pointing at the forest map's starting node; SaveRun then writes the run
            // file whose presence makes Boot show Continue.
            new MapControllerSaveData(HostScenes.ForestMap, MapControllerSaveData.STARTING_NODE, 0, 0, 0, 0, 0, true, 0, 0, 0, 0).Save();
            SaveManager.SaveRun();
            Host.Boot();
            Assert.True(Active("ContinueButton"));

            string output = Run("click ContinueButton", "wait 1");

            // The run's start passes it on to the saved map.
            Assert.Contains("scene " + HostScenes.ForestMap, output);
            Assert.True(GameAssets.LoadMapData.ContinueGame);
            Assert.Equal(HostScenes.ForestMap, GameAssets.LoadMapData.SceneToLoad);
        }

        [Fact]
        public void ACorruptedSaveShowsItsNoticeOnce()
        {
            // Unparsable text under the run save's file name is what Boot reports as corrupted.
            File.WriteAllText(Path.Combine(DataPath, "save_run.json"), "not a save");

            Host.Boot();
            Assert.True(Active("ModalWindow"));
            Assert.Contains("corrupted", Text("ModalMessage"));
            Run("press UICancel");
            Assert.False(Active("ModalWindow"));

            // Booting again over the same folder shows no notice, so dismissing it once is enough.
            Host.Boot();
            Assert.False(Active("ModalWindow"));
        }

        [Fact]
        public void AFreshInstallShowsTheFirstClassOnlyWithItsTexts()
        {
            ToCharacterSelect();

            Assert.Equal(First.ToString(), Text("ClassName"));
            Assert.NotEqual("", Text("ClassDescription"));
            Assert.Equal("Whetstone", Text("ClassRelicName"));
            // With only the first class unlocked there is nothing to step to, so the arrow is
            // hidden.
            Assert.False(Active("RightArrow"));
            // A locked class stays out of sight and out of reach.
            Assert.Contains("not reachable", Run("click Balladin(Clone)"));
            Assert.Equal(First, GameAssets.CruciballManager.currentClass);
        }

        [Fact]
        public void TheShownCharacterDropsOrbsOntoTheMenuBoards()
        {
            Host.Boot();
            int drops = 0;
            // Counts drops through the static event; the handler ignores the drop position.
            PeglinUI.MainMenu.SelectableCharacter.OnDropOrbAnimationTrigger += position => drops++;

            Run("wait 3");

            Assert.True(drops >= 1);
        }

        [Fact]
        public void ArrowsAndClicksMoveBetweenUnlockedClassesOnly()
        {
            // Marks Balladin's unlock achievement done, so Balladin joins the first class in the
            // selector.
            Played(-1, GameAssets.ClassUnlock(Class.Balladin));
            ToCharacterSelect();

            Run("click RightArrow");
            Assert.Equal("Balladin", Text("ClassName"));
            // Past the last unlocked class, the arrow wraps to the first; the locked ones are skipped.
            Run("click RightArrow");
            Assert.Equal(First.ToString(), Text("ClassName"));
            Run("click Balladin(Clone)");
            Assert.Equal(Class.Balladin, GameAssets.CruciballManager.currentClass);
            // Roundrel's unlock was not marked done, so its figure is not shown.
            Assert.False(Active("Roundrel(Clone)"));
        }

        [Fact]
        public void TheDifficultyRunsFromOneToOnePastTheBestAndGoesIntoTheRun()
        {
            Played(3);
            ToCharacterSelect();
            // Best level 3, so the selector starts at the top level, 4.
            Assert.StartsWith("4. ", Text("CurrentLevelText"));

            // Raising past the best plus one wraps to 1; lowering below 1 wraps to the top.
            Run("click RaiseLevelButton");
            Assert.StartsWith("1. ", Text("CurrentLevelText"));
            // From 1, the first lower wraps to the top, 4, and the second gives 3.
            Run("click LowerLevelButton", "click LowerLevelButton");
            Assert.StartsWith("3. ", Text("CurrentLevelText"));

            Run("click StartRunButton", "wait 1");
            Assert.Equal(3, GameAssets.CruciballManager.currentCruciballLevel);
            Assert.Equal(First, GameAssets.CruciballManager.currentClass);
        }

        [Fact]
        public void TheToggleTurnsTheDifficultyOffForTheRun()
        {
            Played(3);
            ToCharacterSelect();

            Run("click CruciballToggleButton", "wait 0.5");

            // Turned off, the wheel has faded out after the half second and the run's level is 0.
            Assert.Equal(0f, Alpha("CruciballWheelGroup"));
            Assert.Equal(0, GameAssets.CruciballManager.currentCruciballLevel);
        }

        [Fact]
        public void ACustomLoadoutGoesIntoTheRunWithAchievementsOff()
        {
            Played(0);
            ToCharacterSelect();
            Run("click CustomLoadoutButton", "wait 1", "click EditOrbsButton");
            Assert.Equal(new[] { "Stone", "Dagger" }, GameHost.FindAny("OrbDeck").GetComponentsInChildren<LoadoutEditorOrbItem>().Select(i => i.nameText.text));

            // The first catalog orb (a dagger) is added once more, then the first relic of the catalog.
            Run("click OrbCatalogIcon(Clone)", "click AcceptOrbsButton", "click EditRelicsButton", "click RelicIcon(Clone)",
                "click AcceptRelicsButton", "click AcceptLoadoutButton", "wait 1");
            Assert.True(Active("CustomLoadoutWarning"));
            Run("click StartRunButton", "wait 1");

            // A custom loadout turns achievements off; the run gets two daggers and the class's
            // relic plus the catalog's first, two in all.
            Assert.False(AchievementManager.AchievementsOn);
            Assert.Equal(2, StaticGameData.StartingOrbs.Count(o => o.name == "Dagger"));
            Assert.Equal(2, StaticGameData.StartingRelics.Length);
        }

        [Fact]
        public void CancelAndDefaultBringBackTheClassLoadout()
        {
            Played(0);
            ToCharacterSelect();
            Run("click CustomLoadoutButton", "wait 1", "click EditOrbsButton", "click DeleteButton", "click AcceptOrbsButton");
            // Deleting the first orb leaves one icon; the default button puts back the class's
            // two.
            Assert.Single(GameHost.FindAny("OrbIcons").GetComponentsInChildren<LoadoutIcon>());
            Run("click DefaultLoadoutButton");
            Assert.Equal(2, GameHost.FindAny("OrbIcons").GetComponentsInChildren<LoadoutIcon>().Length);

            // A second deletion is thrown away by Cancel, so no warning shows and the run starts
            // with the class loadout and achievements on.
            Run("click EditOrbsButton", "click DeleteButton", "click AcceptOrbsButton", "click CancelLoadoutButton", "wait 1");
            Assert.False(Active("CustomLoadoutWarning"));
            Run("click StartRunButton", "wait 1");

            Assert.True(AchievementManager.AchievementsOn);
            Assert.Equal(GameAssets.Loadout(First).StartingOrbs, StaticGameData.StartingOrbs);
        }

        [Fact]
        public void CancelWithoutAnEditKeepsTheChosenClassAndTheAcceptedLoadout()
        {
            Played(0, GameAssets.ClassUnlock(Class.Balladin));
            // Balladin also needs a stored level, and the player data is saved again because
            // Played already wrote the file.
            PersistentPlayerData.Instance.CruciballLevels[Class.Balladin] = 0;
            PersistentPlayerData.Instance.SavePersistentData();
            ToCharacterSelect();
            // Go to Balladin, open and cancel with no edit, add the first catalog orb and accept,
            // then open and cancel again; the last cancel keeps the accepted loadout.
            Run("click RightArrow", "click CustomLoadoutButton", "wait 1", "click CancelLoadoutButton", "wait 1",
                "click CustomLoadoutButton", "wait 1", "click EditOrbsButton", "click OrbCatalogIcon(Clone)", "click AcceptOrbsButton",
                "click AcceptLoadoutButton", "wait 1", "click CustomLoadoutButton", "wait 1", "click CancelLoadoutButton", "wait 1");
            Run("click StartRunButton", "wait 1");

            // Only orbs were edited, so the relics are Balladin's own and there is one orb more;
            // the accepted custom loadout still turns achievements off.
            Assert.Equal(GameAssets.Loadout(Class.Balladin).StartingRelics, StaticGameData.StartingRelics);
            Assert.Equal(GameAssets.Loadout(Class.Balladin).StartingOrbs.Count + 1, StaticGameData.StartingOrbs.Length);
            Assert.False(AchievementManager.AchievementsOn);
        }

        [Fact]
        public void WhereTheFullGameMustBeBoughtTheStoreAnswersUnpaidAndTheGateStaysShut()
        {
            Played(3);
            // This platform value makes the menu require the full-game purchase.
            Environment.SetEnvironmentVariable("GAME_PLATFORM", "WebGLPlayer");
            try
            {
                Host.Boot();
                // The store declines: its failure reaches the button's controller, which keeps the button.
                Assert.DoesNotContain("error", Run("click UnlockFullGameButton"));
                Assert.True(Active("UnlockFullGameButton"));

                Run("click PlayButton", "wait 3");
                // Unpaid, the character select hides the custom loadout and the difficulty
                // controls and runs at level 0 despite the stored best of 3.
                Assert.False(IAPManager.FullGamePurchased);
                Assert.False(Active("CustomLoadoutButton"));
                Assert.False(Active("RaiseLevelButton"));
                Assert.Equal(0f, Alpha("CruciballWheelGroup"));
                Assert.Equal(0, GameAssets.CruciballManager.currentCruciballLevel);

                // A paid answer, which only a test can set, reaches the controller's success and hides the button.
                Host.Boot();
                StoreStandIn.TestAnswersPaid = true;
                Run("click UnlockFullGameButton");
                Assert.True(IAPManager.FullGamePurchased);
                Assert.False(Active("UnlockFullGameButton"));
            }
            finally
            {
                // Cleared in finally so later tests in the process boot without the purchase gate.
                Environment.SetEnvironmentVariable("GAME_PLATFORM", null);
            }
        }

        [Fact]
        public void OnTheDesktopThereIsNoGate()
        {
            Played(3);
            ToCharacterSelect();

            // Same stored best as the gated test, but with no platform set the purchase button is
            // hidden and the loadout and difficulty are offered.
            Assert.False(Active("UnlockFullGameButton"));
            Assert.True(Active("CustomLoadoutButton"));
            Assert.Equal(1f, Alpha("CruciballWheelGroup"));
        }

        [Fact]
        public void F7TogglesDemoModeWhichHidesTheDifficultyAndTheCustomLoadout()
        {
            Played(3);
            Host.Boot();
            // F7 on the title, before Play, puts the menu in demo mode for the class panel.
            Run("press F7", "click PlayButton", "wait 3");
            Assert.False(Active("CustomLoadoutButton"));
            Assert.Equal(0, GameAssets.CruciballManager.currentCruciballLevel);

            Run("click BackButton", "wait 2", "press F7", "click PlayButton", "wait 3");
            Assert.True(Active("CustomLoadoutButton"));
        }

        [Fact]
        public void ControllerActionsMoveSelectAndConfirm()
        {
            Played(0);
            Host.Boot();
            // The first controller move switches the input type and puts the selection on Play.
            Run("press UIVertical-");
            Assert.Equal(InputType.Controller, ControllerInputManager.primaryInputType);
            Assert.Equal("PlayButton", UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name);

            // Play, then a horizontal move and submit open the custom loadout, whose first
            // selection is the orb edit button.
            Run("press UISubmit", "wait 3", "press UIHorizontal", "press UISubmit", "wait 1.5");
            Assert.Equal("EditOrbsButton", UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name);
            Run("press UISubmit", "press UISubmit", "press CatalogPanelTabLeft", "press CatalogAddOrb");
            // The amount texts of the editor's deck rows, read in deck order after the catalog tab
            // change and the add.
            Assert.Equal(new[] { "x4", "x2" }, GameHost.FindAny("OrbDeck").GetComponentsInChildren<LoadoutEditorOrbItem>().Select(i => i.amountText.text));

            Run("press UICancel");
            Assert.True(Active("LoadoutBase"));
            Assert.False(Active("OrbEditor"));
        }

        [Fact]
        public void TheControllersStartButtonAcceptsAnEditorsEditIntoTheRun()
        {
            Played(0);
            Host.Boot();
            // Pause is the controller's start button; pressed inside the orb editor it accepts the
            // edit and closes the editor.
            Run("press UIVertical-", "press UISubmit", "wait 3", "press UIHorizontal", "press UISubmit", "wait 1.5",
                "press UISubmit", "press UISubmit", "press Pause", "wait 0.1");
            Assert.False(Active("OrbEditor"));

            // The move and submit start the run; the complete deck then holds the class's dagger
            // plus the one added.
            Run("press UIHorizontal+", "press UISubmit", "wait 1.5", "press UISubmit", "wait 1");
            Assert.Equal(2, DeckManager.completeDeck.Count(o => o.name.StartsWith("Dagger")));
        }
    }
}
