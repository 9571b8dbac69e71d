/*
 * Bobs an object up and down forever around its starting local height. With moveHeight 2 at y 0 it
 * runs linearly from 1 to -1 in topToBottomDuration, then back. Disabling kills its tweens.
 */
using DG.Tweening;
using UnityEngine;

namespace Battle.EnemyBehaviours
{
    public class SinMoveTween : MonoBehaviour
    {
        public float moveHeight = 2f;
        public float topToBottomDuration = 1f;

        // Start is called before the first frame update
        void Start()
        {
            var startingHeight = transform.localPosition.y + (moveHeight/2);
            
            transform.DOLocalMoveY(startingHeight - moveHeight, topToBottomDuration).From(startingHeight).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
            
        }

        void OnDisable()
        {
            transform.DOKill();
        }
    }
}
