/*
 * Runs the treasure room, the shop, the text scenario and the peg minigame through the host's
 * scenes and checks what each grants and how it is left. Enter boots the scene, starts recording
 * added relics, builds a current map node with a battle child and a store child that survive scene
 * loads, sets the room's data and the forest map as the scene to return to, adds any gold, then
 * loads the scene again so the room starts from that state. Leaving leads to a navigation shot:
 * aimed left it sets StaticGameData.chosenNextNodeIndex to 0, aimed right to the last child, and
 * ForestMap loads.
 */
using System.Collections.Generic;
using System.IO;
using Currency;
using Host;
using Relics;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Worldmap;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs 23-26: the treasure room, the shop, the dialogue scenario and the peg minigame, run
    /// through the host's room scenes.
    /// </summary>
    public class RoomJobTests : HostTest
    {
        /// <summary>
        /// Every relic the static added event reports while the test runs, in order.
        /// </summary>
        private readonly List<Relic> _relicsAdded = new List<Relic>();

        /// <summary>
        /// Walks into the room as the map does: the room's data and the current node (with two
        /// children, kept across the load as the map keeps its nodes) are set, then the scene loads.
        /// </summary>
        private void Enter(string scene, System.Func<MapData> data, int gold = 0)
        {
            Host.Boot(scene);
            // Subscribed after Boot, so relics added during boot are not recorded.
            RelicManager.OnRelicAdded += relic => _relicsAdded.Add(relic);
            var node = new GameObject("CurrentNode").AddComponent<MapNode>();
            // Two children so a left shot and a right shot pick different indexes: 0 for the
            // battle, 1 for the store.
            node.ChildNodes = new[] { Child("LeftNode", RoomType.BATTLE), Child("RightNode", RoomType.STORE) };
            // Kept across loads so the node still exists when the room scene reloads below.
            Object.DontDestroyOnLoad(node.gameObject);
            StaticGameData.currentNode = node;
            // The factory runs here, after Boot, so a change it makes to a room asset is in place
            // when the room reads it.
            StaticGameData.dataToLoad = data();
            StaticGameData.activeMapScene = HostScenes.ForestMap;
            // -1 means no next node chosen yet; the navigation shot sets the index.
            StaticGameData.chosenNextNodeIndex = -1;
            // Gold is added before the load so the room starts with it; 0 adds nothing.
            CurrencyManager.Instance.AddGold(gold);
            // Reloading the scene makes the room start from the data and node set above.
            SceneManager.LoadScene(scene);
            Run("wait 0.1");
        }

        private static MapNode Child(string name, RoomType type)
        {
            var child = new GameObject(name).AddComponent<MapNode>();
            child.RoomType = type;
            Object.DontDestroyOnLoad(child.gameObject);
            return child;
        }

        [Fact]
        public void TreasureChestOffersARelicThenTheShotPicksTheNextNode()
        {
            Enter("Treasure", () => GameAssets.Treasure);
            Run("wait 1", "click Chest", "wait 1");
            // The chest's popup is the battle's rewards without their heal and upgrade.
            Assert.False(GameHost.FindAny("HealButton").activeInHierarchy || GameHost.FindAny("UpgradeButton").activeInHierarchy);
            // The first relic choice shows its relic in the icon that is read next.
            Run("click RelicChoice1");
            Relic offered = GameHost.FindAny("RelicIcon").GetComponent<PeglinUI.PostBattle.RelicIcon>().relic;
            Run("click ConfirmButton", "wait 3");
            // Only the offered relic was added, and only once.
            Assert.Equal(new[] { offered }, _relicsAdded);

            string output = Run("aim 8 -6", "click PlayfieldMouseDetector", "wait 3");
            Assert.Equal(StaticGameData.currentNode.ChildNodes.Length - 1, StaticGameData.chosenNextNodeIndex);
            Assert.Contains("scene ForestMap", output);
        }

        [Theory]
        [InlineData(0f, RelicRarity.COMMON)]
        [InlineData(1f, RelicRarity.RARE)]
        public void TheChestsRelicIsRareByTheRoomsChance(float rareChance, RelicRarity rarity)
        {
            // A rare chance of 0 yields a common relic and 1 a rare one.
            Enter("Treasure", () => { GameAssets.Treasure.rareChance = rareChance; return GameAssets.Treasure; });
            Run("wait 1", "click Chest", "wait 1");
            Assert.Equal(rarity, GameHost.FindAny("RelicIcon").GetComponent<PeglinUI.PostBattle.RelicIcon>().relic.globalRarity);
        }

        [Fact]
        public void SkippingTheChestTakesNoRelicAndGoesStraightToNavigation()
        {
            Enter("Treasure", () => GameAssets.Treasure);
            Run("wait 1", "click SkipButton", "wait 3", "aim -8 -6", "click PlayfieldMouseDetector");
            Assert.Contains("scene ForestMap", Run("wait 3"));
            Assert.Equal(0, StaticGameData.chosenNextNodeIndex);
            Assert.Empty(_relicsAdded);
        }

        [Fact]
        public void ShopSellsAtItsPricesRefusesWhatGoldCannotPayRemovesAnOrbAndClosesIntoNavigation()
        {
            Enter("ShopScenario", () => GameAssets.Shop, 150);
            Run("wait 1");
            // Deck size before buying, for the added orb's index below.
            int deckSize = DeckManager.completeDeck.Count;

            // Each item under the pointer shows its own tooltip.
            AimAt("RelicSlot1");
            Run("wait 0.5");
            Assert.True(GameHost.FindAny("RelicTooltip(Clone)").activeInHierarchy);
            AimAt("OrbSlot2");
            Run("wait 0.5");
            Assert.False(GameHost.FindAny("RelicTooltip(Clone)").activeInHierarchy);
            Assert.True(GameHost.FindAny("OrbTooltip(Clone)").activeInHierarchy);
            string name = GameHost.FindAny("OrbTooltipTitle").GetComponent<TMP_Text>().text;

            // The second orb, by its slot's name: its price shown, bought through its details panel.
            int price = int.Parse(GameHost.FindAny("OrbSlot2").GetComponentInChildren<TMP_Text>().text);
            Assert.Contains(price, new[] { 25, 35, 45 });
            Run("click OrbSlot2/BuyButton", "click ConfirmButton");
            // Bought for 150 - price gold; the new orb is appended, so it sits at index deckSize
            // and carries the tooltip's name.
            Assert.Equal(150 - price, CurrencyManager.Instance.GoldAmount);
            Assert.Equal(deckSize + 1, DeckManager.completeDeck.Count);
            Assert.Equal(name, DeckManager.completeDeck[deckSize].GetComponent<Battle.Attacks.Attack>().GetNameWithLevel());
            // The wait lets the shown gold catch up with the amount.
            Run("wait 2");
            Assert.Equal((150 - price).ToString(), GameHost.FindAny("PlayerGold").GetComponent<TMP_Text>().text);

            // Removing an orb costs 50, then 10 more for each orb removed before.
            Assert.Equal("50", GameHost.FindAny("RemoveCost").GetComponent<TMP_Text>().text);
            GameObject removed = DeckManager.completeDeck[0];
            Run("click RemoveOrbButton", "click InventoryOrb(Clone)", "click ConfirmButton");
            // Gold after the removal is 150 - price - 50, that is 100 - price; with price 35 it is
            // 65.
            Assert.Equal(100 - price, CurrencyManager.Instance.GoldAmount);
            Assert.Equal(deckSize, DeckManager.completeDeck.Count);
            Assert.DoesNotContain(removed, DeckManager.completeDeck);
            // After one removal the button is no longer interactable in this visit.
            Assert.False(GameHost.FindAny("RemoveOrbButton").GetComponent<Button>().interactable);

            // A relic costs 50; with too little gold the purchase is refused.
            CurrencyManager.Instance.RemoveGold(CurrencyManager.Instance.GoldAmount - 40);
            Run("click RelicSlot1/BuyButton", "click ConfirmButton");
            Assert.Equal("50", GameHost.FindAny("Relics").GetComponentInChildren<TMP_Text>().text);
            Assert.Equal(40, CurrencyManager.Instance.GoldAmount);
            Assert.Empty(_relicsAdded);

            // The next shop asks 60 for a removal.
            SceneManager.LoadScene("ShopScenario");
            Run("wait 1");
            Assert.Equal("60", GameHost.FindAny("RemoveCost").GetComponent<TMP_Text>().text);

            // Closing the shop leads to the navigation shot, which picks the left child.
            Run("click ExitButton", "wait 3", "aim -8 -6", "click PlayfieldMouseDetector");
            Assert.Contains("scene ForestMap", Run("wait 3"));
            Assert.Equal(0, StaticGameData.chosenNextNodeIndex);
        }

        [Fact]
        public void UnderTheDoubledPricesRelicTheShownPriceBuysAndOneGoldLessIsRefused()
        {
            // Entered with no gold, so the gold added below is all the player has.
            Enter("ShopScenario", () => GameAssets.Shop);
            Relic relic = ScriptableObject.CreateInstance<Relic>();
            relic.name = relic.locKey = "double_prices";
            relic.effect = RelicEffect.DOUBLE_COINS_AND_PRICES;
            relic.sprite = GameAssets.BlankSprite();
            // Held before the scene reloads, so the shop prices its items with the relic already
            // in effect.
            GameAssets.RelicManager.AddRelic(relic);
            SceneManager.LoadScene("ShopScenario");
            Run("wait 1");

            // The orb shows its doubled price; one gold less is refused, the price itself buys it.
            int price = int.Parse(GameHost.FindAny("Orbs").GetComponentInChildren<TMP_Text>().text);
            // Each is twice one of the undoubled orb prices 25, 35 or 45.
            Assert.Contains(price, new[] { 50, 70, 90 });
            CurrencyManager.Instance.AddGold(price - 1);
            Run("click OrbSlot1/BuyButton", "click ConfirmButton");
            // Refused: the gold stays at price - 1.
            Assert.Equal(price - 1, CurrencyManager.Instance.GoldAmount);
            CurrencyManager.Instance.AddGold(1);
            // The confirmation is still open, so a second confirm buys with exactly the price,
            // leaving 0.
            Run("click ConfirmButton");
            Assert.Equal(0, CurrencyManager.Instance.GoldAmount);
        }

        [Fact]
        public void ConversationHealsOnAChoiceThenItsEndStartsNavigation()
        {
            Enter("TextScenario", () => GameAssets.Scenario);
            // 80 of 100, as the first line then reports.
            GameAssets.PlayerHealth.Set(80f);
            string output = Run("wait 1");
            Assert.Contains("say Wanderer: A hooded wanderer sits by a fire. You have 80/100 HP.", output);
            Assert.Contains("  1. Rest by the fire (heal 10)", output);

            output = Run("choose 1");
            // The rest heals 10: 80 + 10 = 90, and the health text follows.
            Assert.Equal(90f, GameAssets.PlayerHealth.Value);
            Assert.Equal("90/100", GameHost.FindAny("HealthText").GetComponent<TMP_Text>().text);
            Assert.Contains("say Wanderer: 'Feeling better? Safe travels.'\n  1. Leave", output);

            Run("choose 1", "wait 2", "aim 8 -6", "click PlayfieldMouseDetector");
            Assert.Contains("scene ForestMap", Run("wait 3"));
            // Aimed right, the shot picks index 1.
            Assert.Equal(1, StaticGameData.chosenNextNodeIndex);
        }

        [Fact]
        public void HealingStopsAtMaxHealthAndTheBrewRaisesBoth()
        {
            Enter("TextScenario", () => GameAssets.Scenario);
            // Starting at full health, the heal of 10 stops at the maximum of 100.
            Run("wait 1", "choose 1");
            Assert.Equal(100f, GameAssets.PlayerHealth.Value);

            SceneManager.LoadScene("TextScenario");
            // The brew raises the maximum from 100 to 105 and health with it.
            Run("wait 1", "choose 2");
            Assert.Equal(105f, GameAssets.PlayerMaxHealth.Value);
            Assert.Equal(105f, GameAssets.PlayerHealth.Value);
        }

        [Fact]
        public void TheCoalsHurtAndTheRelicOfferedIsTakenBeforeNavigationStarts()
        {
            Enter("TextScenario", () => GameAssets.Scenario);
            Run("wait 1", "choose 3", "choose 1", "wait 2");
            // The coals take 10 from full health: 100 - 10 = 90.
            Assert.Equal(90f, GameAssets.PlayerHealth.Value);
            // The relic offer is still open, so leaving waits for it.
            Assert.False(GameHost.FindAny("NavController").activeSelf);

            Relic offered = GameHost.FindAny("RelicIcon").GetComponent<PeglinUI.PostBattle.RelicIcon>().relic;
            Assert.Equal(RelicRarity.COMMON, offered.globalRarity);
            // Taking the relic closes the offer, and only then is navigation shown.
            Run("click RelicChoice1", "click ConfirmButton", "wait 2");
            Assert.Equal(new[] { offered }, _relicsAdded);
            Assert.True(GameHost.FindAny("NavController").activeSelf);
        }

        [Theory]
        [InlineData(4, "'Stone (Lvl 1) will serve me well. Safe travels.'", -1)]
        [InlineData(6, "'Now you have two of Stone (Lvl 1). Safe travels.'", 1)]
        public void TheChosenOrbIsRemovedOrDuplicated(int response, string line, int change)
        {
            Enter("TextScenario", () => GameAssets.Scenario);
            // Stones in the deck before; the first inventory orb clicked is a stone, as the
            // expected line shows.
            int stones = DeckManager.completeDeck.FindAll(o => o.name.StartsWith("Stone")).Count;
            // The clicked orb is removed for response 4 or copied for response 6.
            string output = Run("wait 1", "choose " + response, "click InventoryOrb(Clone)", "click ConfirmButton");
            Assert.Contains("say Wanderer: " + line, output);
            Assert.Equal(stones + change, DeckManager.completeDeck.FindAll(o => o.name.StartsWith("Stone")).Count);
        }

        [Fact]
        public void UpgradeOffersOnlyUpgradeableOrbsAndClosingTheDeckChoosesNothing()
        {
            Enter("TextScenario", () => GameAssets.Scenario);
            Run("wait 1", "choose 5");
            // Only the dagger can be upgraded, so the grid holds one orb.
            Assert.Equal(1, GameHost.FindAny("InventoryGrid").transform.childCount);
            string output = Run("click InventoryOrb(Clone)", "click ConfirmButton");
            Assert.Contains("say Wanderer: 'There: Dagger (Lvl 2). Safe travels.'", output);
            Assert.Contains(DeckManager.completeDeck, o => o.name.StartsWith("Dagger-Lvl2"));

            SceneManager.LoadScene("TextScenario");
            // A copy of the deck before the duplicate choice, compared element by element after
            // Back.
            var deck = new List<GameObject>(DeckManager.completeDeck);
            output = Run("wait 1", "choose 6", "click BackButton");
            Assert.Contains("say Wanderer: 'Keep your orbs, then. Safe travels.'", output);
            Assert.Equal(deck, DeckManager.completeDeck);
        }

        [Fact]
        public void FightWithNoMapToStartItFallsBackToNavigation()
        {
            Enter("TextScenario", () => GameAssets.Scenario);
            Assert.Contains("say Wanderer: 'So be it!'\n  1. Fight", Run("wait 1", "choose 7"));
            Run("choose 1", "wait 2");
            // With no map to start the fight from, the scene stays the text scenario and
            // navigation opens instead.
            Assert.Equal("scene TextScenario\n", Run("scene"));
            Assert.True(GameHost.FindAny("NavController").activeSelf);
        }

        [Fact]
        public void DyingInTheScenarioEndsTheRun()
        {
            Enter("TextScenario", () => GameAssets.Scenario);
            // A run save is written first, so its deletion on death can be checked.
            SaveManager.SaveRun();
            GameAssets.PlayerHealth.Set(5f);
            // The coals' 10 damage at 5 health kills the player.
            Run("wait 1", "choose 3");

            Assert.True(GameHost.FindAny("GameOver").activeSelf);
            Assert.False(GameHost.FindAny("TextAnimatorCanvas").activeSelf);
            Assert.False(File.Exists(Path.Combine(DataPath, "save_run.json")));
            var loaded = new List<string>();
            // Subscribed after the death, so the first scene loaded afterwards is the lose scene.
            SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);
            Run("wait 3");
            Assert.Equal("LoseScene", loaded[0]);
        }

        [Fact]
        public void MinigameShotWinsTheSlotsRewardThenTheNextNodeIsChosen()
        {
            Enter("PegMinigame", () => GameAssets.OrbMinigame);
            int deckSize = DeckManager.completeDeck.Count;
            // Aimed left, the shot falls into the left slot.
            Run("wait 1", "aim -8 -6", "click PlayfieldMouseDetector", "wait 3");
            // The left slot's reward is the first in the minigame's list.
            var reward = (Peglin.PegMinigame.OrbReward)GameAssets.OrbMinigame.Rewards[0];
            Assert.True(GameHost.FindAny("UpgradeConfirmationPanel").activeSelf);
            Assert.Equal(reward.Orb.GetComponent<Battle.Attacks.Attack>().GetNameWithLevel(),
                GameHost.FindAny("DetailsName").GetComponent<TMP_Text>().text);

            Run("click ConfirmButton", "wait 1");
            Assert.Equal(deckSize + 1, DeckManager.completeDeck.Count);
            // The won orb is appended at the end of the deck.
            Assert.StartsWith(reward.Orb.name, DeckManager.completeDeck[DeckManager.completeDeck.Count - 1].name);

            Run("aim 8 -6", "click PlayfieldMouseDetector");
            Assert.Contains("scene ForestMap", Run("wait 3"));
            Assert.Equal(1, StaticGameData.chosenNextNodeIndex);
        }

        [Fact]
        public void SkippingTheRelicMinigamesRewardGrantsNothing()
        {
            Enter("PegMinigame", () => GameAssets.RelicMinigame);
            // Aimed right, the shot lands in the slot of the third reward, a relic.
            Run("wait 1", "aim 8 -6", "click PlayfieldMouseDetector", "wait 3");
            var reward = (Peglin.PegMinigame.RelicReward)GameAssets.RelicMinigame.Rewards[2];
            Assert.Equal(reward.Relic.englishDisplayName, GameHost.FindAny("DetailsName").GetComponent<TMP_Text>().text);

            // The controller's move reaches the skip beside the confirm button.
            Run("press UIHorizontal+", "wait 0.1", "press UISubmit", "wait 1");
            // Skipped, nothing is added and the confirmation panel closes.
            Assert.Empty(_relicsAdded);
            Assert.False(GameHost.FindAny("UpgradeConfirmationPanel").activeSelf);
        }
    }
}
