/*
 * Moves an enemy between the ground and flying rows of an EnemyManager within one column.
 * StartSpecialMove finds its row, claims the empty slot in the other row, flips the Flying flag
 * and tweens its height at MoveSpeed. isMoving stays true until that tween completes. Regular Move
 * calls are declined, and StartMove drives up or down animator bools that MoveComplete clears.
 */
using DG.Tweening;
using MoreMountains.Tools;
using UnityEngine;

namespace Battle.Enemies
{
    public class AlternateFlyingEnemy : SpecialMovementEnemy
    {
        [Header("Alternate Flying Params")]
        public float MoveSpeed = 1f;
        /// <summary>
        /// Animator bool names. Each is set or cleared only when the controller has a bool of that
        /// name.
        /// </summary>
        [SerializeField] private string _moveDownAnimName = "MovingDown";
        [SerializeField] private string _moveUpAnimName = "MovingUp";

        protected override void Awake()
        {
            base.Awake();
            _anim = GetComponent<Animator>();

        }

        public override void StartSpecialMove(EnemyManager.EnemySlot[] groundSlots, EnemyManager.EnemySlot[] flyingSlots)
        {
            // Cleared before the status checks so that a Thorned or Stunned enemy, which only
            // plays its animation and returns, is not left flagged as moving.
            isMoving = false;
            if(HasEffect(Battle.StatusEffects.StatusEffectType.Thorned))
            {
                PlayThornedAnimation();
                return;
            }
            
            if (HasEffect(Battle.StatusEffects.StatusEffectType.Stunned))
            {
                PlayStunnedAnimation();
                return;
            }

            isMoving = true;
            bool groundToFlying = false;
            float verticalTarget = 0f;
            int slotIndex = 0;

            // slotIndex counts the column where this enemy sits. The same index is then used on
            // both arrays, so the two rows are matched column by column.
            foreach (EnemyManager.EnemySlot slot in groundSlots)
            {
                if (slot.Enemy == this)
                {
                    groundToFlying = true;
                    verticalTarget = _enemyManager.flyingEnemiesHeight;
                    break;
                }
                slotIndex++;
            }
            if (!groundToFlying)
            {
                slotIndex = 0;
                foreach (EnemyManager.EnemySlot slot in flyingSlots)
                {
                    if (slot.Enemy == this)
                    {
                        verticalTarget = _enemyManager.groundEnemiesHeight;
                        break;
                    }
                    slotIndex++;
                }
            }
            // The swap happens only when the same column in the other row is empty. Otherwise the
            // enemy stays put and isMoving is reset.
            if (groundToFlying)
            {
                if (flyingSlots[slotIndex].Enemy == null)
                {
                    enemyTypes |= EnemyType.Flying;
                    flyingSlots[slotIndex].Enemy = this;
                    groundSlots[slotIndex].Enemy = null;
 
                    IsFlying = true;
                }
                else
                {
                    isMoving = false;
                    return;
                }
            }
            else
            {
                if (groundSlots[slotIndex].Enemy == null)
                {
                    enemyTypes &= ~EnemyType.Flying;
                    flyingSlots[slotIndex].Enemy = null;
                    groundSlots[slotIndex].Enemy = this;

                    IsFlying = false;
                }
                else
                {
                    isMoving = false;
                    return;
                }
            }
            
            // Time scales with distance: rising from y 0 to a flying height of 3 at MoveSpeed 1.5
            // takes 2 seconds.
            var duration = Mathf.Abs(verticalTarget - transform.position.y) / MoveSpeed;
            transform.DOMoveY(verticalTarget, duration).onComplete += VerticalMoveComplete;
        }

        private void VerticalMoveComplete()
        {
            isMoving = false;
        }

        /// <summary>
        /// Ignores the requested position and reports false, so this enemy never shifts through the
        /// regular move.
        /// </summary>
        public override bool Move(Vector3 position, int slotIndex = -1)
        {
            return false;
        }
        
        protected float StartMove(Vector3 targetPosition)
        {
            CurrentlyActing = true;

            string moveAnimToSet = targetPosition.y > transform.position.y ? _moveUpAnimName : _moveDownAnimName;

            if (_anim.MMHasParameterOfType(moveAnimToSet, AnimatorControllerParameterType.Bool))
            {
                _anim.SetBool(moveAnimToSet, true);
            }

            // Duration is the horizontal gap divided by MoveSpeed, and the same value is returned
            // to the caller. For example, an x gap of 4 at speed 2 gives 2 seconds.
            var duration = Mathf.Abs(transform.position.x - targetPosition.x) / MoveSpeed;
            transform.DOMoveY(targetPosition.y, duration).SetEase(Ease.InOutSine).onComplete += MoveComplete;
            
            return duration;
        }

        private void MoveComplete()
        {
            if (_anim.MMHasParameterOfType(_moveUpAnimName, AnimatorControllerParameterType.Bool))
            {
                _anim.SetBool(_moveUpAnimName, false);
            }
            if (_anim.MMHasParameterOfType(_moveDownAnimName, AnimatorControllerParameterType.Bool))
            {
                _anim.SetBool(_moveDownAnimName, false);
            }
        }

        protected override void OnVinesAnimationEnded()
        {
            // Unsubscribes before hiding so the handler is not left attached to the vine
            // animation.
            _vineAnimation.OnAnimationEnded -= OnVinesAnimationEnded;
            _vineAnimation.gameObject.SetActive(false);
        }
    }
}
