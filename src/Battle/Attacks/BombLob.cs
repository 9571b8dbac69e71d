/*
 * Drives one thrown bomb. Shoot gives it a random push and an endless spin, and the first
 * collision freezes it and starts the explosion coroutine. That coroutine fires the static
 * explosion event shared by all bombs and this bomb's own completion callback, then destroys the
 * object. OnEnable must run before Shoot, since it caches the components Shoot and the collision
 * handler use.
 */
using System.Collections;
using System.Collections.Generic;
using Audio;
using DG.Tweening;
using UnityEngine;

namespace Battle.Attacks
{
    /// <summary>
    /// Managed bomb movement and explosion
    /// </summary>
    public class BombLob : MonoBehaviour
    {
        public delegate void BombExplosionPoint();
        public static BombExplosionPoint OnBombExplosionPoint;
        
        public delegate void BombTossComplete(BombLob bomb);
        public BombTossComplete OnBombTossComplete;
        
        protected Animator _animator;
        protected AudioSource _audioSource;
        protected Rigidbody2D _rb;
        protected Collider2D _collider;

        public Vector2 detonateVolMinMax = new Vector2(0.1f, 0.5f);
        public Vector2 bombThrowForceMin = new Vector2(160, 180);
        public Vector2 bombThrowForceMax = new Vector2(180, 220);

        // are the bombs in bombup rigged to always hit the middle, and deal their max damage?
        public bool isRigged = false;

        private Tween _rotateTween;

        private void OnEnable()
        {
            _animator = GetComponent<Animator>();
            _audioSource = GetComponent<AudioSource>();
            _rb = GetComponent<Rigidbody2D>();
            _collider = GetComponent<Collider2D>();
        }

        public void Shoot(bool inBoss = false, int totalThrown = 1)
        {
            // Volume falls with the number of bombs thrown and is clamped to detonateVolMinMax: 4
            // bombs give 1/4 = 0.25, inside 0.1..0.5, while a single bomb gives 1, clamped down to
            // 0.5.
            _audioSource.volume = Mathf.Clamp(1 / (float)totalThrown, detonateVolMinMax.x, detonateVolMinMax.y);

            // In a boss fight both ranges collapse to one value, so the force is fixed at (100,
            // 120); otherwise each axis is drawn between the matching components of the min and
            // max vectors.
            Vector2 force = inBoss ? 
                new Vector2(Random.Range(100f, 100f), Random.Range(120f, 120f))
                : new Vector2(Random.Range(bombThrowForceMin.x, bombThrowForceMax.x), Random.Range(bombThrowForceMin.y, bombThrowForceMax.y));
            _rb.AddForce(force);
            
            Rotate();
        }
        
        private void OnCollisionEnter2D(Collision2D collision)
        {
            // Stops the body and disables the collider, so the bomb stays where it landed and no
            // further collision starts a second explosion.
            _rb.velocity = Vector2.zero;
            _rb.angularVelocity = 0;
            _rb.isKinematic = true;
            _collider.enabled = false;
            StartCoroutine(Explode());
        }

        private void Rotate()
        {
            // Relative -360 degree turns, looped incrementally without end; the tween is killed
            // when Explode starts.
            _rotateTween = transform
                .DORotate(new Vector3(0, 0, -360), Random.Range(0.5f, 0.75f), RotateMode.FastBeyond360)
                .SetRelative()
                .SetLoops(-1, LoopType.Incremental)
                .SetEase(Ease.Linear);
        }
        
        private IEnumerator Explode()
        {
            _rotateTween?.Kill();
            
            _animator.SetTrigger("explode");
            // The events fire 0.3 s into the explode animation, and the object is destroyed 0.35 s
            // after that.
            yield return new WaitForSeconds(0.3f);
            
            OnBombExplosionPoint?.Invoke();
            OnBombTossComplete?.Invoke(this);
            
            yield return new WaitForSeconds(0.35f);
            
            Destroy(gameObject);
        }
        
    } // class
} // namespace
