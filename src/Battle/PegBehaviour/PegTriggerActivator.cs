/*
 * Forwards trigger hits on this object to the Peg above it, passing the ball found among the
 * collider's parents and marking the hit as a trigger collision.
 */
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class PegTriggerActivator : MonoBehaviour
    {
        private Peg _peg;
        
        void OnEnable()
        {
            if (_peg == null)
                _peg = GetComponentInParent<Peg>();
        }
        
        void OnTriggerEnter2D(Collider2D collision)
        {
            if (_peg == null)
                _peg = GetComponentInParent<Peg>();
            
            _peg.DoPegCollision(collision.GetComponentInParent<PachinkoBall>(), Peg.CollisionType.TRIGGER);
        }
    }
}
