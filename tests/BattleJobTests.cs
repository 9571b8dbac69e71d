using System.Collections.Generic;
using System.Linq;
using Battle;
using Battle.Enemies;
using Host;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    /// <summary>
    /// The battle as the host builds it (opened on its own: the easy battle's slime and archer, the
    /// battle sampler deck), driven with the host's commands.
    /// </summary>
    public class BattleJobTests : HostTest
    {
        private readonly ITestOutputHelper _log;

        public BattleJobTests(ITestOutputHelper log)
        {
            _log = log;
        }

        private BattleController Battle => Object.FindObjectOfType<BattleController>();

        [Fact]
        public void Explore()
        {
            Open("Stone", 3);
            foreach (Enemy e in Battle.GetComponent<EnemyManager>().Enemies) e.CurrentHealth = 1;
            Shoot(0.5f, -3f);
            Shoot(0.5f, -3f);
            string o = Run("wait 2", "show BattleUpgradeCanvas", "click HealButton", "wait 1", "click UpgradeButton", "wait 1", "show InventoryGrid", "click SkipButton", "wait 2", "scene");
            _log.WriteLine(o);
            foreach (string line in BattleReport.Lines) _log.WriteLine(line);
        }

        /// <summary>
        /// Boots the battle scene with a fixed random seed; the named orb is put on top of the
        /// shuffled deck before the first draw, and the test waits until it is armed.
        /// </summary>
        private void Open(string firstOrb, int seed = 1)
        {
            Random.InitState(seed);
            Host.Boot("Battle");
            if (firstOrb != null) PutOnTop(firstOrb);
            WaitFor(() => BattleController.CurrentBattleState == BattleController.BattleState.AWAITING_SHOT
                          && Battle.activePachinkoBall != null && Battle.activePachinkoBall.GetComponent<PachinkoBall>().IsAiming());
        }

        private static void PutOnTop(string orb)
        {
            Stack<GameObject> deck = GameAssets.DeckManager.shuffledDeck;
            List<GameObject> order = deck.ToList();
            GameObject wanted = order.First(o => o.name.StartsWith(orb));
            order.Remove(wanted);
            order.Insert(0, wanted);
            deck.Clear();
            for (int i = order.Count - 1; i >= 0; i--) deck.Push(order[i]);
        }

        /// <summary>Aims at the point, fires and waits until the next orb is armed (or the battle ends).</summary>
        private string Shoot(float x, float y)
        {
            string output = Run(FormattableString($"aim {x} {y}"), "press Confirm");
            WaitFor(() => BattleController.CurrentBattleState == BattleController.BattleState.AWAITING_SHOT
                          && Battle.activePachinkoBall != null && Battle.activePachinkoBall.GetComponent<PachinkoBall>().IsAiming()
                          || BattleController.CurrentBattleState == BattleController.BattleState.AWAITING_POST_BATTLE_CONTROLLER);
            return output;
        }

        private static string FormattableString(System.FormattableString s) => System.FormattableString.Invariant(s);

        private void WaitFor(System.Func<bool> condition, float seconds = 30f)
        {
            for (float t = 0; t < seconds && !condition(); t += 0.1f) Run("wait 0.1");
            Assert.True(condition(), "timed out: " + BattleController.CurrentBattleState);
        }
    }
}
