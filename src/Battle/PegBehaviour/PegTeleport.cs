/*
 * Gives a peg a chance, at the end of each battle turn, to teleport between its spawn position and
 * that position plus teleportOffset. A turn-complete handler rolls the chance, picks the other
 * point, and tweens the scale toward disappearVector; when that tween finishes the peg is moved
 * and tweened back to its original scale. Dummy copies never subscribe and only take position and
 * scale from outside.
 */
using System;
using DG.Tweening;
using NaughtyAttributes;
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class PegTeleport : MonoBehaviour, IDummiableMovingPeg
    {
        [Range(0f, 1f)]
        [Tooltip("The percent chance this will teleport")]
        public float percentMovement = 0.5f;
        [DropdownAttribute("GetDisappearVectors")]
        [Tooltip("What will this scale down to when disappearing? Can be both for a shrinking effect or just vert/horizfor more of a mirror teleport effect.")]
        public Vector2 disappearVector;
        public float disappearTime = 0.35f;
        
        [HideInInspector]
        public string id;
        private bool _isDummy;
        [Tooltip("Will move this to position + offset")]
        public Vector2 teleportOffset;

        private Vector2 _initialPos;
        private Vector3 _initialScale;
        private bool _atInitial = true;
        
        

        /// <summary>
        /// Feeds the NaughtyAttributes dropdown for disappearVector: Horizontal zeroes the x scale,
        /// Vertical zeroes the y scale and Shrink zeroes both.
        /// </summary>
        private DropdownList<Vector2> GetDisappearVectors()
        {
            var vectorList = new DropdownList<Vector2>();
            vectorList.Add("Horizontal", Vector2.up);
            vectorList.Add("Vertical", Vector2.right);
            vectorList.Add("Shrink", Vector2.zero);
            return vectorList;
        }
        
        void Awake()
        {
            // Recorded in Awake, before any movement, so both teleport points and the restored
            // scale stay fixed; being a Vector2, the saved position drops z.
            _initialPos = transform.position;
            _initialScale = transform.localScale;
        }

        void Start()
        {
            if (!_isDummy)
            {
                id = Guid.NewGuid().ToString();
            }
        }

        private void OnEnable()
        {
            if (!_isDummy)
            {
                // The subscription follows _isDummy at enable time, so OnDisable must see the same
                // value for the handler to be removed.
                BattleController.OnTurnComplete += StartTeleport;
            }
        }

        private void OnDisable()
        {
            if (!_isDummy)
            {
                BattleController.OnTurnComplete -= StartTeleport;
            }
        }

        private void StartTeleport()
        {
            if (_isDummy) return;
            
            // Each turn rolls independently; with percentMovement 0.5 the peg moves on about half
            // of turns.
            var move = UnityEngine.Random.value < percentMovement;
            Vector2 teleportTarget;
            if (move)
            {
                if (_atInitial)
                {
                    teleportTarget = _initialPos + teleportOffset;
                    // _atInitial flips when the shrink starts, not when the move lands, so the
                    // next successful roll already heads back.
                    _atInitial = false;
                }
                else
                {
                    teleportTarget = _initialPos;
                    _atInitial = true;
                }
                
                transform.DOScale(disappearVector, disappearTime).onComplete += () => {DisappearComplete(teleportTarget);};
            }
        }

        private void DisappearComplete(Vector2 target)
        {
            // Assigning the Vector2 target sets z to 0.
            transform.position = target;
            transform.DOScale(_initialScale, disappearTime);
        }
        
        
        private void OnDrawGizmos()
        {
            var pegs = GetComponentsInChildren<Peg>();
            foreach (var peg in pegs)
            {
                Gizmos.DrawSphere(peg.transform.position + (Vector3)teleportOffset, 0.2f);
            }

        }
        
        public string GetId()
        {
            return id;
        }

        public void SetDummyStatus(bool status)
        {
            _isDummy = status;
        }

        public Vector3 GetPosition()
        {
            return transform.position;
        }

        public void SetPosition(Vector3 position)
        {
            if (_isDummy)
                transform.position = position;
        }

        public Vector3 GetScale()
        {
            return transform.localScale;
        }

        public void SetScale(Vector3 scale)
        {
            if (_isDummy)
                transform.localScale = scale;
        }

        public string GetObjectName()
        {
            return gameObject.name;
        }
    }
}
