/*
 * Each time this object is enabled, it routes `gameOverTrack` through the shared player's map
 * source.
 */
using UnityEngine;

public class ChangeMusicOnEnable : MonoBehaviour
{
    public AudioClip gameOverTrack;
    private void OnEnable()
    {
        BGMController.instance.SetMapAudio(gameOverTrack);
    }
}
