using DG.Tweening;
using E;
using Peglin;
using Peglin.Achievements;
using UnityEngine;
using static Peglin.Achievements.AchievementData;

namespace PeglinUI.MainMenu
{
    /// <summary>
    /// One character on the select screen. It walks to a point and can play a drop-orb animation.
    /// The animation's event fires the shared static OnDropOrbAnimationTrigger with the drop
    /// position, and its finish ends the drop. A move asked for during a drop is held and run when
    /// the drop finishes. Clicks go out through OnClassMouseSelected.
    /// </summary>
    public class SelectableCharacter : MonoBehaviour
    {
        #region Data
        public delegate void ClassMouseSelectionAction(SelectableCharacter character);
        /// <summary>
        /// Starts as an empty handler, so invoking it works even with no subscriber.
        /// </summary>
        public ClassMouseSelectionAction OnClassMouseSelected = (a) => { };

        public delegate void OrbDropAction(Vector2 pos);
        /// <summary>
        /// Static, so one subscriber hears orb drops from every character.
        /// </summary>
        public static OrbDropAction OnDropOrbAnimationTrigger = (a) => { };

        public Peglin.ClassSystem.Class characterClass;
        public bool startsUnlocked;
        public AchievementId unlockAchievementId = AchievementId.POISON_AMOUNT_ON_ENEMY;
        public GameObject highlight;
        public float walkSpeed = 5f;
        public float loadoutShowcasePositionX = 9.5f;

        /// <summary>
        /// True from the start of MoveAndDropOrb until the drop animation reports it has finished.
        /// </summary>
        public bool droppingOrb => _droppingOrb;

        #endregion

        #region Unity Methods
        private void Awake()
        {
            _anim = GetComponentInChildren<Animator>();
            _animBroadcaster = GetComponentInChildren<AnimationEventBroadcaster>();
            _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
            // Half the sprite's world width, used to stop the character beside a target instead of
            // on it.
            _spriteWidthHalf = _spriteRenderer.bounds.size.x * 0.5f;
        }

        private void OnEnable()
        {
            _animBroadcaster.OnAnimationAction += DropOrbTrigger;
            _animBroadcaster.OnAnimationFinished += AnimationFinished;
        }

        private void OnDisable()
        {
            _animBroadcaster.OnAnimationAction -= DropOrbTrigger;
            _animBroadcaster.OnAnimationFinished -= AnimationFinished;
        }
        #endregion

        #region Walking and Animation Control
        public void MoveToPoint(Vector2 pos)
        {
            if (_droppingOrb)
            {
                // Only the last requested target is kept; an earlier queued one is overwritten.
                _queuedTarget = pos;
                _queuedMove = true;
                return;
            }
            float adjustedX = pos.x;
            if (pos.x < transform.position.x)
            {
                _spriteRenderer.flipX = true;
                // Stops half a sprite short of the target on the side it walks from. From x 0 to x
                // 4 with half width 1, it faces right and ends at x 3.
                adjustedX += _spriteWidthHalf;
            }
            else
            {
                _spriteRenderer.flipX = false;
                adjustedX -= _spriteWidthHalf;
            }

            _anim.SetBool(MovingAnimParam, true);
            // The duration uses the distance to the unadjusted target. With a distance of 4 and
            // walkSpeed 5 the walk takes 0.8 seconds.
            transform.DOMoveX(adjustedX, Mathf.Abs(transform.position.x - pos.x) / walkSpeed).onComplete += MoveFinished;
        }

        public void StartLoadoutShowcase()
        {
            _onLoadoutScreen = true;
        }

        public void StopLoadoutShowcase()
        {
            _onLoadoutScreen = false;
        }

        private void MoveFinished()
        {
            _anim.SetBool(MovingAnimParam, false);
        }

        public void MoveAndDropOrb(Vector2 pos)
        {
            // Set at once, so MoveToPoint calls queue during the walk before the drop, not just
            // during the drop itself.
            _droppingOrb = true;
            float distance = Mathf.Abs(transform.position.x - pos.x);
            //only do the walk animation if the orb is far enough away
            if (distance >= _spriteWidthHalf * 0.5f)
            {
                //adjust the target position so that the beginning of the class is close to the orb
                float adjustedX = pos.x;
                if (pos.x < transform.position.x)
                {
                    _spriteRenderer.flipX = true;
                    adjustedX += _spriteWidthHalf;
                }
                else
                {
                    _spriteRenderer.flipX = false;
                    adjustedX -= _spriteWidthHalf;
                }

                _anim.SetBool(MovingAnimParam, true);
                transform.DOMoveX(adjustedX, distance / walkSpeed).onComplete += () =>
                {
                    PlayDropOrbAnim(pos);
                };
            }
            else //else just drop the orb
            {
                PlayDropOrbAnim(pos);
            }
        }

        public void PlayDropOrbAnim(Vector2 pos)
        {
            _droppingOrb = true;
            // Stored for DropOrbTrigger, which the animation event calls later and which has no
            // position of its own.
            _orbDropPosition = pos;
            _anim.SetBool(MovingAnimParam, false);
            _anim.SetTrigger(DropOrbAnimParam);
        }

        public void SelectCharacter()
        {
            highlight.gameObject.SetActive(true);
        }

        public void DeselectCharacter()
        {
            highlight.gameObject.SetActive(false);
        }
        #endregion

        #region Animation Events
        private void DropOrbTrigger()
        {
            // Runs from the animation's action event, so the drop broadcast waits for that point
            // in the animation instead of firing when the trigger is set.
            OnDropOrbAnimationTrigger?.Invoke(_orbDropPosition);
        }

        private void AnimationFinished()
        {
            // A queued move runs once, when the drop that held it back finishes.
            _droppingOrb = false;
            if (_queuedMove)
            {
                _queuedMove = false;
                // MoveToPoint runs after _droppingOrb is cleared, so the queued move starts now
                // rather than being queued again.
                MoveToPoint(_queuedTarget);
            }
        }
        #endregion

        #region Mouse/Input Handling
        /// <summary>
        /// Unity calls this on a click over the object's collider; the listener decides what
        /// selecting means.
        /// </summary>
        private void OnMouseDown()
        {
            OnClassMouseSelected?.Invoke(this);
        }
        #endregion

        #region Data
        /// <summary>
        /// Hashing the parameter names once avoids a string lookup on every Animator call.
        /// </summary>
        private static readonly int MovingAnimParam = Animator.StringToHash("moving");
        private static readonly int DropOrbAnimParam = Animator.StringToHash("drop_orb");

        [Header("Class Descriptions")]
        public string classNameLocKey;
        public string classDescriptionLocKey;
        public string classRelicNameLocKey;
        public string classRelicDescriptionLocKey;
        public Sprite classRelicIcon;

        private Animator _anim;
        private AnimationEventBroadcaster _animBroadcaster;
        private SpriteRenderer _spriteRenderer;
        private float _spriteWidthHalf;

        private bool _droppingOrb;
        private Vector2 _orbDropPosition;

        private bool _queuedMove;
        private Vector2 _queuedTarget = Vector2.zero;

        private bool _onLoadoutScreen = false;
        #endregion
    }
}
