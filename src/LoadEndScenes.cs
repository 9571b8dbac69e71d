/*
 * Ends a battle. Both paths first clear all DOTween tweens; a win then passes control to the
 * scene's MapController, while a loss loads the scene named by LoseScene.
 */
using DG.Tweening;
using Map;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadEndScenes : MonoBehaviour
{
    public string WinScene = "WinScene";
    public string LoseScene = "LoseScene";

    public void LoadWinScene()
    {
        DOTween.Clear();
        FindObjectOfType<MapController>().ProceedAfterBattle();
    }

    public void LoadLoseScene()
    {
        DOTween.Clear();
        SceneManager.LoadScene(LoseScene);
    }
}
