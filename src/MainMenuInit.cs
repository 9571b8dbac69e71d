using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenuInit : MonoBehaviour
{

    // Start is called before the first frame update
    void Start()
    {
        // Desktop builds keep running when unfocused, while console and mobile keep the platform
        // default.
        if (!Application.isConsolePlatform && !Application.isMobilePlatform)
        {
            Application.runInBackground = true;
        }
        SceneManager.LoadSceneAsync("MainMenu");
    }
}
