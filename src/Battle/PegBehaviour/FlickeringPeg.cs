/*
 * Fades a peg's sprite in and out without end on a randomized DOTween loop. Each frame it moves
 * the GameObject between a colliding and a non-colliding layer depending on how visible the sprite
 * is, and passes the current alpha to the Peg's overlay. Start waits initialDelay and then starts
 * the loop only for pegs with no slime. Dummy copies, marked through SetDummyStatus, skip both the
 * loop and the per-frame layer switching.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class FlickeringPeg : MonoBehaviour, IDummiableLayerChanger
    {
        public int pegNoCollisionLayer = 17;
        public int pegCollisionLayer = 15;
        public float initialDelay = 0f;
        /// <summary>
        /// Are we starting from an alpha of 1 or 0?
        /// </summary>
        [Tooltip("Are we starting from an alpha of 1 or 0?")]
        public bool fromInvis = false;
        /// <summary>
        /// An alpha below this value makes the peg pass-through. For example, at alpha 0.15 Update
        /// picks pegNoCollisionLayer, and at 0.2 it picks pegCollisionLayer.
        /// </summary>
        private float _alphaCollisionThreshold = 0.2f;
        public float minDelay = 0.4f;
        public float maxDelay = 1.2f;
        public float fadeTime = 0.8f;

        private bool _isDummy = false;
        private Collider2D _collider = null;
        private Peg _peg;
        private SpriteRenderer _spriteRenderer = null;
        private Sequence _fadeSeq;
        [HideInInspector]
        public string id = "";

        private void Awake()
        {
            _collider = GetComponent<Collider2D>();
            _peg = GetComponent<Peg>();
            _spriteRenderer = GetComponent<SpriteRenderer>();
        }

        private void OnDisable()
        {
            StopFlicker();
        }

        void Start()
        {
            if (_isDummy)
            {
                return;
            }
            // Only non-dummy pegs get a new id; dummies keep the empty default.
            id = Guid.NewGuid().ToString();

            StartCoroutine(DelayStartSeq());
        }

        IEnumerator DelayStartSeq()
        {
            yield return new WaitForSeconds(initialDelay);
            // Dummy status is checked again because it can be set while the delay is running.
            if (!_isDummy && _spriteRenderer != null)
            {
                Peg peg = GetComponent<Peg>();
                if (peg != null && peg.slimeType == Peg.SlimeType.None)
                {
                    StartFlickerSequence();
                }
            }
        }

        public void StartFlickerSequence()
        {
            // The fade heads to the opposite end from the starting alpha, and the yoyo loop then
            // plays it back.
            float targetAlpha = (fromInvis) ? 1 : 0;
            _fadeSeq = DOTween.Sequence();
            // Both random pauses are chosen once when the sequence is built, so every loop repeats
            // the same timings.
            _fadeSeq.AppendInterval(UnityEngine.Random.Range(minDelay, maxDelay));
            _fadeSeq.Append(_spriteRenderer.DOFade(targetAlpha, fadeTime).SetEase(Ease.InOutSine));
            _fadeSeq.AppendInterval(UnityEngine.Random.Range(minDelay, maxDelay));
            // Yoyo with -1 loops plays pause, fade, pause forward, then backward, and keeps doing
            // so until Kill.
            _fadeSeq.SetLoops(-1, LoopType.Yoyo);
            _fadeSeq.Play();
        }

        public void StopFlicker()
        {
            // The null check is needed because OnDisable can run before any sequence has been
            // built, or for a dummy that never builds one.
            _fadeSeq?.Kill();
        }

        void Update()
        {
            if (_isDummy || _collider == null) return;

            float alpha = _spriteRenderer.color.a;
            bool enableCollider = _spriteRenderer.color.a >= _alphaCollisionThreshold;
            // Collision depends on the sprite's alpha rather than on the tween's state, so
            // anything else that changes the alpha also changes whether the peg collides.
            gameObject.layer = enableCollider ? pegCollisionLayer : pegNoCollisionLayer; // For collision layer
            _peg.UpdateOverlayAlpha(alpha);
        }

        public string GetId()
        {
            return id;
        }

        public void SetDummyStatus(bool status)
        {
            _isDummy = status;
            if (_fadeSeq != null && _isDummy)
            {
                _fadeSeq.Kill();
            }
        }

        public int GetLayer()
        {
            return gameObject.layer;
        }

        public void SetLayer(int layer)
        {
            gameObject.layer = layer;
        }
    }
}
