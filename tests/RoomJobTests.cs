using System.Collections.Generic;
using Currency;
using Host;
using TMPro;
using UnityEngine.UI;
using Relics;
using UnityEngine;
using UnityEngine.SceneManagement;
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
        private readonly List<Relic> _relicsAdded = new List<Relic>();

        /// <summary>
        /// Walks into the room as the map does: the room's data and the current node (with two
        /// children, kept across the load as the map keeps its nodes) are set, then the scene loads.
        /// </summary>
        private void Enter(string scene, System.Func<MapData> data, int gold = 0)
        {
            Host.Boot(scene);
            RelicManager.OnRelicAdded += relic => _relicsAdded.Add(relic);
            var node = new GameObject("CurrentNode").AddComponent<MapNode>();
            node.ChildNodes = new[] { Child("LeftNode", RoomType.BATTLE), Child("RightNode", RoomType.STORE) };
            Object.DontDestroyOnLoad(node.gameObject);
            StaticGameData.currentNode = node;
            StaticGameData.dataToLoad = data();
            StaticGameData.activeMapScene = HostScenes.ForestMap;
            CurrencyManager.Instance.AddGold(gold);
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
            StaticGameData.chosenNextNodeIndex = -1;
            Run("wait 1", "click Chest", "wait 1", "click RelicChoice1");
            Relic offered = GameHost.FindAny("RelicIcon").GetComponent<PeglinUI.PostBattle.RelicIcon>().relic;
            Run("click ConfirmButton", "wait 3");
            Assert.Equal(new[] { offered }, _relicsAdded);

            string output = Run("aim 8 -6", "click PlayfieldMouseDetector", "wait 3");
            Assert.Equal(StaticGameData.currentNode.ChildNodes.Length - 1, StaticGameData.chosenNextNodeIndex);
            Assert.Contains("scene ForestMap", output);
        }

        [Fact]
        public void ShopSellsAtItsPricesRefusesWhatGoldCannotPayRemovesAnOrbAndClosesIntoNavigation()
        {
            Enter("ShopScenario", () => GameAssets.Shop, 150);
            Run("wait 1");
            int deckSize = DeckManager.completeDeck.Count;

            // The first orb: its price shown, bought through its details panel.
            GameObject orb = GameHost.FindAny("Orbs").transform.GetChild(0).gameObject;
            int price = int.Parse(orb.GetComponentInChildren<TMP_Text>().text);
            Assert.Contains(price, new[] { 25, 35, 45 });
            Run("click Orbs/ShopItem(Clone)/BuyButton", "click ConfirmButton");
            Assert.Equal(150 - price, CurrencyManager.Instance.GoldAmount);
            Assert.Equal(deckSize + 1, DeckManager.completeDeck.Count);

            // Removing an orb costs 50, then 10 more for each orb removed before.
            Assert.Equal("50", GameHost.FindAny("RemoveCost").GetComponent<TMP_Text>().text);
            GameObject removed = DeckManager.completeDeck[0];
            Run("click RemoveOrbButton", "click InventoryOrb(Clone)", "click ConfirmButton");
            Assert.Equal(100 - price, CurrencyManager.Instance.GoldAmount);
            Assert.Equal(deckSize, DeckManager.completeDeck.Count);
            Assert.DoesNotContain(removed, DeckManager.completeDeck);
            Assert.False(GameHost.FindAny("RemoveOrbButton").GetComponent<Button>().interactable);

            // A relic costs 50; with too little gold the purchase is refused.
            CurrencyManager.Instance.RemoveGold(CurrencyManager.Instance.GoldAmount - 40);
            Run("click Relics/ShopItem(Clone)/BuyButton", "click ConfirmButton");
            Assert.Equal("50", GameHost.FindAny("Relics").GetComponentInChildren<TMP_Text>().text);
            Assert.Equal(40, CurrencyManager.Instance.GoldAmount);
            Assert.Empty(_relicsAdded);

            // Closing the shop leads to the navigation shot, which picks the left child.
            Run("click CloseButton", "click ExitButton", "wait 3", "aim -8 -6", "click PlayfieldMouseDetector");
            Assert.Contains("scene ForestMap", Run("wait 3"));
            Assert.Equal(0, StaticGameData.chosenNextNodeIndex);

            SceneManager.LoadScene("ShopScenario");
            Run("wait 0.1");
            Assert.Equal("60", GameHost.FindAny("RemoveCost").GetComponent<TMP_Text>().text);
        }
    }
}
