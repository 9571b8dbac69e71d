/*
 * Reloads the active scene when F5 is pressed, but only while running in the editor.
 */
using Map;
using UnityEngine.SceneManagement;
using UnityEngine;

public class MapDebug : MonoBehaviour
{
    private void Update()
    {
        if (Application.isEditor && Input.GetKeyDown(KeyCode.F5))
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }
    }
}
