using DG.Tweening;
using UnityEngine;

namespace Battle.Enemies
{
    /// <summary>
    /// A weak walking enemy that a bigger enemy can pull away (the demon wall eats it).
    /// </summary>
    public class FodderEnemy : WalkEnemy
    {
        /// <summary>
        /// Drags the enemy to the point at its walking speed, whatever its status effects; the
        /// caller owns what happens next. Returns the seconds the move takes.
        /// </summary>
        public float ForceMoveToPoint(Vector3 point)
        {
            float duration = Vector3.Distance(transform.position, point) / Mathf.Max(_walkSpeed, 0.01f);
            CurrentlyActing = true;
            transform.DOKill();
            transform.DOMove(point, duration).SetEase(Ease.InOutSine);
            return duration;
        }
    }
}
