using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Tells the UI audio that its button was clicked (by pointer or submit). While disabled, as
    /// SimpleCostText leaves it on an unaffordable button, the click sound is not asked for.
    /// OnUIButtonCustomSfx lets any code ask for a sound of its own in place of the click.
    /// </summary>
    public class UIButtonClickEventDispatcher : MonoBehaviour, IPointerClickHandler, ISubmitHandler
    {
        public delegate void UIButtonClicked();
        public static UIButtonClicked OnUIButtonClicked = () => { };

        public delegate void UIButtonCustomSfx(AudioClip clip);
        /// <summary>
        /// Initialized to an empty delegate, since callers invoke it directly.
        /// </summary>
        public static UIButtonCustomSfx OnUIButtonCustomSfx = (clip) => { };

        /// <summary>
        /// Optional; played in place of the common click sound.
        /// </summary>
        [SerializeField] AudioClip _customClickSfx;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                Dispatch();
            }
        }

        public void OnSubmit(BaseEventData eventData)
        {
            Dispatch();
        }

        private void Dispatch()
        {
            Selectable selectable = GetComponent<Selectable>();
            if (selectable != null && !selectable.interactable)
            {
                return;
            }
            if (_customClickSfx != null)
            {
                OnUIButtonCustomSfx?.Invoke(_customClickSfx);
            }
            else
            {
                OnUIButtonClicked?.Invoke();
            }
        }
    }
}
