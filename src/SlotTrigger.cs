using UnityEngine;

/// <summary>
/// One of the slots at the bottom of the board that a navigation ball can fall into; the ball
/// entering it raises onSlotTriggerActivated with the slot's index (left to right). The aim
/// preview's dummy balls do not count.
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class SlotTrigger : MonoBehaviour
{
    public delegate void SlotTriggerActivated(int index);
    public static SlotTriggerActivated onSlotTriggerActivated;

    public int index;
    [Tooltip("Shows where this slot leads.")]
    public SpriteRenderer icon;

    private void OnTriggerEnter2D(Collider2D other)
    {
        PachinkoBall ball = other.GetComponent<PachinkoBall>();
        if (ball == null || ball.IsDummy) return;
        onSlotTriggerActivated?.Invoke(index);
    }
}
