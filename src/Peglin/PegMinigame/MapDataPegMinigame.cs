using System.Collections.Generic;
using Data;
using Peglin.PegMinigame;
using UnityEngine;
using Worldmap;

/// <summary>
/// A peg minigame: a board whose bottom is split into reward slots by bouncers. Each kind fills
/// Rewards in PopulateRewards.
/// </summary>
public abstract class MapDataPegMinigame : MapData
{
    public GameObject pegLayout;
    public GameObject bouncerPrefab;

    [System.NonSerialized]
    public List<Reward> Rewards = new List<Reward>();

    public abstract void PopulateRewards();

    public override SceneType GetSceneType()
    {
        return SceneType.PEG_MINIGAME;
    }
}
