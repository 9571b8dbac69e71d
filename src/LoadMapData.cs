using UnityEngine;

/// <summary>
/// Tells the run scene and the map how to start: a new game, a continued one, or neither (the next
/// map of the run), and which map scene to load.
/// </summary>
[CreateAssetMenu(fileName = "LoadMapData", menuName = "Load Map Data")]
public class LoadMapData : ScriptableObject
{
    public bool NewGame;
    public bool ContinueGame;
    public string SceneToLoad;
    /// <summary>
    /// The first map scene of a new run.
    /// </summary>
    public string NewGameScene;
}
