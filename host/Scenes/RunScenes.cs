// The run's scenes: the run start (GameInit and the relic choice), the two acts' maps (the map
// controller with its nodes and player, kept across scenes), and the end scenes (the run summary).
using System.Collections.Generic;
using Data;
using Map;
using Map.BackgroundScrollers;
using Peglin;
using PeglinUI;
using PeglinUI.ControllerSupport;
using PeglinUI.LoadoutManager;
using PeglinUI.PostBattle;
using PeglinUI.RunSummary;
using Saving;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Worldmap;

namespace Host
{
    public static partial class HostScenes
    {
        /// <summary>
        /// GameInit's scene: the persistent UI, and the canvas offering three relics (each a
        /// button), a skip button and the confirmation panel (add or back).
        /// </summary>
        private static void BuildRunStart()
        {
            RoomParts.MainCamera();
            RoomParts.InputSystem();
            HostParts.PersistentUI(GameAssets.Shared.ForestMusic);
            RunParts.PersistentUI();
            GameInit init = new GameObject("GameInit").AddComponent<GameInit>();

            GameObject canvas = new GameObject("ChooseRelicCanvas");
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<CanvasGroup>().alpha = 0f;
            canvas.AddComponent<GraphicRaycaster>();
            RunParts.Text(canvas, "Title", "Choose a relic");
            var icons = new RelicIcon[3];
            for (int i = 0; i < icons.Length; i++)
            {
                GameObject choice = canvas.CreateChild("RelicChoice" + i);
                // Under the pointer, its collider brings the relic's tooltip.
                choice.transform.position = new Vector3(3f * (i - 1), 2f, 0f);
                choice.AddComponent<BoxCollider2D>().size = Vector2.one;
                Image image = choice.AddComponent<Image>();
                choice.AddComponent<Button>().onClick.AddPersistentListener(init, "ChooseRelic", i);
                icons[i] = choice.AddComponent<RelicIcon>().Set("_image", image);
            }
            Button skip = RunParts.Button(canvas, "SkipButton", "Skip", init, "SkipRelic");
            // The controller's moves: along the choices and down to skip; the first choice takes the focus.
            Button[] choices = System.Array.ConvertAll(icons, icon => icon.GetComponent<Button>());
            for (int i = 0; i < choices.Length; i++)
                choices[i].navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnDown = skip,
                    selectOnLeft = i > 0 ? choices[i - 1] : null, selectOnRight = i + 1 < choices.Length ? choices[i + 1] : null };
            skip.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = choices[0] };
            choices[0].gameObject.AddComponent<EnsureButtonSelectable>();

            GameObject panelObject = canvas.CreateChild("RelicConfirmationPanel");
            panelObject.SetActive(false);
            UpgradeConfirmationPanel panel = panelObject.AddComponent<UpgradeConfirmationPanel>();
            Button confirm = RunParts.Button(panelObject, "ConfirmButton", "", init, "AddRelic");
            confirm.gameObject.AddComponent<UpgradeOption>();
            RunParts.Button(panelObject, "BackButton", "Back", panelObject, "SetActive", false).gameObject.AddComponent<MapButtonToInput>();
            panelObject.AddComponent<SetSelectedButton>()._objectToSet = confirm.gameObject;
            panel.Set("_orbImage", panelObject.CreateChild("RelicImage").AddComponent<Image>());
            panel.Set("_levelTextHolder", panelObject.CreateChild("LevelBadge").AddComponent<Image>());
            panel.Set("_confirmationButton", confirm.gameObject);
            panel.Set("_confirmationText", confirm.GetComponentInChildren<TextMeshProUGUI>(true));
            panel.Set("_upgradeDetailsManager", RunParts.Details(panelObject));

