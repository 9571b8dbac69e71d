// The rooms: treasure, shop, dialogue scenario and peg minigame, each built as its scene file holds
// it (blank art) and each ending in the navigation board (RoomParts).
using Battle;
using Battle.PegBehaviour;
using LORVENEX.Scenarios;
using Peglin;
using Peglin.PegMinigame;
using PeglinUI;
using PeglinUI.PostBattle;
using PeglinUI.ShopUI;
using PixelCrushers.DialogueSystem;
using Scenarios;
using Scenarios.Shop;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class HostScenes
    {
        /// <summary>
        /// The chest (click it, or press accept), the relic popup it opens, the skip button, and
        /// the navigation board below.
        /// </summary>
        private static void BuildTreasure()
        {
            // Builds the camera, input system, aim preview and info bar, and a debug deck when no
            // run has one. The chest room throws away the returned aim preview; only the minigame
            // passes it on.
            StartRoom();
            GameObject canvas = RoomParts.UiCanvas("TreasureCanvas");
            // This curtain is left untagged and disabled. The tagged "Curtain" that fades out as
            // the room starts is the last part added, at the end of this method, and covers the
            // whole canvas.
            Image navCurtain = RoomParts.Curtain(canvas, "NavCurtain", false);
            navCurtain.enabled = false;
            GameObject playfield = RoomParts.Playfield(canvas).gameObject;
            // Unlike the shop and scenario rooms, the chest room builds its navigation controller
            // active from the start. Its slot rows are still hidden until navigation begins. The
            // ball start is discarded because nothing here needs it.
            NavOnlyController nav = RoomParts.NavController(GameAssets.RelicManager, true, out _);
            GameObject pegs = BoardPegs();
            // The popup is the full post-battle canvas, built inactive under this room's canvas.
            // The lookup just below depends on Build naming the node "UpgradeButton" directly
            // under "Panel". If either name changes, Find returns null and the .gameObject call
            // throws.
            BattleUpgradeCanvas relicPopup = PostBattleCanvasBuilder.Build(canvas.transform, GameAssets.DeckManager,
                GameAssets.RelicManager, GameAssets.CruciballManager);
            // The chest sells no upgrade: only a battle's rewards offer it.
            relicPopup.transform.Find("Panel/UpgradeButton").gameObject.SetActive(false);

            GameObject chest = new GameObject("Chest");
            chest.transform.position = new Vector3(0f, 1f, 0f);
            chest.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite();
            chest.AddComponent<AudioSource>();
            // This controller has two states and one trigger parameter named "Open". "Closed"
            // loops every second, and "Open" plays once over half a second.
            RuntimeAnimatorController animations = new RuntimeAnimatorController();
            animations.AddState("Closed", new AnimationClip { length = 1f, isLooping = true });
            animations.AddState("Open", new AnimationClip { length = 0.5f });
            animations.AddParameter("Open", AnimatorControllerParameterType.Trigger);
            chest.AddComponent<Animator>().runtimeAnimatorController = animations;
            ChestScenarioController controller = chest.AddComponent<ChestScenarioController>();
            // The highlight child starts hidden and is handed to the controller as chestHighlight.
            GameObject highlight = chest.CreateChild("ChestHighlight");
            highlight.SetActive(false);
            GameObject clickText = RoomParts.Node(canvas, "ClickText");
            clickText.AddComponent<TextMeshProUGUI>().text = "Click the chest to open it";

            // The listener names "Skip" as a string, so it must match a method on
            // ChestScenarioController. Renaming that method needs the same change here.
            Image skip = RoomParts.Node(canvas, "SkipButton").AddComponent<Image>();
            skip.gameObject.AddComponent<Button>().onClick.AddPersistentListener(controller, "Skip");
            TextMeshProUGUI skipText = RoomParts.Text(skip.gameObject, "SkipText");
            skipText.gameObject.AddComponent<I2.Loc.Localize>();
            skipText.text = "Skip";

            // The controller owns the parts built above. BombContainer is a fresh empty root
            // object. The chest's sounds are empty clips that carry only a name.
            controller.relicManager = GameAssets.RelicManager;
            controller.chestHighlight = highlight;
            controller.BombContainer = new GameObject("BombContainer");
            controller.clickTextContainer = clickText;
            controller.relicGrantPopup = relicPopup;
            controller.navController = nav;
            controller.playfieldMouseDetection = playfield;
            controller.pegLayout = pegs;
            controller.navCurtain = navCurtain;
            controller.skipButton = skip;
            controller.chestOpenSound = new AudioClip { name = "ChestOpen" };
            controller.bonusChestSound = new AudioClip { name = "BonusChest" };
            // This is made after every other part of the canvas. It is the only tagged curtain in
            // this room.
            RoomParts.Curtain(canvas, "Curtain", true);
            HostParts.PersistentUI(GameAssets.Shared.RoomMusic);
        }

        /// <summary>
        /// The shelves of orbs and relics, the sliding panel with the remove-orb and exit buttons,
        /// the item preview, the deck view for removal, the confirmation panel, and the navigation
        /// board with the blocks that stand for the unsold items.
        /// </summary>
        private static void BuildShop()
        {
            StartRoom();
            GameObject canvas = RoomParts.UiCanvas("ShopCanvas");
            Image navCurtain = RoomParts.Curtain(canvas, "NavCurtain", false);
            PlayfieldMouseDetector playfield = RoomParts.Playfield(canvas);
            // The shop's navigation controller starts inactive, and the board appears only after
            // the shop closes.
            NavOnlyController nav = RoomParts.NavController(GameAssets.RelicManager, false, out _);
            GameObject pegs = BoardPegs();
            // The frame is instantiated and renamed. It goes to the ShopManager as
            // debugPegboardFrame.
            GameObject frame = Object.Instantiate(GameAssets.PegboardFrame);
            frame.name = "DebugPegboardFrame";

            // Block prefabs are assets, not scene objects. The remove-orb row sits at the origin
            // with a collider 2 units wide and 0.4 high. Orb blocks are offset 2 units vertically.
            SpawnBlocksToMatchShopItems blocks = pegs.AddComponent<SpawnBlocksToMatchShopItems>();
            blocks.orbPegBlockPrefab = Block("OrbPegBlock");
            blocks.relicPegBlockPrefab = Block("RelicPegBlock");
            blocks.removeOrbRow = pegs.CreateChild("RemoveOrbRow");
            blocks.removeOrbRow.transform.position = new Vector3(0f, 0f, 0f);
            blocks.removeOrbRow.AddComponent<BoxCollider2D>().size = new Vector2(2f, 0.4f);
            blocks.orbBlockYOffset = 2f;

            GameObject panel = RoomParts.Node(canvas, "ShopPanel");
            // The panel slides over 0.5 seconds. The shelves below are deliberately not its
            // children.
            ShopUIMove shopUI = panel.AddComponent<ShopUIMove>();
            shopUI.animationDuration = 0.5f;
            // The shelves stay out of the sliding panel: their items are set up while it is hidden.
            GameObject orbs = RoomParts.Node(canvas, "Orbs");
            // The orb shelf sits 2 units above the relic shelf. ShopShelf spaces each item 2 units
            // apart along x. So the first orb is at world x −5, the second at −3, and so on.
            orbs.transform.position = new Vector3(-5f, 3f, 0f);
            orbs.AddComponent<ShopShelf>().slotName = "OrbSlot";
            GameObject relics = RoomParts.Node(canvas, "Relics");
            relics.transform.position = new Vector3(-5f, 1f, 0f);
            relics.AddComponent<ShopShelf>().slotName = "RelicSlot";
            GameObject removeObject = RoomParts.Node(panel, "RemoveOrbButton");
            removeObject.AddComponent<Image>();
            Button removeButton = removeObject.AddComponent<Button>();
            RemoveOrbButton remove = removeObject.AddComponent<RemoveOrbButton>();
            // The RemoveOrbButton keeps the Button as its selectable. Its cost text is a child
            // label. A click calls "RequestRemoval" by name.
            remove.selectable = removeButton;
            remove.Set("_costText", RoomParts.Text(removeObject, "RemoveCost"));
            removeButton.onClick.AddPersistentListener(remove, "RequestRemoval");
            // The exit button's click can only be wired once ShopManager exists, so its listener
            // is added further down, after the manager.
            Button exit = RoomParts.Node(panel, "ExitButton").AddComponent<Button>();
            exit.gameObject.AddComponent<Image>();
            // Under controller input the exit takes the focus when nothing shown has it (as after a purchase).
            exit.gameObject.AddComponent<PeglinUI.ControllerSupport.EnsureButtonSelectable>();

            GameObject preview = RoomParts.Node(canvas, "ItemPreview");
            PreviewShopItem previewItem = preview.AddComponent<PreviewShopItem>();
            previewItem.spriteChild = preview.CreateChild("PreviewSprite").transform;
            previewItem.spriteChild.gameObject.AddComponent<SpriteRenderer>();

            // This panel confirms purchases. The deck view on the next line builds a second,
            // separate confirmation panel inside itself for removals.
            UpgradeConfirmationPanel confirmation = RoomParts.ConfirmationPanel(canvas, false);
            RoomParts.DeckButton(canvas, RoomParts.InventoryView(canvas, playfield.gameObject));
            // The same curtain object serves both as the scenario's curtain and as the manager's
            // fadeCurtain.
            Image curtain = RoomParts.Curtain(canvas, "Curtain", true);

            // One object carries both the scenario controller and the shop manager. The scenario
            // gets the panel's GameObject, while the manager gets its ShopUIMove component.
            GameObject managers = new GameObject("ShopManager");
            ShopScenarioController scenario = managers.AddComponent<ShopScenarioController>();
            scenario.curtain = curtain;
            scenario.shopUI = panel;
            ShopManager shop = managers.AddComponent<ShopManager>();
            shop.relicContainer = relics;
            shop.orbContainer = orbs;
            shop.fadeCurtain = curtain;
            shop.shopUI = shopUI;
            shop.pegLayout = pegs;
            shop.removeOrbButton = remove;
            shop.debugPegboardFrame = frame;
            shop.navController = nav;
            shop.navCurtain = navCurtain;
            shop.playfieldMouseDetector = playfield;
            shop.exitStoreButton = exit;
            shop.upgradeConfirmationPanel = confirmation;
            // Each shelf slot is spawned from this prefab. Its layout comes from ShopShelf on the
            // container it lands in.
            shop.purchasablePrefab = ShopItemPrefab();
            shop.relicManager = GameAssets.RelicManager;
            shop.deckManager = GameAssets.DeckManager;
            // The manager now exists, so the exit's click is wired to its "CloseStore" method by
            // name.
            exit.onClick.AddPersistentListener(shop, "CloseStore");
            ExtraParts.Shop(nav);
            RoomParts.Tooltips();
            HostParts.PersistentUI(GameAssets.Shared.RoomMusic);
        }

        /// <summary>
        /// The scenario's controller (its conversation from the map data, or the wanderer's when
        /// opened on its own), the dialogue text panel, the relic offer panel, the deck view, the
        /// health bar, the death handler with its game-over screen, and the navigation board.
        /// </summary>
        private static void BuildTextScenario()
        {
            StartRoom();
            GameObject canvas = RoomParts.UiCanvas("ScenarioCanvas");
            Image navCurtain = RoomParts.Curtain(canvas, "NavCurtain", false);
            PlayfieldMouseDetector playfield = RoomParts.Playfield(canvas);
            // The navigation ball start is kept here, unlike in the treasure and shop rooms.
            // Further down it becomes the scenario's navOrbSpawnTransform.
            NavOnlyController nav = RoomParts.NavController(GameAssets.RelicManager, false, out Transform navStart);

            // The dialogue text lives on its own canvas. Its CanvasGroup is fetched back with
            // GetComponent when the scenario is wired.
            GameObject textCanvas = RoomParts.UiCanvas("TextAnimatorCanvas");
            textCanvas.AddComponent<CanvasGroup>();
            GameObject mainText = RoomParts.Node(textCanvas, "MainText");
            mainText.AddComponent<TextMeshProUGUI>();
            mainText.AddComponent<Febucci.UI.TextAnimator>();
            mainText.AddComponent<Febucci.UI.TextAnimatorPlayer>();
            // The fix component is given the DialogueSystemEvents that is added to the same text
            // object in this same statement.
            mainText.AddComponent<JapaneseTextAnimatorFix>().dialogueSystemEvents = mainText.AddComponent<DialogueSystemEvents>();

            GameObject interactionsObject = RoomParts.Node(canvas, "ScenarioInteractions");
            // The interactions and their relic panel both start hidden. The confirmation panel
            // built under them stays unreachable while they are off.
            interactionsObject.SetActive(false);
            TextScenarioInteractions interactions = interactionsObject.AddComponent<TextScenarioInteractions>();
            GameObject relicPanel = RoomParts.Node(interactionsObject, "RelicPanel");
            relicPanel.SetActive(false);
            // The three choices sit at x = 3·(i−2), which gives −3, 0 and 3, all at height 2. Each
            // one is an INSPECT_RELIC option with its own icon.
            for (int i = 1; i <= 3; i++)
            {
                Button choice = RoomParts.Option(relicPanel, "RelicChoice" + i, UpgradeOption.UpgradeType.INSPECT_RELIC);
                choice.transform.position = new Vector3(3f * (i - 2), 2f, 0f);
                RoomParts.RelicIcon(choice.gameObject);
            }
            Button skipRelic = RoomParts.Option(interactionsObject, "SkipRelicButton", UpgradeOption.UpgradeType.SKIP);
            interactions.relicManager = GameAssets.RelicManager;
            interactions.mainText = mainText;
            interactions.relicPanel = relicPanel;
            interactions.skipRelicButton = skipRelic;
            // The orb list panel is an empty node.
            interactions.orbListPanel = RoomParts.Node(interactionsObject, "OrbListPanel");
            interactions.upgradeConfirmationPanel = RoomParts.ConfirmationPanel(interactionsObject, false);

            InventoryViewController inventory = RoomParts.InventoryView(canvas, playfield.gameObject);
            RoomParts.DeckButton(canvas, inventory);

            // The bar's fill and its hidden self-damage preview are wired into UpdateSlider by
            // field name. The health values come from the shared GameAssets objects.
            GameObject healthBar = RoomParts.Node(canvas, "PlayerHealthBar");
            UpdateSlider slider = healthBar.AddComponent<UpdateSlider>();
            slider.Set("_fill", RoomParts.Node(healthBar, "Fill").transform);
            GameObject damagePreview = healthBar.CreateChild("SelfDamagePreview");
            damagePreview.SetActive(false);
            slider.Set("_selfDamagePreview", damagePreview.transform);
            slider.Set("_selfDamagePreviewRenderer", damagePreview.AddComponent<SpriteRenderer>());
            PlayerScenarioHealthBar health = healthBar.AddComponent<PlayerScenarioHealthBar>();
            health.playerHealth = GameAssets.PlayerHealth;
            health.playerMaxHealth = GameAssets.PlayerMaxHealth;
            health.healthText = RoomParts.Text(healthBar, "HealthText");
            health._soInteractions = GameAssets.DialogueInteractions;

            // The game-over screen starts inactive. The death handler gets it as gameOverObject.
            GameObject gameOver = GameOverScreen(canvas);
            NonBattleDeathHandler death = new GameObject("NonBattleDeathHandler").AddComponent<NonBattleDeathHandler>();
            death._playerHealth = GameAssets.PlayerHealth;
            death.gameOverObject = gameOver;

            Image curtain = RoomParts.Curtain(canvas, "Curtain", true);
            GameObject go = new GameObject("DialogueSystemScenario");
            DialogueSystemScenario scenario = go.AddComponent<DialogueSystemScenario>();
            // The map data, frame, deck view, navigation parts, curtains, text canvas and
            // interactions built above all meet in this scenario component.
            scenario.debugMapData = GameAssets.Scenario;
            scenario.debugPegboardFrame = GameAssets.PegboardFrame;
            scenario.inventoryView = inventory;
            scenario.navController = nav.gameObject;
            scenario.playfieldMouseDetection = playfield.gameObject;
            scenario.navOrbSpawnTransform = navStart;
            scenario.fullCurtain = curtain;
            scenario.navCurtain = navCurtain;
            scenario.mainTextAnimatorCanvas = textCanvas.GetComponent<CanvasGroup>();
            scenario.textScenarioInteractions = interactions;
            scenario.relicManager = GameAssets.RelicManager;
            ExtraParts.TextScenario(canvas);
            HostParts.PersistentUI(GameAssets.Shared.RoomMusic);
        }

        /// <summary>
        /// The minigame's manager (its board, rewards and bouncers from the map data, or the orb
        /// minigame's when opened on its own), the slot prefab, the confirmation panel with its
        /// skip button, and the orb's start.
        /// </summary>
        private static void BuildPegMinigame()
        {
            // Only this room keeps the aim preview from StartRoom. It is handed to the manager
            // below.
            PredictionManager prediction = StartRoom();
            GameObject canvas = RoomParts.UiCanvas("MinigameCanvas");
            PlayfieldMouseDetector playfield = RoomParts.Playfield(canvas);
            // This is the only confirmation panel in these rooms built with its skip button.
            UpgradeConfirmationPanel confirmation = RoomParts.ConfirmationPanel(canvas, true);
            Image curtain = RoomParts.Curtain(canvas, "Curtain", true);
            // No navigation controller is built here. The minigame gets its own ball start at the
            // navigation board's starting position.
            GameObject start = new GameObject("BallStart");
            start.transform.position = GameAssets.NavigationBoard.BallStartingPosition;

            // The slot is an asset with a 1×1 trigger collider, an icon renderer wired by field
            // name, and a fade component.
            GameObject slot = GameObject.CreateAsset("DynamicSlot");
            BoxCollider2D box = slot.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(1f, 1f);
            DynamicSlotTrigger trigger = slot.AddComponent<DynamicSlotTrigger>();
            trigger.Set("_iconRenderer", slot.CreateChild("Icon").AddComponent<SpriteRenderer>());
            slot.AddComponent<FadeInOut>();

            GameObject go = new GameObject("PegMinigameManager");
            PegMinigameManager manager = go.AddComponent<PegMinigameManager>();
            // Every reference is set by private field name. A renamed field on PegMinigameManager
            // would break here.
            manager.Set("_mapDataDebug", GameAssets.OrbMinigame);
            manager.Set("_dynamicSlotPrefab", slot);
            manager.Set("_relicManager", GameAssets.RelicManager);
            manager.Set("_navigationOrb", GameAssets.NavigationOrb);
            manager.Set("_ballStartTransform", start.transform);
            manager.Set("_upgradeConfirmationPanel", confirmation);
            manager.Set("_fullCurtain", curtain);
            manager.Set("_predictionManager", prediction);
            manager.Set("_playfieldMouseDetection", playfield.gameObject);
            ExtraParts.PegMinigame(go);
            RoomParts.Tooltips();
            HostParts.PersistentUI(GameAssets.Shared.RoomMusic);
        }

        /// <summary>
        /// What every room has: the camera, the input system, the aim preview, the player's info
        /// bar, and, when the room is opened on its own with no run, the debug deck (as the editor
        /// leaves one).
        /// </summary>
        private static PredictionManager StartRoom()
        {
            // Each room calls this first, so every room gets these parts before anything of its
            // own.
            RoomParts.MainCamera();
            RoomParts.InputSystem();
            PredictionManager prediction = RoomParts.PredictionManager();
            RoomParts.PlayerInfo();
            // completeDeck is read statically. When it is null, meaning the room was opened
            // without a run, the Peglin class's debug deck is made.
            if (DeckManager.completeDeck == null)
            {
                GameAssets.DeckManager.SafeDebugInstantiateDeck(Peglin.ClassSystem.Class.Peglin);
            }
            return prediction;
        }

        /// <summary>The navigation board's pegs, placed in the scene.</summary>
        private static GameObject BoardPegs()
        {
            // Renaming removes the "(Clone)" suffix that Instantiate adds to the copy.
            GameObject pegs = Object.Instantiate(GameAssets.NavigationBoard.PegLayoutPrefab);
            pegs.name = "PegLayout";
            return pegs;
        }

        /// <summary>
        /// The block asset's width of 1 matches its collider's width. The collider is 0.4 high, the
        /// same height as the shop's remove-orb row.
        /// </summary>
        private static PegBlock Block(string name)
        {
            GameObject block = GameObject.CreateAsset(name);
            block.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite();
            block.AddComponent<BoxCollider2D>().size = new Vector2(1f, 0.4f);
            PegBlock pegBlock = block.AddComponent<PegBlock>();
            pegBlock.width = 1f;
            return pegBlock;
        }

        /// <summary>
        /// A shop slot: the item's picture, its price, the buy button (which shows the item's
        /// details and price to confirm), the grey-out while unaffordable and the sold-out overlay.
        /// </summary>
        private static GameObject ShopItemPrefab()
        {
            GameObject prefab = GameObject.CreateAsset("ShopItem");
            prefab.AddComponent<RectTransform>();
            // The pointer handler sits on the prefab root, beside the ShopItem.
            ShopItem item = prefab.AddComponent<ShopItem>();
            prefab.AddComponent<MouseOverDetectorPointerHandler>();
            item.itemBackground = RoomParts.Node(prefab, "ItemBackground");
            item.itemBackground.AddComponent<Image>();
            item.itemImage = RoomParts.Node(prefab, "ItemImage").AddComponent<Image>();
            // The grey-out is added disabled and turned on only while the item is unaffordable.
            // itemObject is the same object as the image.
            RoomParts.Grayscale(item.itemImage.gameObject);
            item.itemObject = item.itemImage.gameObject;
            item.button = RoomParts.Node(prefab, "BuyButton").AddComponent<Button>();
            ((RectTransform)item.button.transform).sizeDelta = new Vector2(1.5f, 1.5f);
            item.button.gameObject.AddComponent<Image>();
            item.button.gameObject.AddComponent<PeglinUI.UI.ButtonHandleHover>();
            item.button.gameObject.AddComponent<SelectionEventListener>();
            // A click calls "ShowUpgradeInformation" by name on the item, not a purchase method
            // directly.
            item.button.onClick.AddPersistentListener(item, "ShowUpgradeInformation");
            GameObject arrow = RoomParts.Node(item.button.gameObject, "SelectionArrow");
            arrow.AddComponent<ArrowSelection>().Set("_arrow", RoomParts.Node(arrow, "Arrow"));
            item.priceDisplay = RoomParts.Node(prefab, "PriceDisplay");
            item.goldText = RoomParts.Text(item.priceDisplay, "GoldText");
            // The sold-out overlay starts hidden. The purchase sound is an empty clip that carries
            // only a name.
            item.outOfStockOverlay = RoomParts.Node(prefab, "OutOfStock");
            item.outOfStockOverlay.SetActive(false);
            item.purchaseSfx = new AudioClip { name = "Purchase" };
            return prefab;
        }

        /// <summary>The game-over screen: its animation ends by loading the lose scene.</summary>
        private static GameObject GameOverScreen(GameObject canvas)
        {
            GameObject gameOver = RoomParts.Node(canvas, "GameOver");
            RoomParts.Text(gameOver, "GameOverText").text = "Game Over";
            RuntimeAnimatorController animations = new RuntimeAnimatorController();
            // The clip is 2 seconds long, with its event at the very end. Animation events call
            // methods on components of the animator's own object, so LoadEndScenes must stay on
            // this object to receive "LoadLoseScene".
            animations.AddState("GameOver", new AnimationClip
            {
                length = 2f,
                events = new[] { new AnimationEvent { time = 2f, functionName = "LoadLoseScene" } },
            });
            gameOver.AddComponent<Animator>().runtimeAnimatorController = animations;
            gameOver.AddComponent<LoadEndScenes>();
            // The screen stays off until the death handler shows it.
            gameOver.SetActive(false);
            return gameOver;
        }
    }

    /// <summary>
    /// A shop shelf as its layout group holds it: the items in a row, two units apart, each slot
    /// named for its place (OrbSlot1, OrbSlot2, ...), so that a command reaches each one.
    /// </summary>
    public class ShopShelf : MonoBehaviour
    {
        /// <summary>
        /// This is the prefix for each slot's name. For example, "OrbSlot" gives OrbSlot1,
        /// OrbSlot2, and so on.
        /// </summary>
        public string slotName;

        /// <summary>
        /// Layout runs every frame, after all Update calls. When an item is removed or added, the
        /// remaining ones are renamed and repacked on the next pass. With three children they are
        /// named 1 to 3 and placed at local x 0, 2 and 4.
        /// </summary>
        private void LateUpdate()
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform slot = transform.GetChild(i);
                slot.name = slotName + (i + 1);
                slot.localPosition = new Vector3(2f * i, 0f, 0f);
            }
        }
    }
}
