// The battle scene's post-battle shop canvas, built as its scene file holds it (blank art): the
// heal, upgrade and skip buttons, the suggested orbs, the deck grid for upgrades, the relic choice
// and the confirmation panel, each wired the way the inspector wires it.
using System.Reflection;
using Coffee.UIEffects;
using Cruciball;
using Currency;
using I2.Loc;
using PeglinUI.ControllerSupport;
using PeglinUI.PostBattle;
using PeglinUI.UI;
using Relics;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class PostBattleCanvasBuilder
    {
        /// <summary>
        /// Builds the canvas inactive under the parent (or at the root): the battle's end configures
        /// it for its deck and player and turns it on.
        /// </summary>
        public static BattleUpgradeCanvas Build(Transform parent, DeckManager deckManager, RelicManager relicManager, CruciballManager cruciballManager)
        {
            GameObject root = new GameObject("BattleUpgradeCanvas");
            root.SetActive(false);
            if (parent != null)
            {
                root.transform.SetParent(parent, false);
            }
            root.AddComponent<Canvas>();
            CanvasGroup mainGroup = root.AddComponent<CanvasGroup>();
            BattleUpgradeCanvas canvas = root.AddComponent<BattleUpgradeCanvas>();

            GameObject panel = Node(root, "Panel");
            ((RectTransform)panel.transform).sizeDelta = new Vector2(120f, 60f);

            // The suggested orbs hide while the deck grid or the relic choice shows; the reward
            // buttons stay (skip also passes on the relic).
            GameObject main = Node(panel, "MainOptions");
            Button heal = CostButton(panel, "HealButton", UpgradeOption.UpgradeType.HEALTH_HEAL);
            heal.gameObject.AddComponent<UIEffect>().effectFactor = 0f;
            // Faded out once the heal is bought.
            heal.gameObject.AddComponent<CanvasGroup>();
            GameObject healLabel = Node(heal.gameObject, "HealLabel");
            healLabel.AddComponent<TextMeshProUGUI>();
            healLabel.AddComponent<LocalizationParamsManager>();
            healLabel.AddComponent<Localize>();

            Button upgrade = CostButton(panel, "UpgradeButton", null);
            upgrade.gameObject.AddComponent<UIEffect>().effectFactor = 0f;
            upgrade.onClick.AddPersistentListener(canvas, "ShowInventoryForUpgrade");

            GameObject suggestions = Node(main, "SuggestionOrbs");
            PopulateSuggestionOrbs suggestionOrbs = suggestions.AddComponent<PopulateSuggestionOrbs>();
            Set(suggestionOrbs, "_deckManager", deckManager);
            Set(suggestionOrbs, "_suggestionOrbPrefab", OrbOptionPrefab("SuggestionOrb", true));

            Button skip = CostButton(panel, "SkipButton", UpgradeOption.UpgradeType.SKIP);

            GameObject inventory = Node(panel, "BallInventory");
            inventory.SetActive(false);
            InventoryGridPopulator grid = Node(inventory, "InventoryGrid").AddComponent<InventoryGridPopulator>();
            grid.deckManager = deckManager;
            grid.relicManager = relicManager;
            grid.cruciballManager = cruciballManager;
            grid.upgradeOptionPrefab = OrbOptionPrefab("InventoryOrb", false);
            Button back = Node(inventory, "BackButton").AddComponent<Button>();
            back.onClick.AddPersistentListener(canvas, "BackFromInventory");

            GameObject relicPanel = Node(panel, "RelicPanel");
            relicPanel.SetActive(false);
            for (int i = 1; i <= 3; i++)
            {
                GameObject choice = Node(relicPanel, "RelicChoice" + i);
                choice.transform.position = new Vector3(3f * (i - 2), -10f, 0f);
                Clickable(choice, UpgradeOption.UpgradeType.INSPECT_RELIC);
                // The icon shows the relic's tooltip while the pointer is over it.
                GameObject icon = Node(choice, "RelicIcon");
                icon.AddComponent<Image>();
                icon.AddComponent<RelicIcon>();
                icon.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
                ExtraParts.RelicChoice(choice, icon);
            }

            UpgradeConfirmationPanel confirmation = RoomParts.ConfirmationPanel(panel, false);

            Set(canvas, "_mainCanvasGroup", mainGroup);
            Set(canvas, "_upgradeConfirmationPanel", confirmation);
            Set(canvas, "_panelToScale", panel.transform);
            Set(canvas, "_ballInventoryPanel", inventory);
            Set(canvas, "_mainOptionsPanel", main);
            Set(canvas, "_relicPanel", relicPanel);
            Set(canvas, "_suggestionOrbs", suggestionOrbs);
            Set(canvas, "_upgradeButton", upgrade);
            Set(canvas, "_healButton", heal);
            Set(canvas, "_skipButton", skip);
            Set(canvas, "_cruciballManager", cruciballManager);
            Set(canvas, "_relicManager", relicManager);
            return canvas;
        }

        /// <summary>
        /// An orb button prefab (an asset): its orb's icon, and a price when it is sold.
        /// </summary>
        public static GameObject OrbOptionPrefab(string name, bool priced)
        {
            GameObject prefab = GameObject.CreateAsset(name);
            prefab.AddComponent<RectTransform>();
            Button button = priced ? CostButton(prefab, null, UpgradeOption.UpgradeType.INSPECT_NEW_ORB) : Clickable(prefab, UpgradeOption.UpgradeType.INSPECT_ORB_FOR_UPGRADE);
            Set(button.GetComponent<UpgradeOption>(), "_orbImage", Node(prefab, "OrbImage").AddComponent<Image>());
            return prefab;
        }

        /// <summary>
        /// A button (under parent, or parent itself when no name is given) that raises its option
        /// type when clicked, or none, with its price text: "Cost" is the part hidden at a price
        /// of zero, "CostText" the number.
        /// </summary>
        private static Button CostButton(GameObject parent, string name, UpgradeOption.UpgradeType? type)
        {
            GameObject go = name != null ? Node(parent, name) : parent;
            Button button = Clickable(go, type);
            GameObject cost = Node(go, "Cost");
            GameObject costText = Node(cost, "CostText");
            costText.AddComponent<TextMeshProUGUI>();
            costText.AddComponent<SimpleCostText>();
            return button;
        }

        private static Button Clickable(GameObject go, UpgradeOption.UpgradeType? type)
        {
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

        /// <summary>A child with a rect, in the same scene or asset as its parent.</summary>
        private static GameObject Node(GameObject parent, string name)
        {
            GameObject child = parent.CreateChild(name);
            child.AddComponent<RectTransform>();
            return child;
        }

        /// <summary>Sets a serialized field as the inspector would.</summary>
        private static void Set(object target, string field, object value)
        {
            for (System.Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return;
                }
            }
            throw new System.MissingFieldException(target.GetType().Name, field);
        }
    }
}
