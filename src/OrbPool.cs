using System;
using PeglinUtils;
using UnityEngine;

/// <summary>
/// A set of orb prefabs to draw from: a class's orbs by rarity, the orbs dropped on the main menu,
/// or the orbs a scenario hands out.
/// </summary>
public class OrbPool : ScriptableObject
{
    public GameObject[] AvailableOrbs = new GameObject[0];

    /// <summary>
    /// Up to count different orbs of the pool in random order; all of them when it holds fewer.
    /// </summary>
    public GameObject[] GetRandomOrbs(int count)
    {
        var orbs = (GameObject[])AvailableOrbs.Clone();
        orbs.Shuffle();
        Array.Resize(ref orbs, Mathf.Clamp(count, 0, orbs.Length));
        return orbs;
    }
}
