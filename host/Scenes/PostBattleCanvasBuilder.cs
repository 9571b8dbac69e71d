// The battle scene's post-battle shop canvas, built as its scene file holds it (blank art): the
// heal, upgrade and skip buttons, the suggested orbs, the deck grid for upgrades, the relic choice
// and the confirmation panel, each wired the way the inspector wires it.
using Coffee.UIEffects;
using Cruciball;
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

            GameObject panel = RoomParts.Node(root, "Panel");
            ((RectTransform)panel.transform).sizeDelta = new Vector2(120f, 60f);

            // The heal and the suggested orbs hide while the deck grid or the relic choice shows;
            // upgrade stays (its price is refreshed while the grid shows) and so does skip (it also
            // passes on the relic).
            GameObject main = RoomParts.Node(panel, "MainOptions");
            // The controller's moves, by position: heal, upgrade, the suggested orbs and skip in a row;
            // under controller input the upgrade takes the focus when nothing shown has it.
            main.transform.localPosition = new Vector3(0f, -4f, 0f);
            Button heal = CostButton(main, "HealButton", UpgradeOption.UpgradeType.HEALTH_HEAL);
            heal.gameObject.AddComponent<UIEffect>().effectFactor = 0f;
            // Faded out once the heal is bought.
            heal.gameObject.AddComponent<CanvasGroup>();
            heal.transform.localPosition = new Vector3(-4f, 0f, 0f);
            GameObject healLabel = RoomParts.Node(heal.gameObject, "HealLabel");
            healLabel.AddComponent<TextMeshProUGUI>();
            healLabel.AddComponent<LocalizationParamsManager>();
            healLabel.AddComponent<Localize>();

            Button upgrade = CostButton(panel, "UpgradeButton", null);
            upgrade.gameObject.AddComponent<UIEffect>().effectFactor = 0f;
            upgrade.onClick.AddPersistentListener(canvas, "ShowInventoryForUpgrade");
            upgrade.transform.localPosition = new Vector3(-2f, -4f, 0f);
            upgrade.gameObject.AddComponent<EnsureButtonSelectable>();

            GameObject suggestions = RoomParts.Node(main, "SuggestionOrbs");
            suggestions.AddComponent<ShopShelf>().slotName = "SuggestionOrb";
            PopulateSuggestionOrbs suggestionOrbs = suggestions.AddComponent<PopulateSuggestionOrbs>();
            suggestionOrbs.Set("_deckManager", deckManager);
            suggestionOrbs.Set("_suggestionOrbPrefab", OrbOptionPrefab("SuggestionOrb", true));

            Button skip = CostButton(panel, "SkipButton", UpgradeOption.UpgradeType.SKIP);
            skip.transform.localPosition = new Vector3(6f, -4f, 0f);

            GameObject inventory = RoomParts.Node(panel, "BallInventory");
            inventory.SetActive(false);
            InventoryGridPopulator grid = RoomParts.Node(inventory, "InventoryGrid").AddComponent<InventoryGridPopulator>();
            grid.deckManager = deckManager;
            grid.relicManager = relicManager;
            grid.cruciballManager = cruciballManager;
            grid.upgradeOptionPrefab = OrbOptionPrefab("InventoryOrb", false);
            Button back = RoomParts.Node(inventory, "BackButton").AddComponent<Button>();
            back.onClick.AddPersistentListener(canvas, "BackFromInventory");

            GameObject relicPanel = RoomParts.Node(panel, "RelicPanel");
            relicPanel.SetActive(false);
            for (int i = 1; i <= 3; i++)
            {
                GameObject choice = RoomParts.Node(relicPanel, "RelicChoice" + i);
                choice.transform.position = new Vector3(3f * (i - 2), -10f, 0f);
                RoomParts.Option(choice, null, UpgradeOption.UpgradeType.INSPECT_RELIC);
                ExtraParts.RelicChoice(choice, RoomParts.RelicIcon(choice));
            }
            // The relic choice, once it opens, gives its first relic the focus.
            relicPanel.AddComponent<SetSelectedButton>()._objectToSet = relicPanel.transform.Find("RelicChoice1").gameObject;

            UpgradeConfirmationPanel confirmation = RoomParts.ConfirmationPanel(panel, false);

            canvas.Set("_mainCanvasGroup", mainGroup);
            canvas.Set("_upgradeConfirmationPanel", confirmation);
            canvas.Set("_panelToScale", panel.transform);
            canvas.Set("_ballInventoryPanel", inventory);
            canvas.Set("_mainOptionsPanel", main);
            canvas.Set("_relicPanel", relicPanel);
            canvas.Set("_suggestionOrbs", suggestionOrbs);
            canvas.Set("_upgradeButton", upgrade);
            canvas.Set("_healButton", heal);
            canvas.Set("_skipButton", skip);
            canvas.Set("_cruciballManager", cruciballManager);
            canvas.Set("_relicManager", relicManager);
            return canvas;
        }

        /// <summary>
        /// An orb button prefab (an asset): its orb's icon, and a price when it is sold.
        /// </summary>
        public static GameObject OrbOptionPrefab(string name, bool priced)
        {
            GameObject prefab = GameObject.CreateAsset(name);
            prefab.AddComponent<RectTransform>();
            Button button = priced ? CostButton(prefab, null, UpgradeOption.UpgradeType.INSPECT_NEW_ORB) : RoomParts.Option(prefab, null, UpgradeOption.UpgradeType.INSPECT_ORB_FOR_UPGRADE);
            button.GetComponent<UpgradeOption>().Set("_orbImage", RoomParts.Node(prefab, "OrbImage").AddComponent<Image>());
            return prefab;
        }

        /// <summary>
        /// A button (under parent, or parent itself when no name is given) that raises its option
        /// type when clicked, or none, with its price text: "Cost" is the part hidden at a price
        /// of zero, "CostText" the number.
        /// </summary>
        private static Button CostButton(GameObject parent, string name, UpgradeOption.UpgradeType? type)
        {
            Button button = RoomParts.Option(parent, name, type);
            RoomParts.CostText(button.gameObject);
            return button;
        }
    }
}
