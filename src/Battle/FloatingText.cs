using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Battle
{
    /// <summary>
    /// A number that floats up from an enemy or the player and fades away; each is a copy made for
    /// one hit, and it removes itself when done.
    /// </summary>
    public class FloatingText : MonoBehaviour
    {
        [SerializeField] private TMP_Text _text;
        [SerializeField] private float _riseDistance = 1f;
        [SerializeField] private float _duration = 0.8f;

        private TMP_Text Text => _text != null ? _text : (_text = GetComponentInChildren<TMP_Text>(true));

        public void SetColor(Color color)
        {
            if (Text != null) Text.color = color;
        }

        /// <param name="unscaledTime">Keeps moving while the game is paused or slowed (the player's numbers, shown at death).</param>
        public void Activate(string text, bool unscaledTime = false)
        {
            if (Text != null) Text.text = text;
            gameObject.SetActive(true);
            transform.DOMoveY(transform.position.y + _riseDistance, _duration).SetEase(Ease.OutCubic).SetUpdate(unscaledTime);
            if (Text != null)
            {
                Text.DOFade(0f, _duration).SetEase(Ease.InCubic).SetUpdate(unscaledTime).onComplete += Finish;
            }
            else
            {
                Destroy(gameObject, _duration);
            }
        }

        private void Finish()
        {
            if (this != null) Destroy(gameObject);
        }
    }
}
