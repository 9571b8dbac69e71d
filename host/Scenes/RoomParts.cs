// The parts that the rooms' scene files share (blank art): the camera, the curtains, the input
// system, the aim preview, the navigation board that ends each room, the orb and relic
// confirmation panel, the deck view and the tooltips.
using Battle;
using Coffee.UIEffects;
using PeglinUI;
using PeglinUI.ControllerSupport;
using PeglinUI.PostBattle;
using PeglinUI.UI;
using Relics;
using Rewired.Integration.UnityUI;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class RoomParts
    {
        /// <summary>The main camera, looking at the position from in front of the board.</summary>
        public static Camera MainCamera(Vector3 position = default)
        {
            GameObject go = new GameObject("Main Camera") { tag = "MainCamera" };
            go.transform.position = position + new Vector3(0f, 0f, -10f);
            return go.AddComponent<Camera>();
        }

        public static GameObject UiCanvas(string name)
        {
            GameObject go = new GameObject(name);
            go.AddComponent<Canvas>();
            go.AddComponent<GraphicRaycaster>();
            return go;
        }

        /// <summary>A child with a rect, in the same scene or asset as its parent.</summary>
        public static GameObject Node(GameObject parent, string name)
        {
            GameObject child = parent.CreateChild(name);
            child.AddComponent<RectTransform>();
            return child;
        }

        public static TextMeshProUGUI Text(GameObject parent, string name, string text = "")
        {
            TextMeshProUGUI label = Node(parent, name).AddComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        /// <summary>A full-screen image, opaque: the room fades it out as it starts.</summary>
        public static Image Curtain(GameObject canvas, string name, bool tagged)
        {
            Image image = Node(canvas, name).AddComponent<Image>();
            image.color = Color.black;
            if (tagged)
            {
                image.gameObject.tag = "Curtain";
            }
            return image;
        }

        /// <summary>The object tagged InputSystem: the event system and its controller hook-up.</summary>
        public static RewiredEventSystem InputSystem(string name = "Rewired Event System")
        {
            GameObject go = new GameObject(name) { tag = "InputSystem" };
            RewiredEventSystem events = go.AddComponent<RewiredEventSystem>();
            go.AddComponent<ControllerMenuHookup>();
            return events;
        }

        /// <summary>The aim preview: its line and its bounce marker.</summary>
        public static PredictionManager PredictionManager()
        {
            GameObject go = new GameObject("PredictionManager");
            go.AddComponent<LineRenderer>();
            PredictionManager prediction = go.AddComponent<PredictionManager>();
            GameObject marker = GameObject.CreateAsset("BounceIndicator");
            marker.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite();
            prediction.Set("BounceIndicatorPrefab", marker);
            return prediction;
        }

        /// <summary>The playfield's pointer area (a full-screen UI image), off until the room arms its shot.</summary>
        public static PlayfieldMouseDetector Playfield(GameObject canvas)
        {
            GameObject go = Node(canvas, "PlayfieldMouseDetector");
            go.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
            PlayfieldMouseDetector detector = go.AddComponent<PlayfieldMouseDetector>();
            go.SetActive(false);
            return detector;
        }

        /// <summary>
        /// The navigation board's controller: where the navigation orb starts, and the slots at the
        /// bottom, two a side (left 0 and 1, right 3 and 4), hidden until navigation begins.
        /// </summary>
        public static NavOnlyController NavController(RelicManager relicManager, bool active, out Transform ballStart)
        {
            GameObject go = new GameObject("NavController");
            go.SetActive(active);
            NavOnlyController nav = go.AddComponent<NavOnlyController>();
            GameObject start = new GameObject("BallStart");
            start.transform.position = GameAssets.NavigationBoard.BallStartingPosition;
            nav.Set("_relicManager", relicManager);
            nav.Set("_navigationOrb", GameAssets.NavigationOrb);
            nav.Set("_ballStartTransform", start.transform);
            ballStart = start.transform;
            nav.Set("_leftSlotManager", Slots(go, "LeftSlots", -6f, 0, 1));
            nav.Set("_rightSlotManager", Slots(go, "RightSlots", 2f, 3, 4));
            return nav;
        }

        private static SlotManager Slots(GameObject parent, string name, float firstX, params int[] indexes)
        {
            GameObject go = parent.CreateChild(name);
            SlotManager manager = go.AddComponent<SlotManager>();
            for (int i = 0; i < indexes.Length; i++)
            {
                GameObject slot = go.CreateChild("Slot" + indexes[i]);
                slot.transform.position = new Vector3(firstX + 4f * i, GameAssets.SlotY, 0f);
                slot.AddComponent<BoxCollider2D>().size = new Vector2(4f, 1f);
                slot.GetComponent<BoxCollider2D>().isTrigger = true;
                SlotTrigger trigger = slot.AddComponent<SlotTrigger>();
                trigger.index = indexes[i];
                trigger.icon = slot.CreateChild("Icon").AddComponent<SpriteRenderer>();
            }
            go.SetActive(false);
            return manager;
        }

        /// <summary>
        /// The orb or relic view with its details and the confirm button, whose option type the
        /// panel rewrites for what it shows, and a close button; a skip button when asked for.
        /// </summary>
        public static UpgradeConfirmationPanel ConfirmationPanel(GameObject parent, bool withSkip, string name = "UpgradeConfirmationPanel")
        {
            GameObject go = Node(parent, name);
            go.SetActive(false);
            UpgradeConfirmationPanel panel = go.AddComponent<UpgradeConfirmationPanel>();
            SubMenuControllerConnection connection = go.AddComponent<SubMenuControllerConnection>();
            UIControlsSelf controlsSelf = go.AddComponent<UIControlsSelf>();

            Image orbImage = Node(go, "OrbImage").AddComponent<Image>();
            Image levelBadge = Node(go, "LevelBadge").AddComponent<Image>();
            Button confirm = Option(go, "ConfirmButton", UpgradeOption.UpgradeType.UPGRADE_CONFIRMED);
            TextMeshProUGUI confirmText = Text(confirm.gameObject, "ConfirmText");
            CostText(confirm.gameObject);
            Button close = Node(go, "CloseButton").AddComponent<Button>();
            close.onClick.AddPersistentListener(controlsSelf, "Close");
            if (withSkip)
            {
                // Beside the confirm button, for the controller's moves.
                Option(go, "SkipButton", UpgradeOption.UpgradeType.SKIP).transform.localPosition = new Vector3(3f, 0f, 0f);
            }

            GameObject detailsObject = Node(go, "Details");
            UpgradeDetailsManager details = detailsObject.AddComponent<UpgradeDetailsManager>();
            GameObject damage = Node(detailsObject, "DetailsDamage");
            details.Set("_nameText", Text(detailsObject, "DetailsName"));
            details.Set("_descriptionText", Text(detailsObject, "DetailsDescription"));
            details.Set("_damageDetails", damage);
            details.Set("_damageText", Text(damage, "DetailsDamageText"));
            details.Set("_critDamageText", Text(damage, "DetailsCritText"));

            panel.Set("_orbImage", orbImage);
            panel.Set("_levelTextHolder", levelBadge);
            panel.Set("_confirmationButton", confirm.gameObject);
            panel.Set("_confirmationText", confirmText);
            panel.Set("_upgradeDetailsManager", details);
            connection.Set("_firstSelected", confirm.gameObject);
            return panel;
        }

        /// <summary>
        /// A button (under parent, or parent itself when no name is given) that raises its option
        /// type when clicked, or none.
        /// </summary>
        public static Button Option(GameObject parent, string name, UpgradeOption.UpgradeType? type)
        {
            GameObject go = name != null ? Node(parent, name) : parent;
            go.AddComponent<Image>();
            Button button = go.AddComponent<Button>();
            go.AddComponent<UIButtonClickEventDispatcher>();
            go.AddComponent<ButtonHandleHover>();
            if (type.HasValue)
            {
                go.AddComponent<UpgradeOption>().upgradeType = type.Value;
            }
            return button;
        }

        /// <summary>An offered relic's icon: it shows the relic's tooltip while the pointer is over it.</summary>
        public static GameObject RelicIcon(GameObject choice)
        {
            GameObject icon = Node(choice, "RelicIcon");
            icon.AddComponent<Image>();
            icon.AddComponent<RelicIcon>();
            icon.AddComponent<BoxCollider2D>().size = Vector2.one;
            return icon;
        }

        /// <summary>A price: "Cost" is the part hidden at a price of zero, "CostText" the number.</summary>
        public static void CostText(GameObject parent)
        {
            GameObject costText = Text(Node(parent, "Cost"), "CostText").gameObject;
            costText.AddComponent<Currency.SimpleCostText>();
        }

        /// <summary>
        /// The deck view (hidden): the grid of the deck's orbs, the confirmation panel and the back
        /// button that closes it without a choice.
        /// </summary>
        public static InventoryViewController InventoryView(GameObject canvas, GameObject playfield)
        {
            GameObject go = Node(canvas, "InventoryView");
            InventoryViewController view = go.AddComponent<InventoryViewController>();
            GameObject main = Node(go, "InventoryPanel");
            main.SetActive(false);
            InventoryGridPopulator grid = Node(main, "InventoryGrid").AddComponent<InventoryGridPopulator>();
            grid.deckManager = GameAssets.DeckManager;
            grid.relicManager = GameAssets.RelicManager;
            grid.cruciballManager = GameAssets.CruciballManager;
            grid.upgradeOptionPrefab = PostBattleCanvasBuilder.OrbOptionPrefab("InventoryOrb", false);
            Button back = Node(main, "BackButton").AddComponent<Button>();
            back.gameObject.AddComponent<Image>();
            back.onClick.AddPersistentListener(view, "HideInventory");

            view.deckManager = GameAssets.DeckManager;
            view.Set("_mainContainer", main);
            view.inventoryGridPopulator = grid;
            view.upgradeConfirmationPanel = ConfirmationPanel(go, false);
            view.backButton = back;
            view.playfieldMouseDetector = playfield;
            return view;
        }

        /// <summary>The tooltips' canvas (kept across scenes once made) with its orb, relic and status effect tooltips.</summary>
        public static void Tooltips()
        {
            GameObject go = new GameObject("TooltipCanvas");
            go.AddComponent<RectTransform>().sizeDelta = new Vector2(20f, 12f);
            go.AddComponent<Canvas>();
            TooltipManager manager = go.AddComponent<TooltipManager>();
            manager.Set("_tooltipPrefab", GameAssets.TooltipPrefabs[0]);
            manager.Set("_tooltipRelicPrefab", GameAssets.TooltipPrefabs[1]);
            manager.Set("_tooltipStatusEffectsPrefab", GameAssets.TooltipPrefabs[2]);
        }

        /// <summary>
        /// The player's info bar: the gold (a change floats beside it, then is counted in), the
        /// floor and the map's title.
        /// </summary>
        public static void PlayerInfo()
        {
            GameObject go = UiCanvas("PlayerInfoCanvas");
            PlayerInfoUI info = go.AddComponent<PlayerInfoUI>();
            info.goldText = Text(go, "PlayerGold");
            info.goldChangeText = Text(go, "PlayerGoldChange");
            info.goldChangeText.gameObject.SetActive(false);
            info.floorText = Text(go, "FloorText");
            info.cruciballText = Text(go, "CruciballText");
            info.mapTitle = Node(go, "MapTitle");
            info.mapTitle.SetActive(false);
            info.mapTitleText = Text(info.mapTitle, "MapTitleText");
        }

        /// <summary>The button that opens and closes the deck view.</summary>
        public static void DeckButton(GameObject canvas, InventoryViewController view)
        {
            Button button = Node(canvas, "DeckButton").AddComponent<Button>();
            button.gameObject.AddComponent<Image>();
            button.onClick.AddPersistentListener(view, "DeckButtonPressed");
        }

        /// <summary>A grey-out effect that a shop item turns on while it is unaffordable.</summary>
        public static void Grayscale(GameObject go)
        {
            go.AddComponent<UIEffect>().enabled = false;
        }
    }
}
