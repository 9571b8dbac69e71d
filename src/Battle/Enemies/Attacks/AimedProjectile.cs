/*
 * Straight enemy projectile that also moves vertically, so it travels directly to the target point
 * instead of along a horizontal line. Position is shifted by the firing offsets, the sprite is
 * rotated along the path, and matching X and Y tweens run for the same duration.
 */
using DG.Tweening;
using UnityEngine;

namespace Battle.Enemies.Attacks
{
    public class AimedProjectile : StraightProjectile
    {
        public override void Fire(Vector3 target, Vector3 projectileStartOffset)
        {
            HasHitDestination = false;
            transform.position += FiringOffset + projectileStartOffset;

            _target = target;
            // Points the local right axis from the target back toward the projectile.
            transform.right = transform.position - _target;
            // Duration comes from the horizontal gap only, which is positive when the target is to
            // the left. Both tweens share it, so the path is a straight line. Arrival is signalled
            // from the X tween.
            float duration = (transform.position.x - target.x) / Speed;
            transform.DOMoveY(target.y, duration).SetEase(Ease.Linear);
            transform.DOMoveX(target.x, duration).SetEase(Ease.Linear).onComplete += MoveComplete;
        }
    }
}
