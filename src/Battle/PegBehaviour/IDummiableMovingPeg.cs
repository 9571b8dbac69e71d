using UnityEngine;

namespace Battle.PegBehaviour
{
    /// <summary>
    /// A peg that moves on its own. The aim preview pairs each one with its copy by id, marks the
    /// copy as a dummy (which then stops moving itself) and sets the copy's position and scale to
    /// the original's on every simulated step.
    /// </summary>
    public interface IDummiableMovingPeg
    {
        string GetId();
        void SetDummyStatus(bool status);
        Vector3 GetPosition();
        void SetPosition(Vector3 position);
        Vector3 GetScale();
        void SetScale(Vector3 scale);
    }
}
