/*
 * Builds both relic lists of the loadout editor from a RelicManager and keeps them in step with
 * selectedStartingRelics. Initialize rebuilds the catalog, destroys the previous chosen icons,
 * copies the given relics and makes one icon per relic. Catalog clicks add a relic; chosen-icon
 * clicks remove it. _startingRelicIcons maps each chosen relic to its icon, and both the removal
 * path and the controller focus target read it. Accept and cancel only raise their delegates.
 */
using System.Collections.Generic;
using I2.Loc;
using PeglinUI.ControllerSupport;
using Relics;
using Rewired.Integration.UnityUI;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI.LoadoutManager
{
    /// <summary>
    /// Starting loadout editor for relics, beside the orb editor: a catalog carousel paged by
    /// rarity pool and a carousel of the chosen relics. Clicking a catalog relic adds it (a relic is
    /// held once), clicking a chosen relic takes it out; accept or cancel hands back to
    /// LoadoutManager, which reads selectedStartingRelics on accept.
    /// </summary>
    public class LoadoutEditorRelics : MonoBehaviour
    {
        public delegate void ButtonClicked();

        /// <summary>
        /// These are plain delegate fields, so assigning one replaces any earlier handler. They are
        /// raised only from SaveRelicLoadout and Cancel.
        /// </summary>
        public ButtonClicked OnAcceptButtonClicked;

        public ButtonClicked OnCancelButtonClicked;

        /// <summary>
        /// Initialize replaces this list with a new one. A reference taken before that call goes
        /// stale.
        /// </summary>
        public List<Relic> selectedStartingRelics = new List<Relic>();

        [Header("Scene refs")]
        public GameObject relicDeckContainer;

        public GameObject relicCatalogContainer;
        public ImageCarousel startingRelicsCarousel;
        public ImageCarousel relicCatalogCarousel;

        /// <summary>
        /// A button holding a LoadoutIcon and an ArrowSelection; used for both lists.
        /// </summary>
        [Header("Prefabs")]
        public GameObject relicIconPrefab;

        /// <summary>
        /// Lets removal find a relic's icon and lets UpdateSelectableObject find the focus target.
        /// AddToStartingRelics keeps each relic to a single entry.
        /// </summary>
        private readonly Dictionary<Relic, GameObject> _startingRelicIcons = new Dictionary<Relic, GameObject>();

        private SelectableObjectContainer _selectableObjectContainer;
        private RewiredEventSystem _rewiredEventSystem;

        private void Awake()
        {
            // With no object tagged InputSystem, _rewiredEventSystem stays null, and every icon's
            // ArrowSelection gets null.
            GameObject inputSystem = GameObject.FindGameObjectWithTag("InputSystem");
            if (inputSystem != null)
            {
                _rewiredEventSystem = inputSystem.GetComponent<RewiredEventSystem>();
            }
        }

        private void OnDisable()
        {
            if (TooltipManager.Instance != null)
            {
                TooltipManager.Instance.HideTooltip();
            }
        }

        /// <summary>
        /// The catalog is rebuilt on every call. The focus container is looked up only on the first
        /// call.
        /// </summary>
        public void Initialize(RelicManager relicManager, List<Relic> startingRelics)
        {
            CreateRelicCatalog(relicManager);

            if (_selectableObjectContainer == null)
            {
                _selectableObjectContainer = relicDeckContainer.GetComponentInChildren<SelectableObjectContainer>();
            }

            // Destroy is deferred, so iterating the children while destroying them is sound.
            // Clearing the dictionary keeps it in step with the now-empty deck.
            foreach (Transform child in relicDeckContainer.transform)
            {
                Destroy(child.gameObject);
            }
            _startingRelicIcons.Clear();

            // A copy: on accept LoadoutManager clears its own list before adding these back, and a
            // cancel must leave its list as it was.
            selectedStartingRelics = new List<Relic>(startingRelics);

            List<GameObject> icons = new List<GameObject>();
            foreach (Relic relic in selectedStartingRelics)
            {
                icons.Add(CreateStartingRelicIcon(relic));
            }
            // The carousel receives the icons in the same order as selectedStartingRelics.
            startingRelicsCarousel.Initialize(icons);
            UpdateSelectableObject();
        }

        private void CreateRelicCatalog(RelicManager relicManager)
        {
            // Clearing first means each call starts from no categories, so repeated Initialize
            // calls do not stack pages.
            relicCatalogCarousel.ClearCategories();

            List<GameObject> commonRelics = CreateCatalogIcons(relicManager.CommonRelicPool);
            List<GameObject> rareRelics = CreateCatalogIcons(relicManager.RareRelicPool);
            List<GameObject> bossRelics = CreateCatalogIcons(relicManager.BossRelicPool);
            List<GameObject> scenarioOnlyRelics = CreateCatalogIcons(relicManager.RareScenarioRelicPool);

            // The catalog pages follow this call order: common, rare, boss, then scenario-only.
            relicCatalogCarousel.CreateCategory(commonRelics, LocalizationManager.GetTranslation("Menu/common_relics_label"));
            relicCatalogCarousel.CreateCategory(rareRelics, LocalizationManager.GetTranslation("Menu/rare_relics_label"));
            relicCatalogCarousel.CreateCategory(bossRelics, LocalizationManager.GetTranslation("Menu/boss_relics_label"));
            relicCatalogCarousel.CreateCategory(scenarioOnlyRelics, LocalizationManager.GetTranslation("Menu/scenario_only_relics_label"));

            relicCatalogCarousel.BuildNavigationPreprocessedPages();
            // Selection is requested only when at least one catalog icon exists. An empty catalog
            // leaves focus alone.
            if (commonRelics.Count + rareRelics.Count + bossRelics.Count + scenarioOnlyRelics.Count > 0)
            {
                relicCatalogCarousel.SelectFirstVisibleObject();
            }
        }

        private List<GameObject> CreateCatalogIcons(List<Relic> pool)
        {
            List<GameObject> icons = new List<GameObject>();
            if (pool == null)
            {
                // A null pool yields an empty category rather than an exception.
                return icons;
            }
            foreach (Relic relic in pool)
            {
                GameObject icon = CreateIcon(relic, relicCatalogContainer.transform);
                // The foreach variable is fresh on each iteration, so each button adds its own
                // relic.
                icon.GetComponentInChildren<Button>().onClick.AddListener(() => AddToStartingRelics(relic));
                icons.Add(icon);
            }
            return icons;
        }

        private GameObject CreateStartingRelicIcon(Relic relic)
        {
            GameObject icon = CreateIcon(relic, relicDeckContainer.transform);
            // Registering the icon here means both the first build and later additions keep the
            // dictionary complete.
            icon.GetComponentInChildren<Button>().onClick.AddListener(() => RemoveFromStartingRelics(relic));
            _startingRelicIcons[relic] = icon;
            return icon;
        }

        private GameObject CreateIcon(Relic relic, Transform container)
        {
            GameObject icon = Instantiate(relicIconPrefab, container);
            // The prefab must contain a LoadoutIcon and a Button, or these lookups fail with a
            // null reference.
            LoadoutIcon loadoutIcon = icon.GetComponentInChildren<LoadoutIcon>();
            loadoutIcon.InitializeRelic(relic);
            loadoutIcon.SetupTooltipEventsRelic();
            ArrowSelection selector = icon.GetComponentInChildren<ArrowSelection>();
            if (selector != null)
            {
                selector.rewiredEventSystem = _rewiredEventSystem;
            }
            return icon;
        }

        public void SaveRelicLoadout()
        {
            OnAcceptButtonClicked?.Invoke();
        }

        public void Cancel()
        {
            OnCancelButtonClicked?.Invoke();
        }

        private void AddToStartingRelics(Relic relic)
        {
            // Clicking a catalog relic that is already chosen does nothing, so no relic ever gets
            // a second icon.
            if (selectedStartingRelics.Contains(relic))
            {
                return;
            }
            selectedStartingRelics.Add(relic);
            startingRelicsCarousel.AddElement(CreateStartingRelicIcon(relic));
            UpdateSelectableObject();
        }

        private void RemoveFromStartingRelics(Relic relic)
        {
            // Removing a relic that is not in the list is a no-op. The icon lookup below also
            // guards the case where no icon exists.
            selectedStartingRelics.Remove(relic);
            if (_startingRelicIcons.TryGetValue(relic, out GameObject icon))
            {
                _startingRelicIcons.Remove(relic);
                // Destroy takes effect at the end of the frame, so the carousel can still drop it.
                Destroy(icon);
                startingRelicsCarousel.RemoveElement(icon);
            }
            UpdateSelectableObject();
        }

        private void UpdateSelectableObject()
        {
            if (_selectableObjectContainer == null)
            {
                return;
            }
            // The focus target is the first chosen relic's icon, or null when none are chosen. For
            // example, with [A, B], removing A makes B's icon the target.
            _selectableObjectContainer.selectableObject = selectedStartingRelics.Count > 0 ? _startingRelicIcons[selectedStartingRelics[0]] : null;
        }
    }
}
