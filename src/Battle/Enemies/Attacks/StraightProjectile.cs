/*
 * Enemy projectile that flies horizontally at a constant speed to the target's x position. Its y
 * position stays where it started. It can optionally spin through its Rigidbody2D, and it
 * deactivates itself on arrival. It also provides the shared arrival handler used by the aimed
 * variant.
 */
using DG.Tweening;
using UnityEngine;

namespace Battle.Enemies.Attacks
{
    public class StraightProjectile : Projectile
    {
        public float Speed = 1f;
        /// <summary>
        /// Added to the current position at fire time on top of the caller's offset. The default
        /// starts the shot one unit left and half a unit up.
        /// </summary>
        public Vector3 FiringOffset = new Vector3(-1f, 0.5f);

        /// <summary>
        /// Spin is applied only when this is positive, so the default of -1 turns it off.
        /// </summary>
        public float rotateForce = -1f;
        protected Vector3 _target;

        public override void Fire(Vector3 target, Vector3 projectileStartOffset)
        {
            HasHitDestination = false;
            transform.position += FiringOffset + projectileStartOffset;

            _target = target;
            // Distance is measured after the offset shift. For example, from x 4 to x 0 at speed
            // 2, the flight takes 2 seconds.
            float duration = (transform.position.x - target.x) / Speed;
            transform.DOMoveX(target.x, duration).SetEase(Ease.Linear).onComplete += MoveComplete;

            if (rotateForce > 0) {
                Rigidbody2D rb = GetComponent<Rigidbody2D>();
                if (rb != null) {
                    // The torque is negated, so a positive rotateForce spins the projectile
                    // clockwise.
                    rb.AddTorque(-rotateForce);
                }
            }
        }

        /// <summary>
        /// Marks arrival and hides the projectile. Both straight variants register this on their X
        /// tween.
        /// </summary>
        protected void MoveComplete()
        {
            HasHitDestination = true;
            gameObject.SetActive(false);
        }
    }
}
