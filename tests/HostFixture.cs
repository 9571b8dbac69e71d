using System;
using System.IO;
using System.Linq;
using Host;
using Peglin.ClassSystem;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Each test gets a fresh save folder and runs the program through the host's own scenes.</summary>
    public abstract class HostTest : IDisposable
    {
        protected readonly GameHost Host = new GameHost();
        protected readonly string DataPath;

        protected HostTest()
        {
            DataPath = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
        }

        protected string Run(params string[] commands)
        {
            string output = "";
            foreach (string command in commands) output += Host.Execute(command);
            return output;
        }

        /// <summary>
        /// A new run at level 0 with the first class's loadout, as the menu's confirm starts it:
        /// the run's start scene loads and its relic offer is skipped.
        /// </summary>
        protected string NewRun()
        {
            GameAssets.CruciballManager.SetRunCruciballLevelAndClass(0, Class.Peglin);
            StaticGameData.StartingOrbs = GameAssets.Loadout(Class.Peglin).StartingOrbs.ToArray();
            StaticGameData.StartingRelics = GameAssets.Loadout(Class.Peglin).StartingRelics.ToArray();
            GameAssets.LoadMapData.NewGame = true;
            GameAssets.LoadMapData.SceneToLoad = GameAssets.LoadMapData.NewGameScene;
            SceneManager.LoadScene(HostScenes.RunStart);
            return Run("wait 0.1", "click SkipButton");
        }

        /// <summary>Puts the pointer over the named object.</summary>
        protected string AimAt(string name)
        {
            UnityEngine.Vector3 p = GameHost.FindAny(name).transform.position;
            return Run(FormattableString.Invariant($"aim {p.x} {p.y}"));
        }

        protected static BattleController Battle => UnityEngine.Object.FindObjectOfType<BattleController>();

        /// <summary>The battle waits for the shot: its orb is armed and aimed, the next orb shown.</summary>
        protected static bool Armed() => BattleController.CurrentBattleState == BattleController.BattleState.AWAITING_SHOT
            && Battle.activePachinkoBall != null && Battle.activePachinkoBall.GetComponent<PachinkoBall>().IsAiming()
            && !DeckInfoManager.populatingDisplayOrb;

        /// <summary>Runs frames a tenth of a second at a time until the condition holds, for at most the seconds.</summary>
        protected void WaitFor(Func<bool> condition, float seconds = 30f)
        {
            for (float t = 0; t < seconds && !condition(); t += 0.1f) Run("wait 0.1");
            Assert.True(condition(), TimedOut());
        }

        /// <summary>What a test's failed wait reports.</summary>
        protected virtual string TimedOut() => "timed out in " + BattleController.CurrentBattleState;

        public void Dispose()
        {
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
