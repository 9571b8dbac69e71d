/*
 * Drives the starting-orb loadout editor. One carousel gets a catalog icon for each orb in four
 * rarity pools, and a second carousel holds the current starting orbs, each shown as an item bound
 * to a LoadoutOrbData. Clicking a catalog icon raises an existing entry's amount or adds a new
 * item. An item's delete request removes its data, moves controller selection and destroys the
 * item. selectedStartingOrbs is the list passed to Initialize, so these edits change the caller's
 * list in place; saving and cancelling only raise the accept and cancel callbacks.
 */
using System.Collections.Generic;
using Battle.Attacks;
using I2.Loc;
using PeglinUI.ControllerSupport;
using Rewired.Integration.UnityUI;
using Rewired;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeglinUI.LoadoutManager
{
    public class LoadoutEditorOrbs : MonoBehaviour
    {
        public delegate void ButtonClicked();
        
        public ButtonClicked OnAcceptButtonClicked;

        public ButtonClicked OnCancelButtonClicked;
        
        public List<LoadoutOrbData> selectedStartingOrbs;

        [Header("Scene refs")]
        public GameObject orbDeckContainer;

        public GameObject orbCatalogContainer;
        public ImageCarousel startingOrbsCarousel;
        public ImageCarousel orbCatalogCarousel;

        [Header("Prefabs")]
        public GameObject orbDeckItemPrefab;

        public GameObject orbCatalogIconPrefab;
        public GameObject orbInfoWidget;

        private Dictionary<string, Attack> _attackInfos = new Dictionary<string, Attack>();
        
        /// <summary>
        /// Selectables of the starting-orb items in creation order; they drive the up/down chain
        /// and which item the SelectableObjectContainer points at.
        /// </summary>
        private List<Selectable> _items = new List<Selectable>();

        private Canvas _parentCanvas;
        private Vector2 _anchorPoint = new Vector2(1, 0);

        private SelectableObjectContainer _selectableObjectContainer;
        private RewiredEventSystem _rewiredEventSystem;
        private Player _player;

        /// <summary>
        /// Finds the Rewired event system on the object tagged InputSystem; each item's
        /// ArrowSelection gets this reference when created.
        /// </summary>
        private void Awake()
        {
            if (_rewiredEventSystem == null)
            {
                _rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();
            }
        }

        private void OnDisable()
        {
            TooltipManager.Instance.HideTooltip();
        }

        /// <summary>
        /// The catalog is rebuilt first; then the old deck items are destroyed, the given list
        /// becomes selectedStartingOrbs, and new items are built. The up/down chain is set last,
        /// after the carousel's own Initialize, so for these items it replaces any links the
        /// carousel built.
        /// </summary>
        public void Initialize(List<LoadoutOrbData> startingOrbs, DeckManager deckManager)
        {
            if (orbCatalogCarousel == null)
            {
                orbCatalogCarousel = GetComponentInChildren<ImageCarousel>();
            }

            CreateOrbCatalog(deckManager);
            
            _player = ReInput.players.GetPlayer(0);
            
            _items.Clear();

            if (_selectableObjectContainer == null)
            {
                _selectableObjectContainer = orbDeckContainer.GetComponentInChildren<SelectableObjectContainer>();
            }

            foreach (Transform child in orbDeckContainer.transform)
            {
                Destroy(child.gameObject);
            }
            
            selectedStartingOrbs = startingOrbs;

            CreateStartingOrbs(startingOrbs);
            
            if (_items.Count > 0)
            {
                _selectableObjectContainer.selectableObject = _items[0].gameObject;
            }

            RebuildItemNavigation(_items);
        }

        /// <summary>
        /// All four categories go into one carousel in common, uncommon, rare, special order;
        /// navigation is built only after the last category, so every page bound is known.
        /// </summary>
        private void CreateOrbCatalog(DeckManager deckManager)
        {
            orbCatalogCarousel.ClearCategories();

            var commonOrbs = CreateIconsFromOrbPool(deckManager.CommonOrbPool);
            var uncommonOrbs = CreateIconsFromOrbPool(deckManager.UncommonOrbPool);
            var rareOrbs = CreateIconsFromOrbPool(deckManager.RareOrbPool);
            var scenarioOnlyOrbs = CreateIconsFromOrbPool(deckManager.SpecialOrbPool);

            orbCatalogCarousel.CreateCategory(commonOrbs, LocalizationManager.GetTranslation("Menu/common_orbs_label"));
            orbCatalogCarousel.CreateCategory(uncommonOrbs, LocalizationManager.GetTranslation("Menu/uncommon_orbs_label"));
            orbCatalogCarousel.CreateCategory(rareOrbs, LocalizationManager.GetTranslation("Menu/rare_orbs_label"));
            orbCatalogCarousel.CreateCategory(scenarioOnlyOrbs, LocalizationManager.GetTranslation("Menu/scenario_only_orbs_label"));
            
            orbCatalogCarousel.BuildNavigationPreprocessedPages();
            orbCatalogCarousel.SelectFirstVisibleObject();
        }

        /// <summary>
        /// Each catalog icon starts with amount 0, and its clicks reach AddToStartingOrbs through
        /// OnOrbIconClicked.
        /// </summary>
        private List<GameObject> CreateIconsFromOrbPool(List<GameObject> orbPool)
        {
            List<GameObject> icons = new List<GameObject>();

            foreach (var orb in orbPool)
            {
                var catalogIcon = Instantiate(orbCatalogIconPrefab, orbCatalogContainer.transform);
                var realIcon = catalogIcon.GetComponentInChildren<LoadoutIcon>();
                realIcon.InitializeOrb(orb, 0);
                realIcon.OnOrbIconClicked += AddToStartingOrbs;
            
                realIcon.SetupTooltipEventsOrb();

                icons.Add(catalogIcon);

                var selector = catalogIcon.GetComponentInChildren<ArrowSelection>();
                selector.rewiredEventSystem = _rewiredEventSystem;
            }

            return icons;
        }

        private void CreateStartingOrbs(List<LoadoutOrbData> startingOrbs)
        {
            List<GameObject> icons = new List<GameObject>();

            foreach (var orb in startingOrbs)
            {
                var item = Instantiate(orbDeckItemPrefab, orbDeckContainer.transform);
                var orbItem = item.GetComponent<LoadoutEditorOrbItem>();

                // The event system is looked up here as well, in case Awake has not set it yet.
                if (_rewiredEventSystem == null)
                {
                    _rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();
                }

                orbItem.gameObject.GetComponentInChildren<ArrowSelection>().rewiredEventSystem = _rewiredEventSystem;

                _items.Add(orbItem.gameObject.GetComponent<Selectable>());
                orbItem.Initialize(orb);
                orbItem.OnDeleteButtonClicked += DeleteOrbItem;

                icons.Add(orbItem.gameObject);
            }

            startingOrbsCarousel.Initialize(icons);
        }

        public void SaveOrbLoadout()
        {
            OnAcceptButtonClicked?.Invoke();
        }

        public void Cancel()
        {
            OnCancelButtonClicked?.Invoke();
        }

        /// <summary>
        /// Entries are matched by prefab name. A match gains one, up to 99, and no item is created.
        /// Otherwise a new item with amount 1 is added to the list and to the carousel, which then
        /// jumps to its last page.
        /// </summary>
        private void AddToStartingOrbs(GameObject prefab)
        {
            foreach (var orb in selectedStartingOrbs)
            {
                if (orb.orbPrefab.name != prefab.name) continue;
                
                if (orb.Amount < 99)
                {
                    orb.Amount++;
                }

                return;
            }
            
            var item = Instantiate(orbDeckItemPrefab, orbDeckContainer.transform);
            var orbItem = item.GetComponent<LoadoutEditorOrbItem>();

            var data = new LoadoutOrbData(prefab, 1);
            orbItem.Initialize(data);
            
            orbItem.OnDeleteButtonClicked += DeleteOrbItem;

            var selector = orbItem.gameObject.GetComponentInChildren<ArrowSelection>();
            selector.rewiredEventSystem = _rewiredEventSystem;
            
            _items.Add(orbItem.gameObject.GetComponent<Selectable>());
            selectedStartingOrbs.Add(data);

            if (_items.Count > 0)
            {
                _selectableObjectContainer.selectableObject = _items[0].gameObject;
            }
            
            startingOrbsCarousel.AddElement(orbItem.gameObject);
        }

        /// <summary>
        /// Removes every data entry that uses the same prefab reference as the item. Entries are
        /// gathered first, since removing from a List during its foreach throws.
        /// </summary>
        private void DeleteOrbItem(LoadoutEditorOrbItem item)
        {
            item.OnDeleteButtonClicked -= DeleteOrbItem;
            
            var orbsToRemove = new List<LoadoutOrbData>();
            foreach (var orb in selectedStartingOrbs)
            {
                if (item.OrbData.orbPrefab == orb.orbPrefab)
                {
                    orbsToRemove.Add(orb);
                }
            }

            foreach (var orb in orbsToRemove)
            {
                selectedStartingOrbs.Remove(orb);
            }

            // If the deleted item had focus, focus moves to the child just before it in
            // orbDeckContainer, or to the next one when it is first. Deleting B from A, B, C
            // selects A, deleting A selects B, and deleting the only child selects nothing.
            if (EventSystem.current.currentSelectedGameObject == item.gameObject)
            {
                GameObject newSelectedObj = null;

                var idx = -1;
                var retrieveNext = false;
                foreach (Transform child in orbDeckContainer.transform)
                {
                    idx++;
                    
                    if (child.gameObject == item.gameObject)
                    {
                        if (idx == 0)
                        {
                            retrieveNext = true;
                            continue;
                        }

                        break;
                    }

                    if (retrieveNext)
                    {
                        newSelectedObj = child.gameObject;
                        break;
                    }

                    newSelectedObj = child.gameObject;
                }

                EventSystem.current.SetSelectedGameObject(newSelectedObj);
            }

            _items.Remove(item.gameObject.GetComponent<Selectable>());
            _selectableObjectContainer.selectableObject = _items.Count > 0 ? _items[0].gameObject : null;
            
            // Destroy takes effect after the current frame update, so the carousel can still find,
            // remove and re-page this object.
            Destroy(item.gameObject);
            startingOrbsCarousel.RemoveElement(item.gameObject);
        }

        /// <summary>
        /// Builds a vertical chain: each item links down to the next and up to the previous,
        /// without wrapping, and gets no left or right links.
        /// </summary>
        public static void RebuildItemNavigation(List<Selectable> items)
        {
            for (var i = 0; i < items.Count; i++)
            {
                var navigation = new Navigation
                {
                    mode = Navigation.Mode.Explicit
                };

                if (items.Count > i + 1)
                {
                    navigation.selectOnDown = items[i + 1];
                }

                if (i > 0)
                {
                    navigation.selectOnUp = items[i - 1];
                }

                items[i].navigation = navigation;
            }
        }
    }
}
