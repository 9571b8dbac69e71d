namespace Battle.PegBehaviour
{
    /// <summary>
    /// A peg that turns its collision on and off on its own. The aim preview copies the original's
    /// collision state to the dummy copy on every simulated step.
    /// </summary>
    public interface IDummiableCollisionTogglePeg
    {
        string GetId();
        void SetDummyStatus(bool status);
        bool GetCollisionEnabled();
        void SetCollisionEnabled(bool collisionEnabled);
    }
}
