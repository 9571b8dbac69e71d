/*
 * Pages a list of UI objects so that only one page of them is active at a time. Pages change with
 * the up/down arrow buttons or the controller's catalog page actions. Two modes share the same
 * element list: flat paging, filled by Initialize, AddElement and RemoveElement, where each page
 * holds objectsPerPage consecutive elements, and category paging, filled by ClearCategories
 * followed by CreateCategory calls. In category paging, page bounds are precomputed so that no
 * page mixes two categories, and a heading names the current category. ShowPage is where
 * visibility is toggled, and it uses the precomputed bounds whenever any exist. Explicit
 * controller navigation is built per mode, by BuildNavigation or BuildNavigationPreprocessedPages.
 */
using System.Collections.Generic;
using PeglinUI.ControllerSupport;
using I2.Loc;
using Rewired;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeglinUI.LoadoutManager
{
    public class ImageCarousel : MonoBehaviour
    {
        /// <summary>
        /// When set, each element's Selectable is collected into _selectables for navigation, and
        /// selecting any element counts as the carousel having focus in Update.
        /// </summary>
        public bool navigableIcons;
        /// <summary>
        /// Zero-based index of the page shown; ShowPage writes it, and the arrow handlers keep it
        /// within 0 to _maxPages - 1.
        /// </summary>
        public int currentPage;

        [Header("Scene refs")]
        public Button upArrow;
        public Button downArrow;
        public GameObject selectableParentEntity;
        public Image controllerButtonImageUp;
        public Image controllerButtonImageDown;
        public TextMeshProUGUI categoryText;

        [Header("Parameters")]
        public int objectsPerPage = 5;
        public int iconsPerRow = 7;

        /// <summary>
        /// Page count: (Count - 1) / objectsPerPage + 1 in flat mode, the number of precomputed
        /// pages in category mode, and 0 right after ClearCategories.
        /// </summary>
        private int _maxPages;

        private List<GameObject> _elements;

        private List<Selectable> _selectables = new List<Selectable>();

        /// <summary>
        /// Elements activated by the last ShowPage call, rebuilt from scratch on every call.
        /// </summary>
        private readonly List<GameObject> _currentlyVisibleElements = new List<GameObject>();

        private List<string> _categoryNames = new List<string>();
        /// <summary>
        /// Running exclusive end index of each category in _elements, parallel to _categoryNames;
        /// categories of 12 and 3 icons give 12 and 15.
        /// </summary>
        private List<int> _categoryIndexBounds = new List<int>();

        /// <summary>
        /// Maps each page number, consecutive from 0, to the exclusive end index of that page in
        /// _elements; the previous page's value, or 0 for page 0, is where the page starts.
        /// </summary>
        private Dictionary<int, int> _precalculatedPageHigherBounds = new Dictionary<int, int>();

        private Player _player;

        private SelectableObjectContainer _selectableObjectContainer;

        #region Unity lifecycle

        private void OnEnable()
        {
            _player = ReInput.players.GetPlayer(0);

            _selectableObjectContainer = GetComponentInChildren<SelectableObjectContainer>();
            
            ControllerInputManager.OnInputTypeChanged += InputTypeChanged;

            upArrow.onClick.AddListener(ShowPreviousPage);
            downArrow.onClick.AddListener(ShowNextPage);

            // Applies the glyph state once now rather than waiting for the next input type change
            // event.
            InputTypeChanged();
        }

        private void OnDisable()
        {
            ControllerInputManager.OnInputTypeChanged -= InputTypeChanged;

            upArrow.onClick.RemoveListener(ShowPreviousPage);
            downArrow.onClick.RemoveListener(ShowNextPage);
        }

        private void Update()
        {
            // Glyphs and controller page turning are only handled for non-pointer input.
            if (ControllerInputManager.IsPointerBased) return;

            // The carousel counts as focused when the event system has selected either
            // selectableParentEntity or, with navigableIcons set, one of its elements.
            var found = false;

            if (navigableIcons && _elements != null)
            {
                foreach (var elem in _elements)
                {
                    if (EventSystem.current.currentSelectedGameObject == elem)
                    {
                        found = true;
                        break;
                    }
                }
            }

            if (EventSystem.current.currentSelectedGameObject == selectableParentEntity || found)
            {
                // Glyphs mirror the arrow buttons, so a glyph only shows while its page turn is
                // possible.
                if (controllerButtonImageUp != null)
                {
                    controllerButtonImageUp.gameObject.SetActive(upArrow.gameObject.activeInHierarchy);
                }

                if (controllerButtonImageDown != null)
                {
                    controllerButtonImageDown.gameObject.SetActive(downArrow.gameObject.activeInHierarchy);
                }

                // Left is checked before right, so at most one page turn happens per frame;
                // ShowNextPage itself refuses to go past the last page.
                if (_player.GetButtonDown("CatalogPageLeft") && currentPage > 0)
                {
                    ShowPreviousPage();
                }
                else if (_player.GetButtonDown("CatalogPageRight") && currentPage < _maxPages)
                {
                    ShowNextPage();
                }
            }
            else
            {
                // Without focus both glyphs are hidden.
                if (controllerButtonImageUp != null)
                {
                    controllerButtonImageUp.gameObject.SetActive(false);
                }

                if (controllerButtonImageDown != null)
                {
                    controllerButtonImageDown.gameObject.SetActive(false);
                }
            }
        }

        #endregion
        
        /// <summary>
        /// Recomputes glyph visibility when the input type changes; unlike Update, only
        /// selectableParentEntity being selected counts as focus here, and Update re-evaluates the
        /// glyphs every frame under controller input.
        /// </summary>
        private void InputTypeChanged()
        {
            if (controllerButtonImageUp != null)
            {
                controllerButtonImageUp.gameObject.SetActive(!ControllerInputManager.IsPointerBased && upArrow.gameObject.activeInHierarchy && EventSystem.current.currentSelectedGameObject == selectableParentEntity);
            }

            if (controllerButtonImageDown != null)
            {
                controllerButtonImageDown.gameObject.SetActive(!ControllerInputManager.IsPointerBased && downArrow.gameObject.activeInHierarchy && EventSystem.current.currentSelectedGameObject == selectableParentEntity);
            }
        }

        /// <summary>
        /// Starts flat paging over the given icons: earlier elements are destroyed, every new icon
        /// is hidden, and page 0 is shown. With 12 icons and objectsPerPage 5 there are (12 - 1) /
        /// 5 + 1 = 3 pages; an empty list also gives 1 page, because -1 / 5 truncates to 0.
        /// </summary>
        public void Initialize(List<GameObject> icons)
        {
            ClearInternalContainers();

            if (icons != null)
            {
                _elements = icons;
                _maxPages = (icons.Count - 1) / objectsPerPage + 1;
            }
            else
            {
                _elements = new List<GameObject>();
                _maxPages = 1;
            }
            
            // Page 0 is always shown first, so only the down arrow can apply, and only when there
            // is more than one page.
            upArrow.gameObject.SetActive(false);
            downArrow.gameObject.SetActive(_maxPages != 1);

            foreach (var element in _elements)
            {
                element.SetActive(false);
                
                if (navigableIcons)
                    _selectables.Add(element.GetComponent<Selectable>());
            }
            
            // Navigation is built after every selectable has been collected, so each neighbour
            // link points into the final list.
            if (navigableIcons)
                BuildNavigation();

            currentPage = 0;

            ShowPage(0);
        }

        /// <summary>
        /// Prepares category paging: destroys all current elements, clears the container's
        /// selection, and drops every category name, bound and precomputed page, leaving 0 pages.
        /// Call it before the first CreateCategory.
        /// </summary>
        public void ClearCategories()
        {
            if (_elements == null)
            {
                _elements = new List<GameObject>();
            }
            else
            {
                foreach (var elem in _elements)
                {
                    Destroy(elem);
                }
                
                _elements.Clear();
            }

            // Falls back to a component on this object itself when none has been found yet.
            if (_selectableObjectContainer == null)
            {
                _selectableObjectContainer = GetComponent<SelectableObjectContainer>();
            }
            _selectableObjectContainer.selectableObject = null;
            
            _selectables.Clear();
            _categoryIndexBounds.Clear();
            _categoryNames.Clear();
            _precalculatedPageHigherBounds.Clear();
            _maxPages = 0;
        }

        /// <summary>
        /// Appends pages for a new category of listSize items that starts at element index
        /// lastIndex, after existing page lastPage (-1 when there are none). Each page holds
        /// objectsPerPage items and the last holds the remainder. With objectsPerPage 5, a first
        /// category of 12 adds pages 0, 1 and 2 ending at 5, 10 and 12; a following category of 3
        /// then adds page 3 ending at 15.
        /// </summary>
        private void PrecalculatePages(int lastPage, int lastIndex, int listSize)
        {
            // A category that fits on one page gets a single page; with listSize 0 that page ends
            // where it starts and holds nothing.
            if (listSize <= objectsPerPage)
            {
                _precalculatedPageHigherBounds.Add(lastPage + 1, listSize + lastIndex);
                return;
            }
            
            if (lastPage < -1) return;
            
            var modSize = listSize;
            var page = lastPage;
            
            // The new pages continue from the previous page's end, which equals the category's
            // start index.
            var prevPageIndex = lastPage == -1 ? 0 : _precalculatedPageHigherBounds[lastPage];

            while (modSize > 0)
            {
                // The final chunk takes whatever is left when fewer than objectsPerPage items
                // remain.
                var size = modSize >= objectsPerPage ? objectsPerPage : modSize;
                _precalculatedPageHigherBounds.Add(++page, prevPageIndex + size);
                
                prevPageIndex += size;
                modSize -= objectsPerPage;
            }
        }

        /// <summary>
        /// Appends a category of icons after the existing ones: records its end index and name,
        /// precomputes its pages, hides its icons, collects their selectables, and then shows page
        /// 0. From here on the carousel owns the icons, and ClearCategories destroys them.
        /// </summary>
        public void CreateCategory(List<GameObject> icons, string categoryName)
        {
            if (_elements == null)
            {
                _elements = new List<GameObject>();
            }
            
            // The previous category's end index is this category's start index in _elements.
            var lastElem = _categoryIndexBounds.Count > 0 ? _categoryIndexBounds[^1] : 0;
            _categoryIndexBounds.Add(icons.Count + lastElem);

            if (_precalculatedPageHigherBounds.Count > 0)
            {
                // Page keys run from 0 without gaps, so Count - 1 is the last existing page.
                PrecalculatePages(_precalculatedPageHigherBounds.Count - 1, lastElem, icons.Count);
            }
            else
            {
                PrecalculatePages(-1, 0, icons.Count);
            }

            _categoryNames.Add(categoryName);

            _elements.AddRange(icons);
            _maxPages = _precalculatedPageHigherBounds.Count;

            foreach (var element in icons)
            {
                element.SetActive(false);
                
                if (navigableIcons)
                    _selectables.Add(element.GetComponent<Selectable>());
            }

            currentPage = 0;
            
            ResolveArrowState();
            ShowPage(0);
        }

        /// <summary>
        /// Destroys any existing elements, finds the SelectableObjectContainer in the children
        /// again, and empties the selectables ahead of flat repopulation.
        /// </summary>
        private void ClearInternalContainers()
        {
            if (_elements != null)
            {
                ClearIcons();
            }
            else
            {
                _elements = new List<GameObject>();
            }
            
            _selectableObjectContainer = GetComponentInChildren<SelectableObjectContainer>();
            _selectables.Clear();
        }

        /// <summary>
        /// Links selectables in flat mode. Left and right step through the whole list, crossing
        /// page borders, while up and down jump by iconsPerRow only when the target lies in the
        /// same block of objectsPerPage. With objectsPerPage 14 and iconsPerRow 7, index 21 links
        /// up to 14, but index 15 gets no up link because 8 is on the previous page.
        /// </summary>
        public void BuildNavigation()
        {
            for (var i = 0; i < _selectables.Count; i++)
            {
                var navigation = new Navigation
                {
                    mode = Navigation.Mode.Explicit
                };

                if (_selectables.Count > i + 1)
                {
                    navigation.selectOnRight = _selectables[i + 1];
                }

                if (i > 0)
                {
                    navigation.selectOnLeft = _selectables[i - 1];
                }
                
                if (i - iconsPerRow >= 0)
                {
                    var startIdx = i / objectsPerPage * objectsPerPage;
                    if (i - iconsPerRow >= startIdx)
                    {
                        navigation.selectOnUp = _selectables[i - iconsPerRow];
                    }
                }

                if (i + iconsPerRow < _selectables.Count)
                {
                    var endIdx = (i / objectsPerPage + 1) * objectsPerPage;
                    if (i + iconsPerRow < endIdx)
                    {
                        navigation.selectOnDown = _selectables[i + iconsPerRow];
                    }
                }

                _selectables[i].navigation = navigation;
            }
        }

        /// <summary>
        /// Links selectables in category mode one page at a time, so no link crosses a page border.
        /// It indexes _selectables by element index, so it needs one selectable per element, which
        /// CreateCategory only collects when navigableIcons is set. It must also run after the last
        /// CreateCategory.
        /// </summary>
        public void BuildNavigationPreprocessedPages()
        {
            for (var k = 0; k < _precalculatedPageHigherBounds.Count; k++)
            {
                var lastIdx = k == 0 ? 0 : _precalculatedPageHigherBounds[k - 1];
                var upperBound = _precalculatedPageHigherBounds[k];

                for (var i = lastIdx; i < upperBound; i++)
                {
                    // itemsInRow is iconsPerRow unless fewer items remain; in that case i +
                    // itemsInRow reaches upperBound and no down link is set. For a page covering 0
                    // to 12 with iconsPerRow 7, index 4 links down to 11 and index 5 gets no down
                    // link.
                    var itemsInRow = upperBound - i >= iconsPerRow ? iconsPerRow : upperBound - i;
                    var navigation = new Navigation
                    {
                        mode = Navigation.Mode.Explicit
                    };

                    if (upperBound > i + 1)
                    {
                        navigation.selectOnRight = _selectables[i + 1];
                    }

                    if (i > lastIdx)
                    {
                        navigation.selectOnLeft = _selectables[i - 1];
                    }

                    // Up links stay within the current page.
                    if (i - iconsPerRow >= lastIdx && i - iconsPerRow >= 0)
                    {
                        navigation.selectOnUp = _selectables[i - iconsPerRow];
                    }

                    if (i + itemsInRow < upperBound)
                    {
                        navigation.selectOnDown = _selectables[i + iconsPerRow];
                    }

                    _selectables[i].navigation = navigation;
                }
            }
        }

        #region Arrow navigation

        /// <summary>
        /// Does nothing on the last page; otherwise it shows the next page, updates the arrows, and
        /// selects the page's first object so controller focus follows the page.
        /// </summary>
        private void ShowNextPage()
        {
            if (currentPage == _maxPages - 1)
            {
                return;
            }

            currentPage = Mathf.Clamp(++currentPage, 0, _maxPages - 1);

            ShowPage(currentPage);
            ResolveArrowState();
            SelectFirstVisibleObject();
        }

        private void ShowPreviousPage()
        {
            if (currentPage == 0)
            {
                return;
            }

            currentPage = Mathf.Clamp(--currentPage, 0, _maxPages - 1);

            ShowPage(currentPage);
            ResolveArrowState();
            SelectFirstVisibleObject();
        }

        #endregion

        /// <summary>
        /// Selects the first object of the current page: in category mode the selectable at the
        /// previous page's end index, in flat mode the element at objectsPerPage * currentPage.
        /// </summary>
        public void SelectFirstVisibleObject()
        {
            if (_precalculatedPageHigherBounds.Count > 0)
            {
                EventSystem.current.SetSelectedGameObject(currentPage == 0
                    ? _selectables[0].gameObject
                    : _selectables[_precalculatedPageHigherBounds[currentPage - 1]].gameObject);
            }
            else
            {
                EventSystem.current.SetSelectedGameObject(_elements[objectsPerPage * currentPage]);
            }
        }

        #region Direct management

        /// <summary>
        /// Appends an element in flat mode, recomputes the page count, and jumps to the last page,
        /// where the new element appears.
        /// </summary>
        public void AddElement(GameObject element)
        {
            _elements.Add(element);
            
            if (navigableIcons)
                _selectables.Add(element.GetComponent<Selectable>());

            _maxPages = (_elements.Count - 1) / objectsPerPage + 1;
            
            ShowPage(_maxPages - 1);
            ResolveArrowState();
            
            if (navigableIcons)
                BuildNavigation();
        }

        /// <summary>
        /// Removes an element in flat mode, recomputes the page count, and steps back when the
        /// current page no longer exists. With 11 elements on page 2, removing one leaves 2 pages,
        /// so page 1 is shown.
        /// </summary>
        public void RemoveElement(GameObject elem)
        {
            _elements.Remove(elem);
            
            if (navigableIcons)
                _selectables.Remove(elem.GetComponent<Selectable>());

            _maxPages = (_elements.Count - 1) / objectsPerPage + 1;
            if (currentPage >= _maxPages)
            {
                currentPage = _maxPages - 1;
            }

            ShowPage(currentPage);
            ResolveArrowState();
            
            if (navigableIcons)
                BuildNavigation();
        }

        public void RemoveAllElements()
        {
            Initialize(null);
        }

        #endregion

        /// <summary>
        /// Hides every element, then activates those of the requested page, updates the category
        /// heading, hands the page's first element to the SelectableObjectContainer, and records
        /// the page.
        /// </summary>
        public void ShowPage(int page)
        {
            if (_elements == null)
            {
                _elements = new List<GameObject>();
            }

            foreach (var elem in _elements)
            {
                elem.SetActive(false);
            }

            _currentlyVisibleElements.Clear();

            int lowerBound, upperBound;
            if (_precalculatedPageHigherBounds.Count == 0)
            {
                // Flat mode: with 12 elements and objectsPerPage 5, page 2 covers 10 to 12. With
                // no elements, Mathf.Clamp(0, 0, -1) returns -1, and the check below then returns
                // early with everything hidden and currentPage unchanged.
                lowerBound = Mathf.Clamp(page * objectsPerPage, 0, _elements.Count - 1);
                upperBound = lowerBound + objectsPerPage >= _elements.Count
                    ? _elements.Count
                    : lowerBound + objectsPerPage;
            }
            else
            {
                // Category mode: the page runs from the previous page's end to its own end.
                if (page == 0)
                {
                    lowerBound = 0;
                    upperBound = _precalculatedPageHigherBounds[0];
                }
                else
                {
                    lowerBound = _precalculatedPageHigherBounds[page - 1];
                    upperBound = _precalculatedPageHigherBounds[page];
                }
            }

            if (lowerBound < 0)
            {
                return;
            }

            // The heading shows the first category whose end index exceeds the page's start, which
            // is the category holding the page's first element. With ends 12 and 15, a page
            // starting at 12 shows the second name.
            for (var i = 0; i < _categoryIndexBounds.Count; i++)
            {
                if (lowerBound >= _categoryIndexBounds[i]) continue;
                
                categoryText.text = _categoryNames[i];
                // Skip the remaining check, since only the 1 category text should be set
                break;
            }
            
            for (var i = lowerBound; i < upperBound; i++)
            {
                var icon = _elements[i];

                icon.gameObject.SetActive(true);
                _currentlyVisibleElements.Add(icon);
            }
            
            if (_selectableObjectContainer == null)
            {
                _selectableObjectContainer = GetComponent<SelectableObjectContainer>();
            }

            if (_selectableObjectContainer != null)
            {
                _selectableObjectContainer.selectableObject = _elements[lowerBound];
            }
            
            currentPage = page;

            ResolveArrowState();
        }

        /// <summary>
        /// Destroys every element and empties the list, since the carousel owns these objects.
        /// </summary>
        private void ClearIcons()
        {
            if (_elements == null) return;
            
            foreach (var icon in _elements)
            {
                Destroy(icon);
            }

            _elements.Clear();
        }

        /// <summary>
        /// Up is hidden on the first page and down on the last. With 0 pages, as after
        /// ClearCategories, _maxPages - 1 is -1, so down stays visible on page 0.
        /// </summary>
        private void ResolveArrowState()
        {
            upArrow.gameObject.SetActive(currentPage != 0);
            downArrow.gameObject.SetActive(currentPage != _maxPages - 1);
        }
    }
}
