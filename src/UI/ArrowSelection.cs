using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Shows a pointing arrow beside an item while the event system has the item selected. The
    /// item is the nearest Selectable at or above this object.
    /// </summary>
    public class ArrowSelection : MonoBehaviour
    {
        /// <summary>
        /// Set by whoever creates the item; with none, the arrow stays hidden.
        /// </summary>
        public RewiredEventSystem rewiredEventSystem;

        /// <summary>
        /// A child object, since an arrow on this object would stop its own updates when hidden.
        /// </summary>
        [SerializeField] GameObject _arrow;

        private GameObject _item;

        private void Start()
        {
            Selectable selectable = GetComponentInParent<Selectable>();
            _item = selectable != null ? selectable.gameObject : gameObject;
            UpdateArrow();
        }

        private void Update()
        {
            UpdateArrow();
        }

        private void UpdateArrow()
        {
            if (_arrow == null)
            {
                return;
            }
            bool selected = rewiredEventSystem != null && _item != null && rewiredEventSystem.currentSelectedGameObject == _item;
            if (_arrow.activeSelf != selected)
            {
                _arrow.SetActive(selected);
            }
        }
    }
}
