using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A fixed list of orb prefabs that a deck is built from: the starting deck, or the debug deck.
/// </summary>
public class DeckData : ScriptableObject
{
    public List<GameObject> Balls = new List<GameObject>();
}
