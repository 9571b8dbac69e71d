/*
 * Runs a shop scene. On enable it fades in the shop UI, builds a row of randomly drawn orbs and a
 * row of relics as ShopItem instances, and wires explicit controller navigation between them, the
 * exit button and the remove-orb button. PurchaseItem takes gold, applies the item and clears its
 * slot in _purchasableOrbs or _purchasableRelics, so those arrays record what is still unsold.
 * CloseStore passes those arrays to SpawnBlocksToMatchShopItems to place peg blocks for the
 * remaining items, refreshes the prediction a frame later, slides the UI away, and then either
 * loads the single next scene or opens map navigation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Data;
using PeglinUI;
using PeglinUI.PostBattle;
using NaughtyAttributes;
using UI;
using Rewired.Integration.UnityUI;

namespace Scenarios.Shop
{
    public class ShopManager : MonoBehaviour
    {
        public delegate void ExitShopClicked();
        public static ExitShopClicked OnExitShopClicked = () => {};

        [Header("Shop Parameters")]
        public int orbsOffered = 5;
        public int relicsOffered = 4;
        [Range(0f,1f)]
        public float percentChanceOfRareRelic = 0.05f;
        public int removeOrbCostBase = 50;
        public int removeOrbCostIncrease = 10;

        [Header("Scene Refs")] 
        public GameObject relicContainer;
        public GameObject orbContainer;
        
        public UnityEngine.UI.Image fadeCurtain;
        public ShopUIMove shopUI;
        public GameObject pegLayout;
        public RemoveOrbButton removeOrbButton;
        public GameObject debugPegboardFrame;
        public NavOnlyController navController;
        public UnityEngine.UI.Image navCurtain;
        public Battle.PlayfieldMouseDetector playfieldMouseDetector;
        public UnityEngine.UI.Button exitStoreButton;

        public UpgradeConfirmationPanel upgradeConfirmationPanel;
        
        [Header("Prefabs")]
        public GameObject purchasablePrefab;

        [Header("ScriptableObject Refs")]
        public Relics.RelicManager relicManager;
        public DeckManager deckManager;
        
        private IPurchasableItem[] _purchasableOrbs;
        private IPurchasableItem[] _purchasableRelics;

        private PredictionManager _predictionManager;
        
        private MapDataShop activeMapData = null;
        
        private bool _isControllerActive = false;
        private bool _storeClosed = false; 
        
        public float introFadeTime = 0.6f;

        private UnityEngine.UI.Selectable _firstSelectable;

        private List<ShopItem> orbItems = new List<ShopItem>();
        private List<ShopItem> relicItems = new List<ShopItem>();

        public float cameraNavY = 2f;
        public float cameraToNavMoveTime = 1f;

        private bool _orbRemoved = false;

        private RewiredEventSystem _rewiredEventSystem;

        /// <summary>
        /// Example: base 50, increase 10 and two orbs already removed gives 70. The count is read
        /// from StaticGameData rather than from this shop.
        /// </summary>
        private int RemoveOrbCost
        {
            get { return removeOrbCostBase + (StaticGameData.StoreNumberOfOrbsRemoved * removeOrbCostIncrease); }
        }
        
        private bool inventoryOpen = false;
        
        private void Awake()
        {
            shopUI.gameObject.SetActive(false);
            fadeCurtain.gameObject.SetActive(true);

            // Only a MapDataShop is used; any other type leaves activeMapData null.
            if(StaticGameData.dataToLoad != null)
            {
                activeMapData = StaticGameData.dataToLoad as MapDataShop;

                if (activeMapData != null && activeMapData.background != null)
                {
                    Instantiate(activeMapData.background);
                }
            }
            
            // Sized from the Inspector counts here; Awake runs before OnEnable, where the offers
            // fill these arrays.
            _purchasableOrbs = new IPurchasableItem[orbsOffered];
            _purchasableRelics = new IPurchasableItem[relicsOffered];
            
            GameObject pegBoardFrame;
            // With map data, a new frame is instantiated (the map's own or a copy of
            // debugPegboardFrame); without it, the scene's debugPegboardFrame is used as it is.
            if (activeMapData != null)
            {
                pegBoardFrame = Instantiate(activeMapData.pegboardFrame != null ? activeMapData.pegboardFrame : debugPegboardFrame);
            }
            else
            {
                pegBoardFrame = debugPegboardFrame;
            }

            // Needs an object tagged InputSystem that carries a RewiredEventSystem; every
            // ArrowSelection created later is given this reference.
            _rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();
            
            _predictionManager = FindObjectOfType<PredictionManager>();
            _predictionManager.Initialize(pegLayout, pegBoardFrame, relicManager);

            navController.Initialize();
            
            // Tracks the inventory view so Update leaves selection alone while it is open.
            PeglinUI.InventoryViewController.onInventoryViewToggled += (value) => inventoryOpen = value;
        }

        private void Start()
        {
        }

        private void Update()
        {
            if (_storeClosed || inventoryOpen)
            {
                return;
            }
            
            // Switching to controller input selects the first orb item, and switching to pointer
            // input clears the selection. _isControllerActive makes each switch happen once rather
            // than every frame.
            if (!ControllerInputManager.IsPointerBased && !_isControllerActive)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(_firstSelectable.gameObject);
                _isControllerActive = true;
            }
            else if (ControllerInputManager.IsPointerBased && _isControllerActive)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
                _isControllerActive = false;
            }
        }

        private void OnEnable()
        {
            //All the things that need to happen at start of shop go here
            PauseMenu.PauseBlock = true;

            // The UI is activated and slid in only after the curtain has fully faded; then the
            // curtain image is disabled.
            fadeCurtain.DOFade(0, introFadeTime).onComplete = () =>
            {
                shopUI.gameObject.SetActive(true);
                shopUI.MoveIn();
                fadeCurtain.enabled = false;
            };

            // With DOUBLE_COINS_AND_PRICES active, the price doubles; for example, 70 becomes 140.
            int cost = relicManager.RelicEffectActive(Relics.RelicEffect.DOUBLE_COINS_AND_PRICES) ? RemoveOrbCost * 2 : RemoveOrbCost;
            removeOrbButton.Initialize(this, cost);
            
            // Offers must exist before SetupNavigation, which reads orbItems and relicItems; orb
            // creation also sets _firstSelectable.
            CreateRandomOrbOffer();
            CreateRandomRelicOffer();

            SetupNavigation();
        }

        public void PurchaseItem(IPurchasableItem item)
        {
            if (_storeClosed)
            {
                return;
            }
            
            // The cost comes from the item, which carries the double-price modifier set when it
            // was created.
            int itemCost = item.GetCost();
            Currency.CurrencyManager.Instance.RemoveGold(itemCost, false);
            item.PurchaseItem();

            // Clearing the slot marks the item as sold, so CloseStore spawns no block for it. The
            // orb array is searched first, then the relic array.
            int index = Array.IndexOf(_purchasableOrbs, item);
            if (index >= 0)
            {
                _purchasableOrbs[index] = null;
            }
            else
            {
                index = Array.IndexOf(_purchasableRelics, item);
                if (index >= 0)
                {
                    _purchasableRelics[index] = null;
                }
            }
        }

        public void OrbRemoved()
        {
            // _orbRemoved hides the remove-orb row on close, and the shared count raises
            // RemoveOrbCost for later shops.
            _orbRemoved = true;
            StaticGameData.StoreNumberOfOrbsRemoved++;
        }

        #region OfferSetup
        private void CreateRandomRelicOffer()
        {
            Relics.Relic[] offers = relicManager.GetMultipleCommonRelicsWithRareChance(relicsOffered, percentChanceOfRareRelic);
            
            if (offers.Length == 0)
                return;

            int index = 0;
            
            foreach (Relics.Relic o in offers)
            {
                // A null entry is skipped without advancing index, so relics fill the array from
                // slot 0 and any unused trailing slots stay null.
                if (o == null) continue;
                GameObject offer = Instantiate(purchasablePrefab, relicContainer.transform);
                ShopItem item = offer.GetComponent<ShopItem>();

                int doublePriceMod = relicManager.RelicEffectActive(Relics.RelicEffect.DOUBLE_COINS_AND_PRICES) ? 2 : 1;
                PurchasableRelic relic = new PurchasableRelic(o, relicManager, doublePriceMod);

                item.Initialize(relic, this);
                item.GetComponentInChildren<ArrowSelection>().rewiredEventSystem = _rewiredEventSystem;
                _purchasableRelics[index++] = relic;

                relicItems.Add(item);
            }
        }

        private void CreateRandomOrbOffer()
        {
            for (int i = 0; i < orbsOffered; i++)
            {
                // Each slot rolls its rarity pool on its own and then picks a random orb from it,
                // so the same orb can appear in more than one slot.
                List<GameObject> orbPool = GetRandomOrbPool();
                int index = UnityEngine.Random.Range(0, orbPool.Count);
                GameObject offer = Instantiate(purchasablePrefab, orbContainer.transform);
                ShopItem item = offer.GetComponent<ShopItem>();
                
                int doublePriceMod = relicManager.RelicEffectActive(Relics.RelicEffect.DOUBLE_COINS_AND_PRICES) ? 2 : 1;
                PurchasableOrb orb = new PurchasableOrb(orbPool[index], deckManager, doublePriceMod);
                
                item.Initialize(orb, this);

                // The first orb's Selectable becomes what Update selects when controller input
                // starts; passing true also finds it on inactive children.
                if (i == 0)
                {
                    _firstSelectable = item.GetComponentInChildren<UnityEngine.UI.Selectable>(true);
                }
                item.GetComponentInChildren<ArrowSelection>().rewiredEventSystem = _rewiredEventSystem;

                _purchasableOrbs[i] = orb;

                orbItems.Add(item);
            }
        }

        /// <summary>
        /// Orbs form the top row and relics the row below. Left and right move within a row, the
        /// last item of each row goes right to the exit button, and up or down goes to the same
        /// column, clamped to the other row's last item. For example, with 5 orbs and 4 relics, orb
        /// 4 goes down to relic 3. Every relic goes down to the remove-orb button.
        /// </summary>
        private void SetupNavigation()
        {
            for (int i = 0; i < orbItems.Count; i++)
            {
                UnityEngine.UI.Navigation customNav = new UnityEngine.UI.Navigation()
                {
                    mode = UnityEngine.UI.Navigation.Mode.Explicit
                };

                if (i > 0)
                {
                    customNav.selectOnLeft = orbItems[i - 1].selectable;
                }
                
                if (orbItems.Count > i+1)
                {
                    customNav.selectOnRight = orbItems[i + 1].selectable;
                }
                else
                {
                    customNav.selectOnRight = exitStoreButton;
                }
                
                int index = Mathf.Clamp(i, 0, relicItems.Count - 1);
                customNav.selectOnDown = relicItems[index].selectable;
                orbItems[i].selectable.navigation = customNav;
            }

            for (int i = 0; i < relicItems.Count; i++)
            {
                UnityEngine.UI.Navigation customNav = new UnityEngine.UI.Navigation()
                {
                    mode = UnityEngine.UI.Navigation.Mode.Explicit
                };


                if (i > 0)
                {
                    customNav.selectOnLeft = relicItems[i - 1].selectable;
                }
                
                if (relicItems.Count > i+1)
                {
                    customNav.selectOnRight = relicItems[i + 1].selectable;
                }
                else
                {
                    customNav.selectOnRight = exitStoreButton;
                }
                
                int index = Mathf.Clamp(i, 0, orbItems.Count - 1);
                customNav.selectOnUp = orbItems[index].selectable;
                customNav.selectOnDown = removeOrbButton.selectable;
                relicItems[i].selectable.navigation = customNav;
            }
        }

        #endregion
        
        #region Closing
        public void CloseStore()
        {
            OnExitShopClicked?.Invoke();
            
            // Cleared so a later read of dataToLoad does not pick up this shop's map data.
            StaticGameData.dataToLoad = null;
            _storeClosed = true;
            
            removeOrbButton.DisablePurchase();
            exitStoreButton.interactable = false;
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            // Blocks are placed only if the peg layout has this component; sold slots are null and
            // get no block.
            SpawnBlocksToMatchShopItems spawnBlocks = pegLayout.GetComponent<SpawnBlocksToMatchShopItems>();
            if (spawnBlocks)
            {
                spawnBlocks.SpawnOrbBlocks(_purchasableOrbs);
                spawnBlocks.SpawnRelicBlocks(_purchasableRelics);
                spawnBlocks.ToggleRemoveOrbRow(_orbRemoved);
            }
            
            // Run as a coroutine so the prediction copy happens one frame after the blocks are
            // spawned.
            StartCoroutine(UpdatePrediction());
            
            PauseMenu.PauseBlock = true;
            Sequence seq = DOTween.Sequence();
            seq.Append(shopUI.MoveBack());
            seq.AppendCallback(() => shopUI.gameObject.SetActive(false));
            
            // The camera rises to the navigation height only when the current node has more than
            // one child, which matches the branch StartNavigation takes.
            if (StaticGameData.currentNode != null && StaticGameData.currentNode.ChildNodes.Length > 1)
            {
                seq.Append(Camera.main.transform.DOMoveY(cameraNavY, cameraToNavMoveTime));
            }
            // After the slide and any camera move, a 0.1 s pause runs, then StartNavigation.
            seq.AppendInterval(0.1f).onComplete = StartNavigation;
            seq.Play();
        }

        /// <summary>
        /// Called by hover events from ShopItem
        /// </summary>
        /// <param name="value"> true if disabling buy buttons, else false</param>
        public void SetShopItemsInteractable(bool value)
        {
            // The argument is inverted: true disables every orb and relic item, turning off both
            // its interactable state and the component.
            foreach (ShopItem item in orbItems)
            {
                item.SetInteractable(!value);
                item.enabled = !value;
            }
            foreach (ShopItem item in relicItems)
            {
                item.SetInteractable(!value);
                item.enabled = !value;
            }
        }

        IEnumerator UpdatePrediction()
        {
            yield return null; //Wait a frame for the blocks to be removed 
            _predictionManager.CopyAllPegs();
        }

        private void LoadSelectedScene()
        {
            PauseMenu.PauseBlock = false;
            // Pausing is allowed again before the scene loads.
            navController.GetComponent<NavOnlyController>().LoadSelectedScene();
        }

        private void StartNavigation()
        {
            // With no node or a single child, index 0 is chosen and the scene loads once the
            // curtain fades in. With several children, pausing is allowed again and the navigation
            // controller waits for the player's choice while the nav curtain fades out.
            if (StaticGameData.currentNode == null || StaticGameData.currentNode.ChildNodes.Length == 1)
            {
                StaticGameData.chosenNextNodeIndex = 0;
                
                navController.gameObject.SetActive(true);
                fadeCurtain.enabled = true;
                PauseMenu.PauseBlock = true;
                
                // From(0) starts the fade from transparent.
                fadeCurtain.DOFade(1.2f, introFadeTime).From(0).onComplete = LoadSelectedScene;
            }
            else
            {
                PauseMenu.PauseBlock = false;
                navController.gameObject.SetActive(true);
                navController.PrepareForNavigation();
                
                navCurtain.DOFade(0, introFadeTime).onComplete = DisableCurtain;
            }
        }

        private void DisableCurtain()
        {
            // Mouse detection on the playfield is turned on only after the nav curtain is gone.
            playfieldMouseDetector.gameObject.SetActive(true);
            navCurtain.enabled = false;
        }
        
        #endregion

        #region Helper

        private List<GameObject> GetRandomOrbPool()
        {
            // One roll picks the rarity: up to 0.6 gives common (60%), up to 0.9 gives uncommon
            // (30%), and anything above gives rare (10%). For example, 0.75 returns
            // UncommonOrbPool.
            float chance = UnityEngine.Random.value;

            if (chance <= 0.6f)
            {
                return deckManager.CommonOrbPool;
            }

            if (chance <= 0.9f)
            {
                return deckManager.UncommonOrbPool;
            }
            else
            {
                return deckManager.RareOrbPool;
            }
        }
        #endregion
    }
}
