/*
 * Slides the shop panel vertically with DOTween. MoveIn records the panel's current anchored y and
 * eases it to y -10, and MoveBack eases it back to the recorded y.
 */
using DG.Tweening;
using UnityEngine;

namespace Scenarios.Shop
{
    public class ShopUIMove : MonoBehaviour
    {
        public float animationDuration = 2.5f;

        /// <summary>
        /// Set only in MoveIn, so MoveBack returns to the right place only if MoveIn ran first.
        /// </summary>
        private float startingPos;
    
        public Tween MoveIn()
        {
            RectTransform rect = GetComponent<RectTransform>();
            startingPos = rect.anchoredPosition.y;
            return DOTween.To(()=> rect.anchoredPosition, v => rect.anchoredPosition = v, new Vector2(rect.anchoredPosition.x, -10), animationDuration).SetEase(Ease.OutQuint);
        }

        public Tween MoveBack()
        {
            RectTransform rect = GetComponent<RectTransform>();
            return DOTween.To(()=> rect.anchoredPosition, v => rect.anchoredPosition = v, new Vector2(rect.anchoredPosition.x,startingPos), animationDuration).SetEase(Ease.InQuint);
        }
    }
}
