using System.Collections.Generic;
using Host;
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
        /// <summary>
        /// Walks into the room as the map does: the room's data and the current node (with two
        /// children, kept across the load as the map keeps its nodes) are set, then the scene loads.
        /// </summary>
        private void Enter(string scene, System.Func<MapData> data)
        {
            Host.Boot(scene);
            var node = new GameObject("CurrentNode").AddComponent<MapNode>();
            node.ChildNodes = new[] { Child("LeftNode", RoomType.BATTLE), Child("RightNode", RoomType.STORE) };
            Object.DontDestroyOnLoad(node.gameObject);
            StaticGameData.currentNode = node;
            StaticGameData.dataToLoad = data();
            StaticGameData.activeMapScene = HostScenes.ForestMap;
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
            Assert.True(GameAssets.RelicManager.RelicEffectActive(offered.effect));

            string output = Run("aim 8 -6", "click PlayfieldMouseDetector", "wait 3");
            Assert.Equal(StaticGameData.currentNode.ChildNodes.Length - 1, StaticGameData.chosenNextNodeIndex);
            Assert.Contains("scene ForestMap", output);
        }
    }
}
