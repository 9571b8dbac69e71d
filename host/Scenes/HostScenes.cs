// The scenes that the game loads by name, each built as its scene file would hold it (blank art).
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static partial class HostScenes
    {
        public static void Register()
        {
            // The action ids that the code names by number, as the input tool's constants would.
            Rewired.ReInput.RegisterAction(9, "UISubmit");
            Rewired.ReInput.RegisterAction(10, "UICancel");
            Rewired.ReInput.RegisterAction(24, "Speedup");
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
