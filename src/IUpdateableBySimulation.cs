using UnityEngine;

/// <summary>
/// Something on the ball or the board that acts on the ball every physics step (a magnet). The aim
/// preview calls DoUpdate once per simulated step with the preview's physics scene, and Disable
/// once the shot is fired.
/// </summary>
public interface IUpdateableBySimulation
{
    void DoUpdate(PhysicsScene2D physicsScene2D);
    void Disable();
}
