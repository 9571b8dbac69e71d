using System.Collections.Generic;
using System.Linq;
using Battle;
using Battle.Enemies;
using Battle.StatusEffects;
using Currency;
using Data;
using Host;
using Map;
using PeglinUI.PostBattle;
using Peglin.ClassSystem;
using Relics;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Worldmap;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Rules the jobs rest on that the job tests leave out: an enemy's ballwark, a persistent orb,
    /// the doubled reward prices, the map's battle roll and the minigame node's scene. Each runs
    /// through the host's scenes (the battle opened on its own: a slime, 30 HP, in front of an
    /// archer; the forest map of a new run).
    /// </summary>
    public class RuleTests : HostTest
    {
        private static List<Enemy> Enemies => Battle.GetComponent<EnemyManager>().Enemies;
        private static List<string> Report() => BattleReport.Lines;

        // ---- the battle ----

        [Fact]
        public void AnEnemysBallwarkTakesTheShotFirstThenItsHealthAndAKillingShotRemovesIt()
        {
            OpenBattle("Stone");
            Enemy slime = Enemies.First(e => e.name.StartsWith("Slime"));
            slime.ApplyStatusEffect(new StatusEffect(StatusEffectType.Ballwark, 3));
            Shoot(6, -3);

            // Stone: 2 a peg; 3 of the shot are blocked and the ballwark is used up.
            int damage = 2 * Report().Count(l => l.Contains(" peg hit: "));
            Assert.True(damage > 3);
            Assert.Equal(30 - (damage - 3), slime.CurrentHealth);
            Assert.Equal(0, slime.GetEffectIntensity(StatusEffectType.Ballwark));

            slime.CurrentHealth = 1;
            Shoot(-6, 0);
            Assert.DoesNotContain(slime, Enemies);
            Assert.False(slime.gameObject.activeSelf);
            Assert.Single(Enemies);
        }

        [Fact]
        public void APersistentOrbIsDrawnAgainUntilItsLevelIsSpentAndComesBackWholeAfterTheReload()
        {
            Host.Boot("LoseScene");
            GameAssets.DeckManager.InstantiateDeck(new List<GameObject> { GameAssets.Orb("Boomerorb") });
            SceneManager.LoadScene("Battle");
            WaitFor(Armed);
            Shoot(-6, 0);
            Shoot(-6, 0);

            // Level 1: the first draw leaves it on the deck, the second takes it; the reload
            // shuffles it back at its full level.
            Assert.Equal(new[]
            {
                "orb drawn: Boomerorb (Lvl 1), 1 left in the deck",
                "orb drawn: Boomerorb (Lvl 1), 0 left in the deck",
                "reload: the deck is shuffled again",
                "orb drawn: Boomerorb (Lvl 1), 1 left in the deck",
            }, Report().Where(l => l.StartsWith("orb drawn") || l.StartsWith("reload")));
        }

        [Fact]
        public void TheRelicThatDoublesPricesDoublesTheRewardsAndTheirRises()
        {
            OpenBattle("Stone");
            AddDoublePricesRelic();
            GameAssets.PlayerHealth.Set(50f);
            CurrencyManager.Instance.AddGold(300);
            foreach (Enemy enemy in Enemies) enemy.CurrentHealth = 0;
            WaitFor(() => GameHost.FindAny("BattleUpgradeCanvas").activeInHierarchy);
            int gold = CurrencyManager.Instance.GoldAmount;

            Assert.Equal("50", Cost("HealButton"));
            Assert.Equal("50", Cost("UpgradeButton"));
            Assert.All(Suggestions(), s => Assert.Equal("50", s.Cost));

            // The heal costs 50; an upgrade 50, then 20 more (not 10).
            Run("click HealButton", "wait 0.5");
            Assert.Equal(gold - 50, CurrencyManager.Instance.GoldAmount);
            Run("click UpgradeButton", "wait 0.5");
            Click(GameHost.FindAny("InventoryGrid").GetComponentsInChildren<UpgradeOption>().First(o => o.SpecifiedOrb.name.StartsWith("Dagger")).gameObject);
            Run("click ConfirmButton", "wait 0.5");
            Assert.Equal(gold - 100, CurrencyManager.Instance.GoldAmount);
            Assert.Equal("70", Cost("UpgradeButton"));

            // An added orb costs 50, then 10 more (not 5).
            Click(Suggestions()[0].Option);
            Run("click ConfirmButton", "wait 0.5");
            Assert.Equal(gold - 150, CurrencyManager.Instance.GoldAmount);
            Assert.All(Suggestions(), s => Assert.Equal("60", s.Cost));
        }

        [Fact]
        public void UnderDoubledPricesALevelTwoSuggestedOrbShowsThePriceItCosts()
        {
            OpenBattle("Stone");
            AddDoublePricesRelic();
            // Every pool offers the level 2 dagger, whose own cost is 10, doubled to 20.
            foreach (string pool in new[] { "CommonOrbPool", "UncommonOrbPool", "RareOrbPool" })
                typeof(DeckManager).GetProperty(pool).SetValue(GameAssets.DeckManager, new List<GameObject> { GameAssets.Orb("Dagger-Lvl2") });
            CurrencyManager.Instance.AddGold(100);
            foreach (Enemy enemy in Enemies) enemy.CurrentHealth = 0;
            WaitFor(() => GameHost.FindAny("BattleUpgradeCanvas").activeInHierarchy);
            int gold = CurrencyManager.Instance.GoldAmount;

            Click(Suggestions()[0].Option);
            Assert.Equal("70", Cost("ConfirmButton"));
            Run("click ConfirmButton", "wait 0.5");
            Assert.Equal(gold - 70, CurrencyManager.Instance.GoldAmount);
        }

        private static void AddDoublePricesRelic()
        {
            Relic relic = ScriptableObject.CreateInstance<Relic>();
            relic.name = relic.locKey = "double_prices";
            relic.effect = RelicEffect.DOUBLE_COINS_AND_PRICES;
            relic.sprite = GameAssets.BlankSprite();
            GameAssets.RelicManager.AddRelic(relic);
        }

        private static string Cost(string button) =>
            GameHost.FindAny(button).GetComponentInChildren<SimpleCostText>(true).GetComponent<TMP_Text>().text;

        private static List<(GameObject Option, string Cost)> Suggestions() =>
            GameHost.FindAny("SuggestionOrbs").GetComponentsInChildren<UpgradeOption>(true)
                .Select(o => (o.gameObject, o.GetComponentInChildren<SimpleCostText>(true).GetComponent<TMP_Text>().text)).ToList();

        private void Click(GameObject target)
        {
            Assert.True(UnityEngine.EventSystems.HostEvents.Click(target));
            Run("wait 0.5");
        }

        /// <summary>
        /// Boots the battle on a board without crit and refresh pegs; the named orb goes on top of
        /// the shuffled deck before the first draw, and the test waits until it is armed.
        /// </summary>
        private void OpenBattle(string firstOrb)
        {
            Random.InitState(1);
            Host.Boot("Battle");
            foreach (Peg peg in Battle.GetComponentsInChildren<Peg>())
            {
                if (peg.IsSpecialPeg()) peg.Reset();
            }
            List<GameObject> order = GameAssets.DeckManager.shuffledDeck.ToList();
            GameObject wanted = order.First(o => o.name.StartsWith(firstOrb));
            order.Remove(wanted);
            order.Insert(0, wanted);
            GameAssets.DeckManager.shuffledDeck.Clear();
            for (int i = order.Count - 1; i >= 0; i--) GameAssets.DeckManager.shuffledDeck.Push(order[i]);
            WaitFor(Armed);
        }

        /// <summary>Aims at the point and fires; waits for the next orb or the battle's end.</summary>
        private void Shoot(float x = 1, float y = -3)
        {
            Run(System.FormattableString.Invariant($"aim {x} {y}"), "press Confirm");
            WaitFor(() => Armed() || BattleController.CurrentBattleState == BattleController.BattleState.AWAITING_POST_BATTLE_CONTROLLER);
        }

        protected override string TimedOut() => string.Join("\n", Report());

        // ---- the map ----

        /// <summary>A new run at level 0 whose start battle (the forest map's first node) has loaded.</summary>
        private void StartRunIntoTheFirstBattle()
        {
            Host.Boot("Init");
            NewRun();
            Run("wait 9");
            Assert.Equal("Battle", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void TheMapRollsTheEasyBattlesFirstThenTheOthersAndNeverAUsedOneAgain()
        {
            StartRunIntoTheFirstBattle();
            MapNode start = StaticGameData.currentNode;
            MapDataBattle first = (MapDataBattle)start.MapData;

            var rolls = new List<(MapData Data, MapDataType Type)>();
            for (int i = 0; i < 4; i++)
            {
                MapController.instance.GenerateRandomMapData(start);
                rolls.Add((start.MapData, start.MapDataType));
            }

            // Two easy battles an area, then the random ones, each once; with both pools spent, an elite.
            Assert.Equal(new[] { MapDataType.EASY_BATTLE, MapDataType.RANDOM_BATTLE, MapDataType.RANDOM_BATTLE, MapDataType.ELITE_BATTLE },
                rolls.Select(r => r.Type));
            Assert.Equal(GameAssets.EasyBattles.Single(b => b != first), rolls[0].Data);
            Assert.Equal(new HashSet<MapData>(GameAssets.RandomBattles), new HashSet<MapData> { rolls[1].Data, rolls[2].Data });
            Assert.Equal(GameAssets.EliteBattles[0], rolls[3].Data);
        }

        /// <summary>
        /// The minigame node (start, right to the treasure, the shop, then left) loads the minigame
        /// scene. The battle, treasure, unknown, shop and scenario rooms are RunJobTests'.
        /// </summary>
        [Fact]
        public void TheMinigameNodeLoadsTheMinigameScene()
        {
            StartRunIntoTheFirstBattle();
            foreach (int choice in new[] { 1, 1, 0 })
            {
                StaticGameData.chosenNextNodeIndex = choice;
                SceneManager.LoadScene(StaticGameData.activeMapScene);
                Run("wait 6");
            }

            Assert.Equal("Forest_Left3", StaticGameData.currentNode.name);
            Assert.Equal(MapDataType.PEG_MINIGAME, StaticGameData.currentNode.MapDataType);
            Assert.Equal("PegMinigame", SceneManager.GetActiveScene().name);
        }
    }
}
