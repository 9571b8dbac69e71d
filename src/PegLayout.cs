using UnityEngine;

/// <summary>
/// A board of pegs as a battle or a room places it: the prefab holding the pegs, where the ball
/// starts, and where the navigation ball starts when it differs. A nav override at or below -20
/// counts as unset.
/// </summary>
public class PegLayout : ScriptableObject
{
    public GameObject PegLayoutPrefab;
    public Vector2 BallStartingPosition;
    public float navXOverride = -100f;
    public float navYOverride = -100f;
}
