using UnityEngine;

/// <summary>
/// Forwards physical collisions from a child collider to the peg found in its parents. The peg is
/// looked up again on each enable.
/// </summary>
public class PegColliderActivator : MonoBehaviour
{
    private Peg _peg;

    void OnEnable()
    {
        _peg = GetComponentInParent<Peg>();
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        _peg.DoPegCollision(collision.collider.GetComponent<PachinkoBall>(), Peg.CollisionType.COLLIDER);
    }

    /// <summary>
    /// Only long pegs react to the ball leaving. Other pegs ignore the exit.
    /// </summary>
    void OnCollisionExit2D(Collision2D collision)
    {
        // If the peg is a long peg, end the pierce
        if (_peg is LongPeg longPeg)
        {
            longPeg.EndPierce();
        }
    }
}
