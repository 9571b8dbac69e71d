using UnityEngine;

namespace Data.Deck
{
    /// <summary>
    /// Holds the deck manager's copies of the player's whole deck, kept across scene loads. It
    /// turns itself off when it wakes, before any copy is placed under it, so the copies never run
    /// as balls.
    /// </summary>
    public class CompleteDeckOrbContainer : MonoBehaviour
    {
        private void Awake()
        {
            gameObject.SetActive(false);
        }
    }
}