            init.playerHealth = GameAssets.PlayerHealth;
            init.maxPlayerHealth = GameAssets.PlayerMaxHealth;
            init.Set("_cruciballManager", GameAssets.CruciballManager);
            init.Set("_initialDeck", GameAssets.StartingDeck);
            init.Set("_deckManager", GameAssets.DeckManager);
            init.Set("_relicManager", GameAssets.RelicManager);
            init.Set("_chooseRelicCanvas", canvas);
            init.Set("_chooseRelicIcons", icons);
            init.Set("_upgradeConfirmationPanel", panel);
            init.Set("LoadData", GameAssets.LoadMapData);
        }

        /// <summary>
        /// The first act: a start battle, then an unknown room or a treasure, a battle or a shop, a
        /// minigame or a scenario, a battle or a treasure, and the boss, after which the castle
        /// (build index 12) follows. Each room of the first four rows leads on to two.
        /// </summary>
        private static void BuildForestMap()
        {
            var map = new RunParts.MapBuilder("Forest", 1, "Map/forest_name", 12, 2, GameAssets.Shared.ForestMusic);
            MapNode start = map.Node("Start", RoomType.BATTLE, 0f, 0f);
            MapNode left1 = map.Node("Left1", RoomType.UNKNOWN, -2f, -3f);
            MapNode right1 = map.Node("Right1", RoomType.TREASURE, 2f, -3f);
            MapNode left2 = map.Node("Left2", RoomType.BATTLE, -2f, -6f);
            MapNode shop = map.Node("Shop", RoomType.STORE, 2f, -6f);
            MapNode left3 = map.Node("Left3", RoomType.PEG_MINIGAME, -2f, -9f);
            MapNode right3 = map.Node("Right3", RoomType.SCENARIO, 2f, -9f);
            MapNode left4 = map.Node("Left4", RoomType.BATTLE, -2f, -12f);
            MapNode right4 = map.Node("Right4", RoomType.TREASURE, 2f, -12f);
            MapNode boss = map.Boss("Boss", -15f);
            map.Link(start, left1, right1);
            map.Link(left1, left2, shop);
            map.Link(right1, left2, shop);
            map.Link(left2, left3, right3);
            map.Link(shop, left3, right3);
            map.Link(left3, left4, right4);
            map.Link(right3, left4, right4);
            map.Link(left4, boss);
            map.Link(right4, boss);
            map.Finish(start);
        }

        /// <summary>
        /// The second and last act: a battle, a treasure or a shop (then the demon wall), and the boss, after which the
        /// final win (build index 8) follows. The castle's windows follow the time of day, one
        /// stretch of backgrounds after another.
        /// </summary>
        private static void BuildCastleMap()
        {
            var map = new RunParts.MapBuilder("Castle", 2, "Map/castle_name", 8, 3, GameAssets.Shared.CastleMusic);
            MapNode start = map.Node("Start", RoomType.BATTLE, 0f, 0f);
            MapNode left = map.Node("Left", RoomType.TREASURE, -2f, -3f);
            MapNode right = map.Node("Right", RoomType.STORE, 2f, -3f);
            MapNode boss = map.Boss("Boss", -6f);
            // Past the shop, the demon wall bars the way.
            MapNode wall = map.Node("Wall", RoomType.MINI_BOSS, 2f, -4.5f);
            wall.potentialMapData = new MapData[] { GameAssets.DemonWallBattle };
            map.Link(start, left, right);
            map.Link(left, boss);
            map.Link(right, wall);
            map.Link(wall, boss);
            map.Finish(start);

            CastleTimeOfDayManager timeOfDay = new GameObject("CastleTimeOfDay").AddComponent<CastleTimeOfDayManager>();
            timeOfDay.flatWindowDaySprite = timeOfDay.angledWindowDaySprite = GameAssets.BlankSprite();
            timeOfDay.flatWindowEveningSprite = timeOfDay.angledWindowEveningSprite = GameAssets.BlankSprite();
            timeOfDay.flatWindowNightSprite = timeOfDay.angledWindowNightSprite = GameAssets.BlankSprite();
            timeOfDay.flatWindowRenderers = new[] { timeOfDay.gameObject.CreateChild("FlatWindow").AddComponent<SpriteRenderer>() };
            timeOfDay.angledWindowRenderers = new[] { timeOfDay.gameObject.CreateChild("AngledWindow").AddComponent<SpriteRenderer>() };
            timeOfDay.naturalLight = timeOfDay.gameObject.CreateChild("NaturalLight");
            timeOfDay.shadowRenderer = timeOfDay.gameObject.CreateChild("Shadow").AddComponent<SpriteRenderer>();
            timeOfDay.lightRenderer = timeOfDay.gameObject.CreateChild("Light").AddComponent<SpriteRenderer>();
            timeOfDay.shadowDayTint = timeOfDay.lightDayTint = Color.white;
            timeOfDay.shadowEveningTint = timeOfDay.lightEveningTint = new Color(1f, 0.6f, 0.4f);
            timeOfDay.shadowNightTint = timeOfDay.lightNightTint = new Color(0.2f, 0.2f, 0.5f);
        }

        /// <summary>The boss of the last act is beaten: the run is won.</summary>
        private static void BuildWinScene() => RunParts.EndScene("You won the run!", GameAssets.Shared.VictoryJingle);

        private static void BuildLoseScene() => RunParts.EndScene("You have been defeated.", GameAssets.Shared.GameOverMusic);

        /// <summary>A win reached without the last act's scene index (a boss beaten from a scenario).</summary>
        private static void BuildFinalWinScene() => RunParts.EndScene("Cruciball complete!", GameAssets.Shared.VictoryJingle);
    }

    /// <summary>The parts that the run's scenes share, built as their scene files hold them.</summary>
    internal static class RunParts
    {
        /// <summary>The full-screen fade image that the code finds by its tag, clear to begin with.</summary>
        public static Image Curtain(GameObject canvas)
        {
            GameObject go = canvas.CreateChild("Curtain");
            go.tag = "Curtain";
            Image image = go.AddComponent<Image>();
            image.color = new Color(0f, 0f, 0f, 0f);
            return image;
        }

        /// <summary>The run's top bar: gold, the floor and map name, the cruciball level, health.</summary>
        public static PlayerInfoUI PersistentUI()
        {
            GameObject go = new GameObject("PersistentUI") { tag = "PersistentUI" };
            go.AddComponent<Canvas>();
            go.AddComponent<CanvasGroup>();
            go.SetActive(false);
            PlayerInfoUI info = go.AddComponent<PlayerInfoUI>();
            info.goldText = Text(go, "GoldText", "0");
            info.floorText = Text(go, "FloorText", "");
            info.cruciballText = Text(go, "CruciballText", "");
            info.mapTitle = go.CreateChild("MapTitle");
            info.mapTitle.SetActive(false);
            info.mapTitleText = Text(info.mapTitle, "MapTitleText", "");
            info.goldChangeText = Text(go, "GoldChangeText", "");
            info.goldChangeText.gameObject.SetActive(false);
            GameObject bar = go.CreateChild("HealthBar");
            bar.AddComponent<UpdateSlider>().Set("_fill", bar.CreateChild("Fill").transform);
            PlayerScenarioHealthBar health = bar.AddComponent<PlayerScenarioHealthBar>();
            health.playerHealth = GameAssets.PlayerHealth;
            health.playerMaxHealth = GameAssets.PlayerMaxHealth;
            health.healthText = Text(bar, "HealthText", "");
            go.SetActive(true);
            return info;
        }

        public static TextMeshProUGUI Text(GameObject parent, string name, string text)
        {
            TextMeshProUGUI tmp = parent.CreateChild(name).AddComponent<TextMeshProUGUI>();
            tmp.text = text;
            return tmp;
        }

        /// <summary>A button with its label, calling the method on the target (with the argument, if any).</summary>
        public static Button Button(GameObject parent, string name, string label, Object target, string method, object argument = null)
        {
            GameObject go = parent.CreateChild(name);
            go.AddComponent<Image>();
            Button button = go.AddComponent<Button>();
            if (argument == null) button.onClick.AddPersistentListener(target, method);
            else button.onClick.AddPersistentListener(target, method, argument);
            Text(go, "Label", label);
            return button;
        }

        /// <summary>The texts of a confirmation panel: name, description and the damage rows.</summary>
        public static UpgradeDetailsManager Details(GameObject parent)
        {
            GameObject go = parent.CreateChild("Details");
            UpgradeDetailsManager details = go.AddComponent<UpgradeDetailsManager>();
            details.Set("_nameText", Text(go, "NameText", ""));
            details.Set("_descriptionText", Text(go, "DescriptionText", ""));
            GameObject damage = go.CreateChild("DamageDetails");
            details.Set("_damageDetails", damage);
            details.Set("_damageText", Text(damage, "DamageText", ""));
            details.Set("_critDamageText", Text(damage, "CritDamageText", ""));
            return details;
        }

        /// <summary>
        /// An end scene: its title and Continue, the fade curtain, the run save deleted and the map
        /// controller let go; Continue opens the run summary (the orbs and relics newly unlocked, and
        /// the way back to the menu), which goes straight to the menu when there is nothing to show.
        /// </summary>
        public static void EndScene(string title, AudioClip track)
        {
            RoomParts.MainCamera();
            RoomParts.InputSystem();
            HostParts.PersistentUI(track);
            GameObject canvas = new GameObject("EndCanvas");
            canvas.AddComponent<Canvas>();
            Text(canvas, "Title", title);
            Curtain(canvas).gameObject.AddComponent<FadeCurtain>();
            new GameObject("DeleteSave").AddComponent<DeleteSaveOnStart>();
            new GameObject("DestroyMapController").AddComponent<DestroyMapController>();

            GameObject summaryObject = canvas.CreateChild("RunSummary");
            summaryObject.SetActive(false);
            RunSummary summary = summaryObject.AddComponent<RunSummary>();
            summary.deckManager = GameAssets.DeckManager;
            summary.relicManager = GameAssets.RelicManager;
            summary.orbList = summaryObject.CreateChild("OrbList").transform;
            summary.relicList = summaryObject.CreateChild("RelicList").transform;
            summary.orbsCarousel = Carousel(summaryObject, "OrbsCarousel");
            summary.relicsCarousel = Carousel(summaryObject, "RelicsCarousel");
            summary.continueButton = Button(summaryObject, "MainMenuButton", "Main menu", summary, "LoadMainMenu").gameObject;
            summary.newClassUnlockedInfo = Text(summaryObject, "NewClassUnlocked", "New class unlocked!").gameObject;
            summary.orbCapsulePrefab = Capsule("OrbCapsule");
            summary.relicCapsulePrefab = Capsule("RelicCapsule");
            Button(canvas, "ContinueButton", "Continue", summaryObject, "SetActive", true).gameObject.AddComponent<EnsureButtonSelectable>();
        }

        private static ImageCarousel Carousel(GameObject parent, string name)
        {
            GameObject go = parent.CreateChild(name);
            go.SetActive(false);
            ImageCarousel carousel = go.AddComponent<ImageCarousel>();
            // The carousel adds its own arrow listeners when it is enabled.
            carousel.upArrow = Button(go, "UpArrow", "^", null, null);
            carousel.downArrow = Button(go, "DownArrow", "v", null, null);
            go.SetActive(true);
            return carousel;
        }

        /// <summary>One unlock shown in the summary: its icon (with its name, as the tooltip would show).</summary>
        private static GameObject Capsule(string name)
        {
            GameObject capsule = GameObject.CreateAsset(name);
            GameObject icon = capsule.CreateChild("Icon");
            LoadoutIcon loadoutIcon = icon.AddComponent<LoadoutIcon>();
            loadoutIcon.Set("_iconImage", icon.AddComponent<Image>());
            loadoutIcon.Set("_amountText", Text(icon, "Amount", ""));
            return capsule;
        }

        /// <summary>
        /// Builds a map scene: the camera (starting over the boss), the curtain, the top bar, the deck
        /// button and its deck view, and the map controller that outlives scene loads, whose first child holds the player and the nodes.
        /// </summary>
        public class MapBuilder
        {
            private readonly string _prefix;
            private readonly GameObject _controllerObject;
            private readonly GameObject _map;
            private readonly MapController _controller;
            private readonly List<MapNode> _nodes = new List<MapNode>();
            private MapNode _boss;

            public MapBuilder(string prefix, int act, string nameKey, int sceneIndexAfterBoss, int backgrounds, AudioClip track)
            {
                _prefix = prefix;
                RoomParts.InputSystem();
                HostParts.MapParts(track);
                GameObject canvas = new GameObject("MapCanvas");
                canvas.AddComponent<Canvas>();
                Curtain(canvas);
                PersistentUI();
                RoomParts.DeckButton(canvas, RoomParts.InventoryView(canvas, null));

                _controllerObject = new GameObject("MapController");
                _map = _controllerObject.CreateChild("Map");
                GameObject player = _map.CreateChild("Player");
                player.tag = "Player";
                player.transform.position = new Vector3(0f, 2f, 0f);
                player.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite();
                player.AddComponent<Animator>();
                ExtraParts.Map(_controllerObject, player);

                _controller = _controllerObject.AddComponent<MapController>();
                _controller.Act = act;
                _controller.mapNameLocKey = nameKey;
                _controller.nextSceneIndexAfterBoss = sceneIndexAfterBoss;
                _controller.initialCameraPanTime = 2f;
                _controller.walkCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
                _controller.minTreasureNodes = 1;
                _controller.minShopNodes = 1;
                _controller.minEliteNodes = 0;
                var backgroundData = new BackgroundData[backgrounds];
                for (int i = 0; i < backgrounds; i++)
                    backgroundData[i] = new BackgroundData { lengthOfRooms = 2, Background = GameAssets.RoomBackground, BouncerPrefab = GameAssets.OrbMinigame.bouncerPrefab };
                _controller.backgroundData = backgroundData;
                _controller.battlePegboardFrame = new[] { GameAssets.BattleFrame };
                _controller.scenarioPegboardFrame = new[] { GameAssets.PegboardFrame };
                _controller.pegMinigamePegboardFrame = new[] { GameAssets.PegboardFrame };
                _controller.Set("_cruciballManager", GameAssets.CruciballManager);
                _controller.Set("_deckManager", GameAssets.DeckManager);
                _controller.Set("_relicManager", GameAssets.RelicManager);
                _controller.Set("_treasureMapData", GameAssets.Treasure);
                _controller.Set("_shopMapData", GameAssets.Shop);
                _controller.Set("_loadMapData", GameAssets.LoadMapData);
                _controller.Set("_playerHealth", GameAssets.PlayerHealth);
                _controller.Set("_playerMaxHealth", GameAssets.PlayerMaxHealth);
                _controller.Set("_potentialEasyBattles", new List<MapDataBattle>(GameAssets.EasyBattles));
                _controller.Set("_potentialRandomBattles", new List<MapDataBattle>(GameAssets.RandomBattles));
                _controller.Set("_potentialEliteBattles", new List<MapDataBattle>(GameAssets.EliteBattles));
                _controller.Set("_potentialRandomScenarios", new List<Data.Scenarios.MapDataScenario> { GameAssets.Scenario });
                _controller.Set("_visitedScenarios", new List<Data.Scenarios.MapDataScenario>());
                _controller.Set("_potentialPegMinigameScenarios", new List<MapDataPegMinigame> { GameAssets.OrbMinigame, GameAssets.RelicMinigame });
                ScenarioBossFightData bossFights = _controllerObject.AddComponent<ScenarioBossFightData>();
                bossFights.availableBossFights = new List<MapDataBattle>(GameAssets.BossBattles);
            }

            /// <summary>A node (named prefix_name, as saves find it) of that room type, with its icon.</summary>
            public MapNode Node(string name, RoomType type, float x, float y)
            {
                GameObject go = _map.CreateChild(_prefix + "_" + name);
                go.transform.position = new Vector3(x, y, 0f);
                go.AddComponent<SpriteRenderer>();
                MapNode node = go.AddComponent<MapNode>();
                node.RoomType = type;
                var icons = new Sprite[9];
                for (int i = 0; i < icons.Length; i++)
                {
                    icons[i] = GameAssets.BlankSprite();
                    icons[i].name = (RoomType)i + " icon";
                }
                node.Set("_roomIcons", icons);
                node.GenerateIcon();
                ExtraParts.Node(node);
                _nodes.Add(node);
                return node;
            }

            /// <summary>The act's last node: the boss battle; the run's final node when the final win (build index 8) follows.</summary>
            public MapNode Boss(string name, float y)
            {
                _boss = Node(name, RoomType.BOSS, 0f, y);
                _boss.isFinalNode = _controller.nextSceneIndexAfterBoss == 8;
                _boss.isFixedNode = true;
                _boss.canBeMiniboss = false;
                _boss.potentialMapData = GameAssets.BossBattles.ToArray();
                return _boss;
            }

            /// <summary>The node's children, left to right, each with the line drawn to it.</summary>
            public void Link(MapNode parent, params MapNode[] children)
            {
                parent.ChildNodes = children;
                var lines = new LineRenderer[children.Length];
                for (int i = 0; i < children.Length; i++)
                    lines[i] = parent.gameObject.CreateChild("LineTo" + children[i].gameObject.name).AddComponent<LineRenderer>();
                parent.Set("_childLines", lines);
            }

            public void Finish(MapNode root)
            {
                root.canBeMiniboss = false;
                _controller.rootNode = root;
                CameraFollowPoint follow = _controllerObject.AddComponent<CameraFollowPoint>();
                follow.Set("_targetTransform", _map.transform.Find("Player"));
                follow.Set("_bossIconTransform", _boss.transform);
                RoomParts.MainCamera(_boss.transform.position);
            }
        }
    }
}
