/*
 * A board peg that pushes balls away instead of being cleared. When a non-dummy ball touches it,
 * it raises the bouncer hit and activation events, plays its feedbacks and checks relic buffs. A
 * firing ball also gets multihit handling and a push away from the peg's center. Awake and Start
 * fetch the feedback and child sprite components and record the resting scale that the squash
 * tween returns to. Update pins rotation every frame. The reset, conversion, slime, removal and
 * hide overrides are empty, so board-wide peg operations leave it as it is.
 */
using Battle.Pachinko;
using DG.Tweening;
using MoreMountains.Feedbacks;
using Relics;
using UnityEngine;

namespace Battle
{
    public class BouncerPeg : Peg
    {
        /// <summary>
        /// Impulse size for the normal push; the relic pushes use the larger constant below
        /// instead.
        /// </summary>
        private float BouncerForce = 250f;
        [Header("Bouncer Peg Properties")]
        private const float BOMB_RELIC_FLING_FORCE = 450f;
        private SpriteRenderer _renderer;
        protected MMFeedbacks _feedbacks;

        //Store this on awake so when resetting we don't grow until infinity.
        private Vector3 _initialScale = Vector3.one * 3f;
        public Vector3 _bounceScale = Vector3.one * 3.5f;

        protected override void Awake()
        {
            base.Awake();
            _feedbacks = GetComponent<MMFeedbacks>();
            _renderer = GetComponentInChildren<SpriteRenderer>();
        }

        void Start()
        {
            // Overwrites the default of 3 with the peg's real scale. The tween, however, scales
            // the child renderer's transform, not this one.
            _initialScale = transform.localScale;
        }

        void Update()
        {
            //Keep the angle zeroed out so it doesn't topple over.
            transform.rotation = Quaternion.identity;
        }

        void OnCollisionEnter2D(Collision2D collision)
        {
            // A collider without a PachinkoBall yields null, which DoPegCollision rejects
            // immediately.
            this.DoPegCollision(collision.collider.GetComponent<PachinkoBall>());
        }

        override public void PegActivated(bool playAudio = true)
        {
            // An inactive bouncer raises no events, audio or relic checks.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            OnPegHit(PegType.BOUNCER, this);
            OnPegActivated?.Invoke(PegType.BOUNCER, this);

            if (playAudio) OnPegAudioRequest?.Invoke(pegType);

            //Play juicy enhancement animations.
            if (_feedbacks != null) _feedbacks.PlayFeedbacks();

            //We use this instead of OnPegRelicBuff event so we can trigger hit relic buffs while saying Bouncer
            CheckForRelicBuff();
        }

        public override void Reset(bool criticalHitActive = false)
        {
            // Do nothing
        }

        public override void ConvertPegToType(PegType type)
        {
            // Do nothing
        }

        public override void ApplySlimeToPeg(SlimeType sType)
        {
            // Do nothing
        }

        public override void RemoveIfCleared()
        {
            // Do nothing
        }

        protected override void HidePeg()
        {
            // Do nothing
        }

        public void Disable()
        {
            gameObject.SetActive(false);
        }

        public override bool IsDelayedDeath() { return false; }

        /// <summary>
        /// Returning false for every type and slime keeps the bouncer from being picked for
        /// conversion.
        /// </summary>
        public override bool SupportsPegType(PegType pType, SlimeType sType = SlimeType.None) { return false; }

        /// <summary>
        /// True only when a collider exists and is switched off; a missing collider counts as
        /// enabled.
        /// </summary>
        public override bool IsDisabled()
        {
            return _collider != null && !_collider.enabled;
        }

        public override void DoPegCollision(PachinkoBall pachinko, CollisionType cType = CollisionType.COLLIDER)
        {
            // Dummy balls and non-ball colliders trigger nothing, not even the activation events.
            if (pachinko == null || pachinko.IsDummy) return;
            PegActivated(true);

            // Non-firing balls still activate the peg above but get no multihit, push or buff.
            if (!pachinko.IsFiring()) //Do not damage if dummy or not firing/damagable
                return;

            var multihit = pachinko.gameObject.GetComponent<Battle.Pachinko.Multihit>();
            if (multihit != null && multihit.multihitLevel > 0)
                OnPegMultihit(pegType, this, multihit.multihitLevel);

            if (cType == CollisionType.COLLIDER)
            {
                // The push direction points from the peg center to the ball, so the ball is shoved
                // straight outward.
                Vector2 dir = pachinko.transform.position - transform.position;

                // The relics are tried in order: the legacy meteorite first, then bomb force only
                // for a meteorite-enabled ball. Either one replaces the normal push with the 450
                // impulse and skips the squash tween.
                if (relicManager.AttemptUseRelic(RelicEffect.LEGACY_METEORITE))
                {
                    pachinko.gameObject.GetComponent<Rigidbody2D>().AddForce(dir.normalized * BOMB_RELIC_FLING_FORCE);
                }
                else if (pachinko.meteoriteEnabled && relicManager.AttemptUseRelic(RelicEffect.BOMB_FORCE_ALWAYS))
                {
                    pachinko.gameObject.GetComponent<Rigidbody2D>().AddForce(dir.normalized * BOMB_RELIC_FLING_FORCE);
                }
                else
                {
                    OnPegAudioRequest?.Invoke(pegType);
                    // Squash tween, for a resting scale of 3: it jumps to 2.7, grows linearly to
                    // 3.5 over 0.25s, then settles elastically back to 3 over 0.15s.
                    var sequence = DOTween.Sequence();
                    sequence.Append(
                        _renderer.transform.DOScale(_bounceScale, .25f).From(_initialScale * 0.9f).SetEase(Ease.Linear)
                    );
                    sequence.Append(
                        _renderer.transform.DOScale(_initialScale, .15f).SetEase(Ease.OutElastic)
                    );
                    pachinko.gameObject.GetComponent<Rigidbody2D>().AddForce(dir.normalized * BouncerForce);
                }
            }

            if (_renderer == null)
            {
                return;
            }

            // Only reached when a child sprite renderer was found in Awake.
            CheckForPachinkoBuff(pachinko);
        }

        /// <summary>
        /// Fixed magnet strength of 1.1 for this peg type.
        /// </summary>
        override public float GetMagnetForce() { return 1.1f; }
        public override void ResetHitCount() { return; }

    }

}
