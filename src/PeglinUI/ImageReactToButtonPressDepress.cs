/*
 * Moves the attached Image's RectTransform up or down by 0.05 world units as its button changes
 * state. Select and Depress raise it, while Deselect and Press lower it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI
{
    [RequireComponent(typeof(Image))]
    public class ImageReactToButtonPressDepress : MonoBehaviour
    {
        Image _image;
        void Awake()
        {
            _image = GetComponent<Image>();
        }

        public void Select()
        {
            // Uses world position rather than anchored position, so the shift is 0.05 world units.
            // Calls cancel only in matching pairs: Select then Press leaves the image where it
            // started, while two Selects leave it 0.1 higher.
            Vector3 currPosition = _image.rectTransform.position;
            _image.rectTransform.position = new Vector3(currPosition.x, currPosition.y + 0.05f, currPosition.z);
        }

        public void Deselect()
        {
            Vector3 currPosition = _image.rectTransform.position;
            _image.rectTransform.position = new Vector3(currPosition.x, currPosition.y - 0.05f, currPosition.z);
        }

        public void Press()
        {
            Vector3 currPosition = _image.rectTransform.position;
            _image.rectTransform.position = new Vector3(currPosition.x, currPosition.y - 0.05f, currPosition.z);
        }

        public void Depress()
        {
            Vector3 currPosition = _image.rectTransform.position;
            _image.rectTransform.position = new Vector3(currPosition.x, currPosition.y + 0.05f, currPosition.z);
        }
    }


}
