/*
 * Enemy projectile that lobs toward the target. Linear horizontal motion and a rising-then-falling
 * vertical tween together make a hop. The arc height and flight time scale with horizontal
 * distance, within set limits, and the object hides itself when the horizontal move finishes.
 */
using DG.Tweening;
using UnityEngine;

namespace Battle.Enemies.Attacks
{
    public class ArcingProjectile : Projectile
    {
        public float MinFlightTime = 0.5f;
        public float MaxFlightTime = 1f;
        public float ArcHeight;
        public float Speed;
        private Vector3 _startPos;
        private Vector2 _targetPos;

        public override void Fire(Vector3 target, Vector3 projectileStartOffset)
        {
            HasHitDestination = false;

            Vector3 pos = transform.position;
            _startPos = pos + projectileStartOffset;
            _targetPos = target;
            float dist = Mathf.Abs(_targetPos.x - _startPos.x);
            // The arc is at most 30% of the horizontal distance. With a distance of 10 and
            // ArcHeight 2, the height is min(2, 3) = 2.
            float height = Mathf.Min(ArcHeight, dist * 0.3f);

            // For example, distance 10 and Speed 5 give 2 seconds, clamped down to MaxFlightTime
            // 1.
            float duration = Mathf.Clamp(dist / Speed, MinFlightTime, MaxFlightTime);
            transform.DOMoveX(_targetPos.x, duration).SetEase(Ease.Linear).onComplete += FireComplete;
            // The rise takes 48% of the flight, and the yoyo loop brings it back to the starting
            // height. The fall therefore ends at 96% of the flight, at the launch height rather
            // than the target's.
            transform.DOMoveY(pos.y + height, duration * 0.48f).SetEase(Ease.OutQuad).SetLoops(2, LoopType.Yoyo);
        }

        private void FireComplete()
        {
            HasHitDestination = true;
            gameObject.SetActive(false);
        }
    }
}
