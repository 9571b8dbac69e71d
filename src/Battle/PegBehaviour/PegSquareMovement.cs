/*
 * Moves a peg around the rectangle spanned by its start and oppositeCornerOffset, pausing at every
 * corner, unless it is a dummy whose position and scale are set from outside. Start derives the
 * four corners in the parent's space; FixedUpdate alternates between waiting out cornerDelay and
 * calling Move, which steps along the current edge and, on reaching its end, picks the next corner
 * and pauses again.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class PegSquareMovement : MonoBehaviour, IDummiableMovingPeg
    {
        [HideInInspector] public string id = "";

        #region Corners

        public int startingCorner;

        public Vector2 oppositeCornerOffset;
        private Vector2 _oppositeCornerPosition;
        private Vector2 _startingPosition;


        [HideInInspector] public float currentEdgeProgress = 0f;
        private Vector2 _corner1;
        private Vector2 _corner2;
        private Vector2 _corner3;

        private Vector2 _previousCornerPos;

        #endregion

        public float edgeMoveSpeed = 0.2f;

        public float cornerDelay = 0.2f;
        private float _timePaused;

        /// <summary>
        /// Starts paused, so the peg waits one cornerDelay before its first edge.
        /// </summary>
        private bool _paused = true;
        private int _currentCornerTarget = 1;

        private bool _isDummy;

        // Start is called before the first frame update
        void Start()
        {
            // Start is captured in the parent's space, as the movement in Move is written to local
            // position.
            _startingPosition = transform.localPosition;
            _previousCornerPos = _startingPosition;

            _oppositeCornerPosition = _startingPosition + oppositeCornerOffset;
            _corner2 = _oppositeCornerPosition;

            // The starting corner only picks the direction of travel. With start (0,0) and offset
            // (2,1), cases 0 and 2 go to (2,0), (2,1), (0,1) and back; cases 1 and 3 go to (0,1),
            // (2,1), (2,0) and back. Any other value leaves corners 1 and 3 at Vector2.zero.
            switch (startingCorner)
            {
                case 0:
                case 2:
                    _corner1 = new Vector2(_oppositeCornerPosition.x, _startingPosition.y);
                    _corner3 = new Vector2(_startingPosition.x, _oppositeCornerPosition.y);
                    break;
                case 1:
                case 3:
                    _corner1 = new Vector2(_startingPosition.x, _oppositeCornerPosition.y);
                    _corner3 = new Vector2(_oppositeCornerPosition.x, _startingPosition.y);
                    break;
            }

            if (!_isDummy)
            {
                currentEdgeProgress = 0;
                id = Guid.NewGuid().ToString();
            }
        }

        private void FixedUpdate()
        {
            if (_isDummy)
                return;

            if (_paused)
            {
                _timePaused += Time.fixedDeltaTime;
                // Pause time is counted in fixed steps and reset on resuming, so each corner gets
                // its own full delay.
                if (_timePaused > cornerDelay)
                {
                    _paused = false;
                    _timePaused = 0f;
                }
            }
            else
            {
                Move();
            }

        }

        private void Move()
        {
            if (!_isDummy)
            {
                // edgeMoveSpeed is added once per physics step, not scaled by time, so 0.2 covers
                // an edge in five fixed steps.
                currentEdgeProgress = Mathf.Clamp01(currentEdgeProgress + edgeMoveSpeed);
            }
            // Target 0 has no case and keeps the starting position, which closes the loop.
            var target = _startingPosition;
            switch (_currentCornerTarget)
            {
                case 1:
                    target = _corner1;
                    break;
                case 2:
                    target = _corner2;
                    break;
                case 3:
                    target = _corner3;
                    break;
            }

            transform.localPosition = Vector3.Lerp(_previousCornerPos, target, currentEdgeProgress);

            if (currentEdgeProgress >= 1)
            {
                currentEdgeProgress = 0;
                // Targets cycle 1, 2, 3, 0, and the reached corner becomes the start of the next
                // edge's interpolation.
                _currentCornerTarget = (_currentCornerTarget + 1) % 4;

                _previousCornerPos = target;
                _paused = true;
            }
        }

        private void OnDrawGizmos()
        {
            var pegs = GetComponentsInChildren<Peg>();
            foreach (var peg in pegs)
            {
                Gizmos.DrawSphere(peg.transform.position + (Vector3)oppositeCornerOffset, 0.2f);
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
