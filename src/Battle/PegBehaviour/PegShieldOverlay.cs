/*
 * Counts hits on a shield over a peg, drives its animator with the count, and raises the shared
 * static OnShieldPegDestroyed callback when the shield breaks. TestShieldedOnActivated reports
 * whether a hit was still absorbed; Reset and OnEnable redraw the visuals from the current count.
 */
using Battle.Pachinko.Obstacles;
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class PegShieldOverlay : DisableFromPrediction
    {
        private int hitLimit = 4;
        public int hitCount;
        public bool isClaimed;

        private Animator _anim;
        private SpriteRenderer _rend;
        private static readonly int HitCountParam = Animator.StringToHash("HitCount");

        /// <summary>
        /// Static, so one handler list serves every shield; it starts as an empty method so Invoke
        /// has a target before anything subscribes.
        /// </summary>
        public static ShieldPegDestroyedEvent OnShieldPegDestroyed = DoNothing;

        public delegate void ShieldPegDestroyedEvent();

        private static void DoNothing()
        {
        }

        private void Awake()
        {
            _anim = GetComponent<Animator>();
            _rend = GetComponent<SpriteRenderer>();
        }

        private void OnEnable()
        {
            UpdateVisuals();
        }

        public void UpdateAlpha(float a)
        {
            if (_rend != null)
            {
                var col = _rend.color;
                col.a = a;
                _rend.color = col;
            }
        }

        public void Reset()
        {
            hitCount = 0;
            UpdateVisuals();
        }

        private void UpdateVisuals()
        {
            _anim.SetInteger(HitCountParam, hitCount);
            // The sprite is hidden once the count reaches hitLimit.
            _rend.enabled = hitCount < hitLimit;
        }

        public bool TestShieldedOnActivated()
        {
            // With hitLimit 4, hits one to four return true; the fifth raises the count to 5,
            // fires the event once and returns false, and later calls leave the count at 5 and
            // keep returning false.
            if (hitCount <= hitLimit)
            {
                hitCount++;
                _anim.SetInteger(HitCountParam, hitCount);

                if (hitCount > hitLimit)
                {
                    OnShieldPegDestroyed?.Invoke();
                }
            }

            return hitCount <= hitLimit;
        }

        public void BreakShieldPegImmediately()
        {
            // Sets the count past hitLimit, as the breaking hit does, so a later
            // TestShieldedOnActivated cannot raise the event a second time.
            hitCount = hitLimit + 1;
            _anim.SetInteger(HitCountParam, hitCount);
            OnShieldPegDestroyed?.Invoke();
        }
    }
}
