using UnityEngine;

namespace PeglinUI.ControllerSupport
{
    /// <summary>
    /// Marks a panel for controller focus and holds the object in it to select when the focus moves
    /// into the panel; the panel's owner keeps it up to date as its items change.
    /// </summary>
    public class SelectableObjectContainer : MonoBehaviour
    {
        public GameObject selectableObject;
    }
}
