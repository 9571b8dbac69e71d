/*
 * On start, hands the main menu clip to the shared background music controller as its map audio,
 * if that controller exists.
 */
using UnityEngine;

public class LoadMainMenuBGM : MonoBehaviour
{
    public AudioClip MainMenuBGM;

    void Start()
    {
        if (BGMController.instance != null)
        {
            BGMController.instance.SetMapAudio(MainMenuBGM);
        }
    }
}
