using System;
using Battle;
using Host;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    /// <summary>The controller's part of job 8 outside the menus: the battle's fire button and the scenario's answers.</summary>
    public class ControllerJobTests : HostTest
    {
        private static bool FireButtonShown => GameHost.FindAny("FireButton").GetComponent<Canvas>().enabled;
        private static bool Active(string name) => GameHost.FindAny(name).activeInHierarchy;

        private void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 600 && !condition(); i++) Run("wait 0.05");
            Assert.True(condition());
        }

        [Fact]
        public void WithClickToAimTheFireButtonShowsForThePointerAndHidesForTheController()
        {
            Host.Boot("Battle");
            WaitFor(() => BattleController.CurrentBattleState == BattleController.BattleState.AWAITING_SHOT);
            Assert.False(FireButtonShown);

            Run("click PauseButton", "click ClickToAimRight", "click ResumeButton");
            Assert.True(FireButtonShown);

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
            Assert.False(Active("AnswerHighlight1"));

            Run("press UIVertical-");
            Assert.Equal("AnswerButton1", EventSystem.current.currentSelectedGameObject.name);
            Assert.True(Active("AnswerHighlight1"));

            Run("press UIVertical-");
            Assert.Equal("AnswerButton2", EventSystem.current.currentSelectedGameObject.name);
            Assert.False(Active("AnswerHighlight1"));
            Assert.True(Active("AnswerHighlight2"));

            string output = Run("press UISubmit", "wait 0.1");
            Assert.Contains("say Wanderer: ", output);
            Assert.Equal(105f, GameAssets.PlayerMaxHealth.Value);
        }
    }
}
