/*
 * Drives the game through the test host's scripted commands ("wait", "press", "click") and checks
 * the controller's part in the battle's fire button, the scenario's answers, the run-start relic
 * choice, the pause menu and the post-battle orb rewards. Each test boots a scene with Host.Boot,
 * advances it with Run, and reads scene objects through GameHost.FindAny and static game state
 * such as BattleController, EventSystem.current and GameAssets. Run returns the host's output, so
 * tests can also assert on logged scene loads and dialogue lines. WaitFor polls a condition
 * between short waits, so the tests don't depend on exact frame counts.
 */
using System;
using System.Linq;
using Battle;
using Host;
using PeglinUI.PostBattle;
using Relics;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>The controller's part of job 8 outside the menus: the battle's fire button and the scenario's answers.</summary>
    public class ControllerJobTests : HostTest
    {
        /// <summary>
        /// Visibility is read from the button's Canvas enabled flag, not from whether its object is
        /// active.
        /// </summary>
        private static bool FireButtonShown => GameHost.FindAny("FireButton").GetComponent<Canvas>().enabled;
        private static bool Active(string name) => GameHost.FindAny(name).activeInHierarchy;

        private void WaitFor(Func<bool> condition)
        {
            // Up to 600 waits of 0.05 s, about 30 seconds of game time, stopping as soon as the
            // condition holds; the assert re-checks it, so a timeout fails the test.
            for (int i = 0; i < 600 && !condition(); i++) Run("wait 0.05");
            Assert.True(condition());
        }

        [Fact]
        public void WithClickToAimTheFireButtonShowsForThePointerAndHidesForTheController()
        {
            Host.Boot("Battle");
            WaitFor(() => BattleController.CurrentBattleState == BattleController.BattleState.AWAITING_SHOT);
            // With default settings, awaiting a shot shows no fire button.
            Assert.False(FireButtonShown);

            Run("click PauseButton", "click ClickToAimRight", "click ResumeButton");
            Assert.True(FireButtonShown);

            // A single controller press makes the controller the primary input, which hides the
            // button again even though click-to-aim stays on.
            Run("press UIVertical-");
            Assert.Equal(InputType.Controller, ControllerInputManager.primaryInputType);
            Assert.False(FireButtonShown);
        }

        [Fact]
        public void ControllerActionsFocusMoveAndChooseTheScenarioAnswers()
        {
            Host.Boot("TextScenario");
            Run("wait 1");
            Assert.True(Active("AnswerButton1"));
            // Before any controller input, nothing is selected and no answer is highlighted.
            Assert.False(Active("AnswerHighlight1"));

            // The first press only selects the first answer; the second press moves to the next,
            // and the highlight follows the selection.
            Run("press UIVertical-");
            Assert.Equal("AnswerButton1", EventSystem.current.currentSelectedGameObject.name);
            Assert.True(Active("AnswerHighlight1"));

            Run("press UIVertical-");
            Assert.Equal("AnswerButton2", EventSystem.current.currentSelectedGameObject.name);
            Assert.False(Active("AnswerHighlight1"));
            Assert.True(Active("AnswerHighlight2"));

            string output = Run("press UISubmit", "wait 0.1");
            Assert.Contains("say Wanderer: ", output);
            // Choosing the second answer leaves the player's max health at 105.
            Assert.Equal(105f, GameAssets.PlayerMaxHealth.Value);
        }

        [Fact]
        public void ControllerActionsChooseOrSkipTheRunStartRelic()
        {
            Host.Boot("Init");
            // The run-start scene is loaded twice: once the relic is taken, once it is skipped.
            foreach (bool choose in new[] { true, false })
            {
                GameAssets.LoadMapData.NewGame = true;
                SceneManager.LoadScene(HostScenes.RunStart);
                // The first press makes the input the controller's, and the first relic takes the focus.
                Run("wait 0.1", "press UIVertical+", "wait 0.1");
                // The offered relic is read before the choice, so the check afterwards targets
                // that exact relic.
                Relic offered = GameHost.FindAny("RelicChoice1").GetComponent<RelicIcon>().relic;
                Run(choose ? new[] { "press UIHorizontal+", "press UISubmit", "wait 0.1", "press UISubmit" } : new[] { "press UIVertical-", "press UISubmit" });
                Run("wait 3");
                // The relic's effect is active only on the choosing pass; either way the run
                // continues to the forest map.
                Assert.Equal(choose, GameAssets.RelicManager.RelicEffectActive(offered.effect));
                Assert.Equal(HostScenes.ForestMap, SceneManager.GetActiveScene().name);
            }
        }

        [Fact]
        public void TheSeventhAnswerIsReachedByMovesAndByClickAndStartsTheFight()
        {
            Host.Boot("Init");
            // Into the run's first node, so the scenario's fight has a map to start it from.
            NewRun();
            WaitFor(() => SceneManager.GetActiveScene().name == "Battle");
            // Since the first press only focuses answer 1, seven presses land on answer 7; the
            // second submit picks the first answer of the follow-up, matching the clicked path
            // below.
            string[] byMoves = Enumerable.Repeat("press UIVertical-", 7).Concat(new[] { "press UISubmit", "press UISubmit" }).ToArray();
            foreach (string[] answers in new[] { byMoves, new[] { "click AnswerButton7", "click AnswerButton1" } })
            {
                // Each pass sets the scenario data again before loading the scene.
                StaticGameData.dataToLoad = GameAssets.Scenario;
                SceneManager.LoadScene("TextScenario");
                Run("wait 1");
                Assert.Contains("say Wanderer: 'So be it!'", Run(answers));
                Run("wait 2");
                Assert.Equal("Battle", SceneManager.GetActiveScene().name);
            }
        }

        [Fact]
        public void ThePauseMenusRowsAreReachedByMovesToResumeLowerTheSoundsAndAbandon()
        {
            Host.Boot("Init");
            // Both outputs are joined, so the scene-load line may come from either call.
            Assert.Contains("scene ForestMap", NewRun() + Run("wait 1.5"));
            string[] up = Enumerable.Repeat("press UIVertical+", 5).ToArray();
            // Pausing selects the music slider; above it the click-to-aim toggle, then the buttons up to Resume.
            Run(new[] { "press Pause", "press UIVertical+" }.Concat(up).Append("press UISubmit").ToArray());
            Assert.False(PauseMenu.Paused);

            // One press down from the music slider reaches the sound-effects slider, and left
            // lowers it to 0.35, checked to three decimals.
            Run("press Pause", "press UIVertical-", "press UIHorizontal-");
            Assert.Equal(0.35f, PlayerPrefs.GetFloat("SFXVol"), 3);
            // From the sound-effects slider, the same five presses up stop one row short of
            // Resume, on the abandon row: the main menu loads and the run's save data is gone.
            Assert.Contains("scene MainMenu", Run(up.Append("press UISubmit").Append("wait 0.04").ToArray()));
            Assert.False(SaveManager.Instance.HasRunSaveData());
        }

        [Fact]
        public void ControllerActionsBuyTwoSuggestedOrbsThenSkipTheRewards()
        {
            // This seed offers three different orbs.
            UnityEngine.Random.InitState(2);
            Host.Boot("Battle");
            WaitFor(Armed);
            Currency.CurrencyManager.Instance.AddGold(100);
            // Setting every enemy's health to 0 ends the battle and opens the upgrade screen.
            foreach (Battle.Enemies.Enemy enemy in Battle.GetComponent<EnemyManager>().Enemies) enemy.CurrentHealth = 0;
            WaitFor(() => Active("BattleUpgradeCanvas"));
            int deck = DeckManager.completeDeck.Count;

            // The first press focuses the upgrade; right to the first orb, inspect and add it. The
            // focus goes back to the upgrade, and right reaches the next orb, then the skip.
            Run("press UIHorizontal+", "wait 0.1", "press UIHorizontal+", "wait 0.1", "press UISubmit", "wait 0.5", "press UISubmit", "wait 0.5");
            Run("press UIHorizontal+", "wait 0.1", "press UISubmit", "wait 0.5", "press UISubmit", "wait 0.5");
            Assert.Equal(deck + 2, DeckManager.completeDeck.Count);
            // The two orbs cost 25 and 30, so 45 of the 100 gold remain.
            Assert.Equal(100 - 25 - 30, Currency.CurrencyManager.Instance.GoldAmount);
            // After the second purchase the focus is back on the upgrade; the first press right
            // reaches the third orb and the second reaches the skip button.
            Run("press UIHorizontal+", "wait 0.1", "press UIHorizontal+", "wait 0.1");
            Assert.Equal("SkipButton", EventSystem.current.currentSelectedGameObject.name);
            // Opened on its own, the battle grants no relic: the map loads.
            Assert.Contains("scene ForestMap", Run("press UISubmit", "wait 2"));
        }
    }
}
