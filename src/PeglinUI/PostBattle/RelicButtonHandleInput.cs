using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PeglinUI.PostBattle
{
    /// <summary>
    /// A relic choice button under controller or keyboard navigation: the selection arrow marks
    /// the selected choice.
    /// </summary>
    public class RelicButtonHandleInput : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        public RectTransform selectionArrow;

        public void OnSelect(BaseEventData eventData)
        {
            if (selectionArrow != null)
            {
                selectionArrow.gameObject.SetActive(true);
            }
        }

        public void OnDeselect(BaseEventData eventData)
        {
            if (selectionArrow != null)
            {
                selectionArrow.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The layout moves the button while its panel grows, so the arrow is lined up under it
        /// again once the layout has settled.
        /// </summary>
        public void StartFixAlignmentRoutine()
        {
            if (isActiveAndEnabled)
            {
                StartCoroutine(FixAlignment());
            }
        }

        private IEnumerator FixAlignment()
        {
            // The layout is rebuilt at the end of the frame the panel finished growing in.
            yield return new WaitForEndOfFrame();
            if (selectionArrow != null)
            {
                Vector3 arrowPosition = selectionArrow.position;
                arrowPosition.x = transform.position.x;
                selectionArrow.position = arrowPosition;
            }
        }
    }
}
