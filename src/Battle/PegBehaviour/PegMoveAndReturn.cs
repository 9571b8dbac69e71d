/*
 * Moves a peg back and forth along the straight line between two points set as offsets from
 * startingPosition, or, when marked as a dummy, lets outside code place and scale it instead.
 * Start fixes both end points and the starting progress; FixedUpdate then advances
 * movementProgress each physics step and writes the interpolated local position, reversing
 * direction at either end.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class PegMoveAndReturn : MonoBehaviour, IDummiableMovingPeg
    {
        [HideInInspector]
        public string id = "";
        public Vector2 startingPosition;

        public Vector2 targetOffsetA;
        public Vector2 targetOffsetB;
        public float moveToASpeed = 0.2f;

        public float moveToBSpeed = 0.2f;

        [HideInInspector] public float movementProgress;
        private Vector2 _targetA;
        private Vector2 _targetB;
        private bool _aToB;

        private bool _isDummy;



        // Start is called before the first frame update
        void Start()
        {
            _targetA = startingPosition + targetOffsetA;
            _targetB = startingPosition + targetOffsetB;

            if (!_isDummy)
            {
                // Starts progress at the starting position's fraction of the A-to-B path, e.g.
                // offsets A (-2,0) and B (2,0) give 2 / 4 = 0.5, so motion begins from the start
                // point itself.
                movementProgress = Vector2.Distance(_targetA, startingPosition) / Vector2.Distance(_targetA, _targetB);
                id = Guid.NewGuid().ToString();
            }
        }

        private void FixedUpdate()
        {
            if (_isDummy) return;
            Move();
        }

        private void Move()
        {
            if (!_isDummy)
            {
                // _aToB begins false, so the peg first heads toward A. Speeds are fractions of the
                // whole A-to-B path per second; inside FixedUpdate Time.deltaTime equals the fixed
                // step, so 0.2 takes five seconds end to end.
                var move = _aToB ? moveToBSpeed * Time.deltaTime : moveToASpeed * Time.deltaTime * -1f;
                movementProgress = Mathf.Clamp01(movementProgress + move);
            }
            transform.localPosition = Vector3.Lerp(_targetA, _targetB, movementProgress);
            
            // Direction flips only once clamping has pinned progress at 0 or 1, so the peg lands
            // exactly on an end point before turning.
            if (movementProgress <= 0f) _aToB = true;
            else if (movementProgress >= 1f) _aToB = false;
        }

        private void OnDrawGizmos()
        {
            var pegs = GetComponentsInChildren<Peg>();
            foreach (var peg in pegs)
            {
                Gizmos.DrawSphere(peg.transform.position + (Vector3)targetOffsetA, 0.2f);
                if (targetOffsetB != Vector2.zero)
                {
                    Gizmos.DrawSphere(peg.transform.position + (Vector3)targetOffsetB, 0.2f);
                }
            }

        }

        private void OnDisable()
        {
            transform.DOKill();
        }

        public string GetObjectName()
        {
            return gameObject.name;
        }

        public void SetDummyStatus(bool status)
        {
            _isDummy = status;
        }

        public Vector3 GetPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// Outside callers can move or scale the peg only while it is a dummy; the live peg ignores
        /// these calls and moves itself.
        /// </summary>
        public void SetPosition(Vector3 position)
        {
            if (_isDummy)
                transform.position = position;
        }

        public string GetId()
        {
            return id;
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
    }
}
