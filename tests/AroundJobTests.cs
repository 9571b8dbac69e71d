using System;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    public class AroundJobTests : HostTest
    {
        private readonly ITestOutputHelper _out;

        public AroundJobTests(ITestOutputHelper output)
        {
            _out = output;
        }

        // Until the menu and map scenes hold these parts, the test builds them into its own copies.
        private string BootWith(string scene, Action parts)
        {
            Host.Boot();
            SceneManager.RegisterScene(scene, parts);
            SceneManager.LoadScene(scene);
            return Run("wait 0.04");
        }

        [Fact]
        public void Scratch()
        {
            string o = BootWith("ForestMap", () => HostParts.PersistentUI(GameAssets.Shared.ForestMusic));
            o += Run("show Speakers", "press Pause", "show PausePanel", "show Speakers", "press Pause", "show PausePanel", "click PauseButton", "show PausePanel",
                "click SpeedupLevelRight", "show SpeedupLevelText", "click SpeedupModeRight", "click ResumeButton", "hold Speedup", "wait 0.1", "release Speedup", "press Speedup");
            _out.WriteLine(o + " " + Time.timeScale);
        }
    }
}
