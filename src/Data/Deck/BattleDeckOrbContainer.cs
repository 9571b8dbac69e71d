using UnityEngine;

namespace Data.Deck
{
    /// <summary>
    /// Holds the copies of the deck used in one battle, which the battle changes without touching
    /// the whole deck. It turns itself off when it wakes, before any copy is placed under it, so
    /// the copies never run as balls.
    /// </summary>
    public class BattleDeckOrbContainer : MonoBehaviour
    {
        private void Awake()
        {
            gameObject.SetActive(false);
        }
    }
}
