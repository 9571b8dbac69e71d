using DG.Tweening;
using MoreMountains.Tools;
using Battle.StatusEffects;
using UnityEngine;

namespace Battle.Enemies
{
    /// <summary>
    /// An enemy that walks to its new slot instead of appearing there: it is acting while it
    /// walks, and its animator's "moving" bool is set meanwhile. A thorned enemy stays put and plays
    /// its vines.
    /// </summary>
    public class WalkEnemy : Enemy
    {
        private const string MOVING_ANIMATION_STATE = "moving";

        [Header("Walk Properties")]
        [Tooltip("World units per second.")]
        [SerializeField] protected float _walkSpeed = 3f;

        public override bool Move(Vector3 position, int slotIndex = -1)
        {
            if (!CanMove())
            {
                if (HasEffect(StatusEffectType.Thorned))
                {
                    PlayThornedAnimation();
                }
                return false;
            }

            float duration = Vector3.Distance(transform.position, position) / Mathf.Max(_walkSpeed, 0.01f);
            if (duration <= 0f)
            {
                return true;
            }

            CurrentlyActing = true;
            SetMovingAnimation(true);
            transform.DOMove(position, duration).SetEase(Ease.Linear).onComplete += WalkComplete;
            return true;
        }

        private void WalkComplete()
        {
            SetMovingAnimation(false);
            // The walk is only part of the turn, so the turn is not reported complete.
            EndAction(false);
        }

        private void SetMovingAnimation(bool moving)
        {
            if (_anim != null && _anim.MMHasParameterOfType(MOVING_ANIMATION_STATE, AnimatorControllerParameterType.Bool))
            {
                _anim.SetBool(MOVING_ANIMATION_STATE, moving);
            }
        }
    }
}
