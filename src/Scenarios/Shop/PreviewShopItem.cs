/*
 * Shows an enlarged preview of whichever shop item is hovered. It listens to the static
 * ShopItem.OnShopItemHover event while enabled. On each hover it copies the item's sprite and tint
 * into a child SpriteRenderer, moves the sprite child up or down to fit the box, and tweens this
 * object's scale up from zero to the item's scale.
 */
using Battle.Attacks;
using Currency;
using DG.Tweening;
using PeglinUI.PostBattle;
using Relics;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Scenarios.Shop
{
    public class PreviewShopItem : MonoBehaviour
    {
        #region PROPERTIES

        [FormerlySerializedAs("_relicSpriteChild")] public Transform spriteChild;
        private SpriteRenderer _spriteRenderer;

        private static Vector3 SCALE_ZERO_STATE = new Vector3(0,0,1);

        /// <summary>
        /// Kept so a new hover can kill the running grow animation before starting another one.
        /// </summary>
        private Tween _scaleTween;
        private float _startY;
        #endregion

        #region UNITY_LIFECYCLE

        private void OnEnable()
        {
            // Cached on every enable; the true argument also finds a renderer on an inactive
            // child.
            _spriteRenderer = GetComponentInChildren<SpriteRenderer>(true);

            // Starts collapsed, so nothing shows until the first hover grows it.
            transform.localScale = SCALE_ZERO_STATE;
            _startY = spriteChild.position.y;
            ShopItem.OnShopItemHover += SetSpriteAndScaleUp;
        }

        private void OnDisable()
        {
            ShopItem.OnShopItemHover -= SetSpriteAndScaleUp;
        }

        #endregion

        #region METHODS

        private void SetSpriteAndScaleUp(IPurchasableItem item)
        {
            // Killing the old tween first lets rapid hovers restart cleanly from zero instead of
            // fighting over the scale.
            _scaleTween.Kill();
            _spriteRenderer.sprite = item.GetPurchasableImage();
            _spriteRenderer.color = item.GetSpriteColor();

            // Orbs return 1.5 times their renderer scale and are halved below, so they end at 0.75
            // of it; relics return one. Example: an orb renderer of height 1 gives 1.5, which is
            // at least 1.25, so the child sits at y 0.5 and the final height is 0.75.
            Vector3 normalScale = item.GetSpriteLocalScale();
            // adjust child position to be based around sprite pivot point 
            if (item is PurchasableOrb)
            {
                if (normalScale.y >= 1.25f)
                {
                    // orbs with large height need a special adjustment to fit in box
                    spriteChild.localPosition = new Vector3(spriteChild.localPosition.x, 0.5f);
                }
                else
                {
                    spriteChild.localPosition = new Vector3(spriteChild.localPosition.x, 1f);
                }
                normalScale *= .5f;
            }
            else
            {
                spriteChild.localPosition = new Vector3(spriteChild.localPosition.x, .5f);
            }
            
            // Scales this transform, not the sprite child, from (0,0,1) to the target over 0.2
            // seconds.
            _scaleTween = transform.DOScale(
                normalScale,
                .2f
            ).SetEase(Ease.OutQuint).From(SCALE_ZERO_STATE);

            
        }

        /// <summary>
        /// Editor aid that draws the preview sprite's world bounds in red once a renderer has been
        /// cached.
        /// </summary>
        private void OnDrawGizmos()
        {
            
            if (_spriteRenderer != null)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawWireCube(_spriteRenderer.bounds.center, _spriteRenderer.bounds.size);
            }
        }
        #endregion
    }
    
}
