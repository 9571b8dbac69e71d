/*
 * Moves a peg at a constant Rigidbody2D velocity and wraps it to the opposite edge when it leaves
 * a rectangle. Start turns off grid snapping; for non-dummy pegs only, it also sets the velocity
 * and a new id. FixedUpdate does the wrapping. The other methods expose position, scale, name and
 * id, and CopyFrom takes the speed and the horizontal bounds from another instance.
 */
using UnityEngine;

namespace Battle.PegBehaviour
{
    [RequireComponent(typeof(Rigidbody2D))]
    public class LinearPegMovement : MonoBehaviour, IDummiableMovingPeg
    {
        public float xMovement;
        public float yMovement;
        public float leftBoundary = -8.5f;
        public float rightBoundary = 8.5f;
        /// <summary>
        /// The vertical bounds are fixed. Only the horizontal ones can be set per peg, and only
        /// those are copied by CopyFrom.
        /// </summary>
        private const float _topBoundary = 5.5f;
        private const float _bottomBoundary = -9.75f;
        private bool _isDummy = false;
        private Rigidbody2D _rigid;
        
        [HideInInspector]
        public string id = "";

        void Start()
        {
            SnapToGrid grid = GetComponent<SnapToGrid>();
            if (grid != null)
            {
                grid.enabled = false;
            }

            if (!_isDummy)
            {
                _rigid = GetComponent<Rigidbody2D>();
                _rigid.velocity = new Vector2(xMovement, yMovement);
                id = System.Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// CopyFrom does not copy dummy status, id or the live velocity. The velocity is applied
        /// from xMovement and yMovement in Start.
        /// </summary>
        public void CopyFrom(LinearPegMovement source)
        {
            this.xMovement = source.xMovement;
            this.yMovement = source.yMovement;
            this.leftBoundary = source.leftBoundary;
            this.rightBoundary = source.rightBoundary;
        }

        private void FixedUpdate()
        {
            // Dummies are neither moved by velocity nor wrapped.
            if (_isDummy)
            {
                return;
            }
            Vector3 currentPos = transform.position; 
            if (currentPos.x <= leftBoundary)
            {
                // With bounds of ±8.5, a peg at x = -8.6 moves to 8.5 - 0.1 = 8.4, which keeps its
                // 0.1 overshoot.
                currentPos.x = rightBoundary - (leftBoundary - currentPos.x); // Set x=rightBoundary, but also "wrap around" excess
            }
            else if (currentPos.x >= rightBoundary)
            {
                currentPos.x = leftBoundary + (currentPos.x - rightBoundary); // Set x=leftBoundary, but also "wrap around" excess
            }
            if (currentPos.y >= _topBoundary)
            {
                // The vertical wrap also keeps the overshoot: at y = 5.6 the peg moves to -9.75 +
                // 0.1 = -9.65.
                currentPos.y = _bottomBoundary - (_topBoundary - currentPos.y);
            }
            else if (currentPos.y <= _bottomBoundary)
            {
                currentPos.y = _topBoundary + (currentPos.y - _bottomBoundary);
            }
            // Only the transform is changed, so the Rigidbody2D velocity carries on after the
            // wrap.
            transform.position = currentPos;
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
            transform.position = position;
        }

        public string GetObjectName()
        {
            return gameObject.name;
        }

        public string GetId()
        {
            return id;
        }

        public void SetScale(Vector3 scale)
        {
            transform.localScale = scale;
        }

        public Vector3 GetScale()
        {
            return transform.localScale;
        }
    }
}
