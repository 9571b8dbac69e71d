/*
 * Plays whole runs through the host's scenes: each test boots the title screen or a scene, sends
 * click, aim, press and wait commands through Run, and then checks the static game state, the
 * managers and the save files on disk. StartRun writes the stored level before the boot, so the
 * level is in place when the title screen starts. PlayUntilTheFirstReturnToTheMap leaves a run
 * saved on the map, and RestartAndContinue boots again and presses Continue, so the saving tests
 * can change the files between the two. WalkOn and WinTheBossBattle move through nodes by setting
 * chosenNextNodeIndex and reloading the active map scene.
 */
using System.Collections.Generic;
using Host;
using PeglinUI.PostBattle;
using Peglin.ClassSystem;
using Relics;
using Saving;
using UnityEngine;
using UnityEngine.SceneManagement;
using Worldmap;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs 9-13: a new run, the map, navigation, the run's end, saving and continuing, through the
    /// host's run scenes.
    /// </summary>
    public class RunJobTests : HostTest
    {
        /// <summary>
        /// A new run from the title screen: Play, then Start with the first class at the level one
        /// past the best played before (none before: no level).
        /// </summary>
        private string StartRun(int level)
        {
            // A level above zero stores level - 1 as the best level played, so the start screen
            // offers the next level up; for example, StartRun(14) stores 13.
            if (level > 0)
            {
                StaticState.Restore();
                PersistentPlayerData.Instance.CruciballLevels[Class.Peglin] = level - 1;
                PersistentPlayerData.Instance.SavePersistentData();
            }
            // The boot comes after the save, so the record is already on disk when the title
            // screen starts.
            Host.Boot();
            // The same rolls each run: the offers, the map's picks, the shots.
            UnityEngine.Random.InitState(1);
            // Returns the host's output of the four commands, which callers search for lines such
            // as "scene ForestMap".
            return Run("click PlayButton", "wait 3", "click StartRunButton", "wait 1");
        }

        private static List<string> Deck()
        {
            var names = new List<string>();
            // Strips the instance suffix so the names match the prefab names in the asserts; the
            // list keeps the order of the complete deck.
            foreach (GameObject orb in DeckManager.completeDeck) names.Add(orb.name.Replace("(Clone)", ""));
            return names;
        }

        /// <summary>
        /// Reads the relic under the i-th choice object; the first offer uses 0 to 2, and the boss
        /// offer uses 1 to 3.
        /// </summary>
        private static RelicIcon Offer(int i) => GameHost.FindAny("RelicChoice" + i).GetComponentInChildren<RelicIcon>();

        [Fact]
        public void NewRunResetsHealthBuildsTheDeckOffersThreeCommonRelicsAndTheChosenOneIsKept()
        {
            string output = StartRun(14);

            Assert.Contains("scene " + HostScenes.RunStart, output);
            // Level 14 lowers max health by a fifth; levels 1 and 11 add a stone and the cursed orb.
            Assert.Equal(80f, GameAssets.PlayerMaxHealth.Value);
            // Current health equals the lowered maximum, so the run starts full: 100 less a fifth
            // is 80.
            Assert.Equal(80f, GameAssets.PlayerHealth.Value);
            // The level 0 run in the next test shows the base deck is three stones and a dagger;
            // the two level additions follow it.
            Assert.Equal(new[] { "Stone", "Stone", "Stone", "Dagger", "Stone", "Dud" }, Deck());
            Assert.True(GameAssets.RelicManager.RelicEffectActive(RelicEffect.STR_ON_RELOAD));
            var offered = new List<Relic>();
            for (int i = 0; i < 3; i++) offered.Add(Offer(i).relic);
            // A set of three distinct relics has a count of 3, so this checks that no relic is
            // offered twice.
            Assert.Equal(3, new HashSet<Relic>(offered).Count);
            Assert.All(offered, r => Assert.Equal(RelicRarity.COMMON, r.globalRarity));

            // Clicking a choice only opens the confirmation panel with the relic's name; its
            // effect stays off until Confirm.
            Run("click RelicChoice1");
            Assert.Contains(offered[1].englishDisplayName, GameHost.Show("RelicConfirmationPanel/Details/NameText"));
            Assert.False(GameAssets.RelicManager.RelicEffectActive(offered[1].effect));
            // The 1.5 second wait lets the move to the map show up in the output.
            output = Run("click ConfirmButton", "wait 1.5");

            Assert.True(GameAssets.RelicManager.RelicEffectActive(offered[1].effect));
            Assert.Contains("scene ForestMap", output);
        }

        [Fact]
        public void SkippingTheOfferKeepsNoRelicAndStillGoesToTheMap()
        {
            StartRun(0);
            Relic[] offered = { Offer(0).relic, Offer(1).relic, Offer(2).relic };
            Assert.Equal(100f, GameAssets.PlayerMaxHealth.Value);
            Assert.Equal(new[] { "Stone", "Stone", "Stone", "Dagger" }, Deck());

            // The click on a choice after Skip is reported as unreachable instead of failing,
            // which shows the choices are gone.
            string output = Run("click SkipButton", "click RelicChoice0", "wait 1.5");

            Assert.Contains("not reachable: RelicChoice0", output);
            Assert.Contains("scene ForestMap", output);
            // None of the three offered effects is active, so skipping kept nothing.
            Assert.All(offered, r => Assert.False(GameAssets.RelicManager.RelicEffectActive(r.effect)));
        }
        [Fact]
        public void MapRollsTheNextNodeWalksInLoadsItsRoomAndAfterTheRoomTakesTheChosenChild()
        {
            StartRun(0);
            // The long wait lets the map load and walk into the first room, which the asserts then
            // find to be a battle.
            Run("click SkipButton", "wait 9");

            Assert.Equal("Battle", SceneManager.GetActiveScene().name);
            MapNode start = StaticGameData.currentNode;
            Assert.Equal("Forest_Start", start.name);
            Assert.Equal(MapDataType.EASY_BATTLE, start.MapDataType);
            // The battle data handed to the room is one of the easy battles.
            Assert.Contains((Data.MapDataBattle)StaticGameData.dataToLoad, GameAssets.EasyBattles);
            // Entering the room has already written a run save.
            Assert.True(SaveManager.Instance.HasRunSaveData());

            // After a shot the battle's wave has come; the battle is won, its rewards skipped, and the
            // navigation shot falls into a slot, which loads the map again; a click on a node that is
            // not next changes nothing.
            WaitForTheShot();
            // One shot brings on the battle's wave before the enemies are killed.
            Run("aim 6 -3", "press Confirm");
            WaitForTheShot();
            // Setting every enemy's health to 0 ends the battle without further shots.
            foreach (Battle.Enemies.Enemy enemy in Object.FindObjectOfType<Battle.EnemyManager>().Enemies) enemy.CurrentHealth = 0;
            WaitFor(() => GameHost.FindAny("BattleUpgradeCanvas").activeInHierarchy);
            Run("click SkipButton");
            // The loop allows up to five navigation shots and stops as soon as the scene is no
            // longer Battle.
            for (int shot = 0; shot < 5 && SceneManager.GetActiveScene().name == "Battle"; shot++)
            {
                // Waits for the scene to change or for a navigation ball to be in play; && binds
                // tighter than ||, so both navigation checks must hold together.
                WaitFor(() => SceneManager.GetActiveScene().name != "Battle" || Object.FindObjectOfType<BattleController>().IsNavigating()
                    && Object.FindObjectOfType<BattleController>().activePachinkoBall != null);
                // A shot that misses a slot leaves the scene on Battle, so the loop fires again.
                if (SceneManager.GetActiveScene().name == "Battle") Run("aim 6 -3", "press Confirm", "wait 4");
            }
            Assert.Equal("ForestMap", SceneManager.GetActiveScene().name);
            // The landed slot set the index; with two children, 1 - index is the other one, so an
            // index of 0 makes child 1 the other.
            MapNode chosen = start.ChildNodes[StaticGameData.chosenNextNodeIndex];
            MapNode other = start.ChildNodes[1 - StaticGameData.chosenNextNodeIndex];
            // Clicking the child that was not chosen must not move the player, so currentNode ends
            // as the chosen child.
            Run("wait 0.5", "click " + other.name, "wait 5");

            Assert.Equal(chosen, StaticGameData.currentNode);
            Assert.NotEqual("ForestMap", SceneManager.GetActiveScene().name);
            // Reads the map's entry straight from the run save, to check that it records the node
            // left and the child taken.
            var saved = (Map.MapControllerSaveData)ToolBox.Serialization.DataSerializer.Load<ToolBox.Serialization.SaveObjectData>(
                Map.MapControllerSaveData.MAP_CONTROLLER_SAVE_KEY, ToolBox.Serialization.DataSerializer.SaveType.RUN);
            Assert.Equal("Forest_Start", saved.PreviousNodeName);
            Assert.Equal(StaticGameData.chosenNextNodeIndex, saved.ChosenNextNodeIndex);
        }

        [Fact]
        public void AnUnknownNodeIsRolledIntoARoomWhenItComesNextAndContinueEntersThatSameRoom()
        {
            StartRun(0);
            Run("click SkipButton", "wait 9");
            // Setting the index and reloading the map scene walks to child 0 without playing the
            // battle.
            StaticGameData.chosenNextNodeIndex = 0;
            SceneManager.LoadScene(StaticGameData.activeMapScene);
            Run("wait 5");

            MapNode unknown = StaticGameData.currentNode;
            Assert.Equal("Forest_Left1", unknown.name);
            Assert.Equal(RoomType.UNKNOWN, unknown.RoomType);
            // By the time the node is current, its room has been rolled: MapData is set and the
            // type is no longer NONE.
            Assert.NotNull(unknown.MapData);
            Assert.NotEqual(MapDataType.NONE, unknown.MapDataType);
            // Keeps the scene and data names to compare against after Continue.
            string room = SceneManager.GetActiveScene().name, data = unknown.MapData.name;
            Assert.NotEqual("ForestMap", room);

            // The run quit in that room continues into it, not into a room rolled anew.
            RestartAndContinue();
            // After Continue, the map loads and walks back into the saved room.
            Run("wait 9");
            Assert.Equal("Forest_Left1", StaticGameData.currentNode.name);
            Assert.Equal(room, SceneManager.GetActiveScene().name);
            Assert.Equal(data, StaticGameData.dataToLoad.name);
        }
        /// <summary>
        /// A run at level 3 that took a relic, won its first battle (40 gold, 37 damage taken, a
        /// bramball added) and came back to the map heading right: the map saved it there.
        /// </summary>
        private Relic PlayUntilTheFirstReturnToTheMap()
        {
            // Level 3 stores a best of 2.
            StartRun(3);
            Relic chosen = Offer(0).relic;
            // Takes the first offer, then waits through the map into the first room.
            Run("click RelicChoice0", "click ConfirmButton", "wait 9");
            // Gold, health and the deck are changed directly, which gives the save values to
            // compare after Continue.
            Currency.CurrencyManager.Instance.AddGold(40);
            GameAssets.PlayerHealth.Subtract(37f);
            GameAssets.DeckManager.AddOrbToDeck(GameAssets.Orb("Bramball"));
            // Index 1 heads right; reloading the map scene is where the map saves the run.
            StaticGameData.chosenNextNodeIndex = 1;
            SceneManager.LoadScene(StaticGameData.activeMapScene);
            // Only 0.2 seconds, so the run is left on the map; the continue test later waits 9
            // seconds to reach the next room.
            Run("wait 0.2");
            return chosen;
        }

        /// <summary>A new start of the program, and Continue on the title screen.</summary>
        private string RestartAndContinue()
        {
            // A new boot, so only what the files hold carries over into the continued run.
            Host.Boot();
            return Run("click ContinueButton", "wait 1");
        }

        [Fact]
        public void ContinueRestoresTheMapPositionDeckRelicsHealthGoldAndLevel()
        {
            Relic chosen = PlayUntilTheFirstReturnToTheMap();
            List<string> deck = Deck();
            float health = GameAssets.PlayerHealth.Value, maxHealth = GameAssets.PlayerMaxHealth.Value;

            string output = RestartAndContinue();

            Assert.Contains("scene ForestMap", output);
            Assert.Equal(deck, Deck());
            Assert.Contains("Bramball", deck);
            Assert.True(GameAssets.RelicManager.RelicEffectActive(chosen.effect));
            Assert.True(GameAssets.RelicManager.RelicEffectActive(RelicEffect.STR_ON_RELOAD));
            // The health read before the restart is the maximum less the 37 subtracted.
            Assert.Equal(maxHealth - 37f, health);
            Assert.Equal(health, GameAssets.PlayerHealth.Value);
            Assert.Equal(maxHealth, GameAssets.PlayerMaxHealth.Value);
            // The expected 55 includes the 40 gold added in PlayUntilTheFirstReturnToTheMap.
            Assert.Equal(55, Currency.CurrencyManager.Instance.GoldAmount);
            // Level 3 is the stored best of 2 plus one, kept through the save.
            Assert.Equal(3, GameAssets.CruciballManager.currentCruciballLevel);
            // Waiting lets the map walk on to the right child, Forest_Right1, whose room is the
            // treasure scene.
            Run("wait 9");
            Assert.Equal("Forest_Right1", StaticGameData.currentNode.name);
            Assert.Equal("Treasure", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void ASaveNamingAnOrbNoLongerMadeContinuesWithTheRestOfTheDeck()
        {
            StartRun(0);
            // After the skip the map has loaded and the run save exists to be edited.
            Run("click SkipButton", "wait 1.5");
            string path = System.IO.Path.Combine(DataPath, "save_run.json");
            // Renames the dagger in the save, so the continued run names an orb that no prefab
            // matches.
            System.IO.File.WriteAllText(path, System.IO.File.ReadAllText(path).Replace("\"Dagger\"", "\"OldDagger\""));

            string output = RestartAndContinue();

            Assert.Contains("scene ForestMap", output);
            Assert.DoesNotContain("error Exception", output);
            // Only the three stones come back: the unknown name is dropped rather than raising an
            // error.
            Assert.Equal(new[] { "Stone", "Stone", "Stone" }, Deck());
            // Back on the map after the battle, the run is saved again without the missing orb.
            WaitForTheShot();
            StaticGameData.chosenNextNodeIndex = 0;
            SceneManager.LoadScene(StaticGameData.activeMapScene);
            Assert.DoesNotContain("error Exception", Run("wait 0.2"));
            // The rewritten save no longer holds the unknown name.
            Assert.DoesNotContain("OldDagger", System.IO.File.ReadAllText(path));
        }

        [Fact]
        public void ASaveOfTheOlderVersionIsMigratedAndContinues()
        {
            PlayUntilTheFirstReturnToTheMap();
            float health = GameAssets.PlayerHealth.Value;
            // Both save files lose their version field, so they read as the older format.
            foreach (string file in new[] { "save_base.json", "save_run.json" })
            {
                string path = System.IO.Path.Combine(DataPath, file);
                var root = (System.Text.Json.Nodes.JsonObject)System.Text.Json.Nodes.JsonNode.Parse(System.IO.File.ReadAllText(path));
                root.Remove("version");
                System.IO.File.WriteAllText(path, root.ToJsonString());
            }

            string output = RestartAndContinue();

            Assert.Contains("scene ForestMap", output);
            // Health comes through the migration unchanged.
            Assert.Equal(health, GameAssets.PlayerHealth.Value);
            // Continuing writes the version back into the run save.
            Assert.Contains("\"version\": \"1.1\"", System.IO.File.ReadAllText(System.IO.Path.Combine(DataPath, "save_run.json")));
        }

        [Fact]
        public void ContinueWithTheMapSaveMissingStartsTheMapFromTheTopAndEntersItsFirstRoom()
        {
            PlayUntilTheFirstReturnToTheMap();
            // Only the map controller's entry is removed; the rest of the run save stays.
            string path = System.IO.Path.Combine(DataPath, "save_run.json");
            var root = (System.Text.Json.Nodes.JsonObject)System.Text.Json.Nodes.JsonNode.Parse(System.IO.File.ReadAllText(path));
            ((System.Text.Json.Nodes.JsonObject)root["entries"]).Remove(Map.MapControllerSaveData.MAP_CONTROLLER_SAVE_KEY);
            System.IO.File.WriteAllText(path, root.ToJsonString());

            // A new start; the map loads to continue the run, as the title's Continue loads it.
            Host.Boot();
            GameAssets.LoadMapData.ContinueGame = true;
            SceneManager.LoadScene(HostScenes.ForestMap);
            Run("wait 9");

            // Without a saved position, the map starts at Forest_Start and walks into its battle.
            Assert.Equal("Battle", SceneManager.GetActiveScene().name);
            Assert.Equal("Forest_Start", StaticGameData.currentNode.name);
        }

        /// <summary>Each room ends choosing that child and loads the map again, which walks on.</summary>
        private void WalkOn(params int[] choices)
        {
            foreach (int choice in choices)
            {
                // Only a battle room waits here, for its orb to be armed, before the map is loaded
                // again.
                if (SceneManager.GetActiveScene().name == "Battle") WaitForTheShot();
                StaticGameData.chosenNextNodeIndex = choice;
                SceneManager.LoadScene(StaticGameData.activeMapScene);
                // Six seconds lets the map walk on and load the next room before the next choice.
                Run("wait 6");
            }
        }

        /// <summary>Until the battle's orb is armed and aimed, as the battle waits for the shot.</summary>
        private void WaitForTheShot() => WaitFor(Armed);

        /// <summary>
        /// The boss battle's enemies fall; the first act's boss opens the rewards, the win clip of
        /// the final node's battle plays for two seconds and calls the end-scene loader.
        /// </summary>
        private void WinTheBossBattle(bool final)
        {
            // Waits for the armed orb, so the enemies are in place before their health is set.
            WaitForTheShot();
            foreach (Battle.Enemies.Enemy enemy in Object.FindObjectOfType<Battle.EnemyManager>().Enemies) enemy.CurrentHealth = 0;
            // The final boss shows the win timeline; the first act's boss shows the reward canvas.
            WaitFor(() => GameHost.FindAny(final ? "WinTimeline" : "BattleUpgradeCanvas").activeInHierarchy);
            // 2.1 seconds covers the two-second clip.
            Run("wait 2.1");
        }

        [Fact]
        public void BeatingTheFirstBossHealsOffersThreeBossRelicsAndGoesToTheNextActWithTheRunKept()
        {
            StartRun(0);
            Run("click SkipButton", "wait 9");
            // Right four times and then left takes the run from Forest_Start to Forest_Boss.
            WalkOn(1, 1, 1, 1, 0);
            Assert.Equal("Forest_Boss", StaticGameData.currentNode.name);
            Assert.Equal("Battle", SceneManager.GetActiveScene().name);
            List<string> deck = Deck();
            int gold = Currency.CurrencyManager.Instance.GoldAmount;
            // Setting health to 30 makes the heal on the boss win visible.
            GameAssets.PlayerHealth.Set(30f);

            WinTheBossBattle(false);

            Assert.Equal(GameAssets.PlayerMaxHealth.Value, GameAssets.PlayerHealth.Value);
            // Skipping the rewards leads to the boss relic offer, whose choices are 1 to 3.
            Run("click SkipButton", "wait 1");
            var offered = new HashSet<Relic> { Offer(1).relic, Offer(2).relic, Offer(3).relic };
            Assert.Equal(3, offered.Count);
            Assert.All(offered, relic => Assert.Equal(RelicRarity.BOSS, relic.globalRarity));
            Relic taken = Offer(2).relic;
            // Taking a boss relic moves the run to the second act's map.
            Run("click RelicChoice2", "wait 0.5", "click ConfirmButton", "wait 2");
            Assert.Equal("CastleMap", SceneManager.GetActiveScene().name);
            Assert.Equal(2, Map.MapController.instance.Act);
            // Continue keeps the taken relic, and the deck and gold from before the boss.
            RestartAndContinue();
            Assert.True(GameAssets.RelicManager.RelicEffectActive(taken.effect));
            Run("wait 9");
            Assert.Equal("Castle_Start", StaticGameData.currentNode.name);
            Assert.Equal(deck, Deck());
            Assert.Equal(gold, Currency.CurrencyManager.Instance.GoldAmount);
        }

        [Fact]
        public void BeatingTheLastBossWinsTheRunRecordsUnlocksDeletesTheSaveAndTheSummaryGoesToTheMenu()
        {
            StartRun(0);
            Run("click SkipButton", "wait 9");
            // The relic and the orb added here are what the summary's unlock lists are checked
            // against.
            GameAssets.RelicManager.AddRelic(GameAssets.Relic(RelicEffect.MAX_HEALTH_SMALL));
            GameAssets.DeckManager.AddOrbToDeck(GameAssets.Orb("Bramball"));
            WalkOn(1, 1, 1, 1, 0);
            WinTheBossBattle(false);
            // Skips the boss rewards and the boss relic offer, then waits for the second act's map
            // to enter its first room.
            Run("click SkipButton", "wait 1", "click SkipButton", "wait 11");
            // Two left turns from Castle_Start reach Castle_Boss.
            WalkOn(0, 0);
            Assert.Equal("Castle_Boss", StaticGameData.currentNode.name);

            WinTheBossBattle(true);

            Assert.Equal("WinScene", SceneManager.GetActiveScene().name);
            Run("click ContinueButton");
            // Continue on the win screen has deleted the run save.
            Assert.False(SaveManager.Instance.HasRunSaveData());
            // A win at level 0 records 0 as the best level.
            Assert.Equal(0, PersistentPlayerData.Instance.CruciballLevels[Class.Peglin]);
            Assert.Contains(RelicEffect.MAX_HEALTH_MEDIUM, PersistentPlayerData.Instance.UnlockedRelics);
            // The run's first stone, dagger and bramball were unlocked; the stone is never offered, so not shown.
            var shown = new List<Sprite>();
            // Collects the sprite of every image in the orb list, hidden ones included, in order.
            foreach (UnityEngine.UI.Image image in GameHost.FindAny("OrbList").GetComponentsInChildren<UnityEngine.UI.Image>(true)) shown.Add(image.sprite);
            // Only the dagger's and bramball's sprites are shown, in that order.
            Assert.Equal(new[] { GameAssets.Orb("Dagger").GetComponent<PachinkoBall>().sprite, GameAssets.Orb("Bramball").GetComponent<PachinkoBall>().sprite }, shown);
            Assert.Equal(GameAssets.Relic(RelicEffect.MAX_HEALTH_MEDIUM).sprite,
                GameHost.FindAny("RelicList").GetComponentInChildren<UnityEngine.UI.Image>(true).sprite);

            Assert.Contains("scene MainMenu", Run("click MainMenuButton"));
        }

        [Fact]
        public void LosingLoadsTheLoseSceneAndEndsTheRun()
        {
            StartRun(0);
            Run("click SkipButton", "wait 9");

            // Down to its last 2 health, the player falls to the enemies' turn after a shot; the
            // game over clip plays for two seconds and calls the end-scene loader.
            WaitForTheShot();
            // 2 health is low enough that the enemies' turn after the shot ends the run.
            GameAssets.PlayerHealth.Set(2f);
            Run("aim -6 0", "press Confirm");
            WaitFor(() => GameHost.FindAny("GameOver").activeInHierarchy);
            Run("wait 2.1");

            Assert.Equal("LoseScene", SceneManager.GetActiveScene().name);

            // The loss deletes the run save.
            Assert.False(SaveManager.Instance.HasRunSaveData());
            // Compared with == so that Unity's overloaded equality also counts a destroyed map
            // controller as null.
            Assert.True(Map.MapController.instance == null);
            // Nothing was ever unlocked on this install: the summary is skipped for the menu.
            Assert.Contains("scene MainMenu", Run("click ContinueButton"));
        }
        [Fact]
        public void AfterTheChestAndTheShopTheShotIntoTheRightSlotTakesTheRightChild()
        {
            StartRun(0);
            Run("click SkipButton", "wait 9");
            // Child 1 of the start node is the treasure room.
            WalkOn(1);
            Assert.Equal("Treasure", SceneManager.GetActiveScene().name);
            // Opens the chest, takes a relic, then aims at 8,-6 and clicks the playfield to fire
            // the navigation shot.
            Run("wait 1", "click Chest", "wait 1", "click RelicChoice1", "click ConfirmButton", "wait 3", "aim 8 -6", "click PlayfieldMouseDetector", "wait 9");
            // The shot at 8,-6 lands in the right slot, so the index is 1.
            Assert.Equal(1, StaticGameData.chosenNextNodeIndex);
            Assert.Equal("Forest_Shop", StaticGameData.currentNode.name);
            Assert.Equal("ShopScenario", SceneManager.GetActiveScene().name);

            // Closes the shop and fires the same navigation shot again.
            Run("click CloseButton", "click ExitButton", "wait 3", "aim 8 -6", "click PlayfieldMouseDetector", "wait 9");

            Assert.Equal(1, StaticGameData.chosenNextNodeIndex);
            Assert.Equal("Forest_Right3", StaticGameData.currentNode.name);
            Assert.Equal("TextScenario", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void AtTheLevelThatToughensEnemiesTheFirstBattlesEnemiesHaveMoreHealth()
        {
            // Level 6 stores a best of 5.
            StartRun(6);
            Run("click SkipButton", "wait 9");
            WaitForTheShot();
            // Against the 30 HP slime of the battle opened on its own, 36 is a fifth more.
            Assert.Contains("Slime 36/36 HP", BattleReport.Lines);
            Assert.Contains("Archer 24/24 HP", BattleReport.Lines);
        }
    }
}
