// The scenes that the game loads by name, each built as its scene file would hold it (blank art).
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static partial class HostScenes
    {
        public static void Register()
        {
            SceneManager.SetBuildOrder(GameHost.FirstScene, "MainMenu");
            SceneManager.RegisterScene(GameHost.FirstScene, BuildInit);
            SceneManager.RegisterScene("MainMenu", BuildMainMenu);
        }

        /// <summary>The first scene: an object holding MainMenuInit.</summary>
        private static void BuildInit()
        {
            new GameObject("MainMenuInit").AddComponent<MainMenuInit>();
        }

        private static void BuildMainMenu()
        {
        }
    }
}
