using UnityEngine;

namespace Data.Deck
{
    /// <summary>
    /// Holds the copies of the deck used in one battle, which the battle changes without touching
    /// the whole deck. The copies under it stay active, where the orb display finds their sprite
    /// and animator; each waits as a ball not yet fired, its body not simulated.
    /// </summary>
    public class BattleDeckOrbContainer : MonoBehaviour
    {
    }
}
