/*
 * Holds run state as static fields, so values outlive scene loads and need no instance; nothing
 * here reads or validates them.
 */
using UnityEngine;
using Worldmap;

public static class StaticGameData
{
    public static PeglinUI.LoadoutManager.ClassLoadoutPairs[] classLoadouts;
    public static MapNode currentNode = null;
    public static int chosenNextNodeIndex = 0;
    public static MapNode specificNodeOverride = null;
    public static MapData dataToLoad = null;
    public static string activeMapScene = "";
    public static int loadNextSceneIndex = -1;
    public static string battleVictorySceneOverride = "";
    public static Relics.RelicRarity relicRarityOverride = Relics.RelicRarity.NONE;
    public static int totalFloorCount = 0;
    public static bool hasReachedBoss = false;
    /// <summary>
    /// Default battle area bounds: X spans -8 to 8 and Y spans -9.5 to 5.
    /// </summary>
    public static Vector2 battleXBounds = new(-8, 8);
    public static Vector2 battleYBounds = new(-9.5f, 5);
    public static Relics.Relic[] StartingRelics = null;
    public static GameObject[] StartingOrbs = null;
    public static int StoreNumberOfOrbsRemoved = 0;
}
