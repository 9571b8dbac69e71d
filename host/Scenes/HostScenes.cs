// The scenes that the game loads by name, each built as its scene file would hold it (blank art),
// and the build order that the code's build indexes follow.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static partial class HostScenes
    {
        // The run start bears the name that the time-scale manager knows it by.
        public const string RunStart = "PostMainMenu";
        public const string ForestMap = "ForestMap";
        public const string CastleMap = "CastleMap";

        /// <summary>The scenes in build order: index 2 follows the menu (the menu loads the next index); index 8 is the final win.</summary>
        public static readonly string[] Names = { GameHost.FirstScene, "MainMenu", RunStart, ForestMap, "Battle", "TextScenario",
            "Treasure", "ShopScenario", "WinScene", "LoseScene", "FinalWinScene", "PegMinigame", CastleMap };

        public static void Register()
        {
            // The action ids that the code names by number, as the input tool's constants would.
            Rewired.ReInput.RegisterAction(9, "UISubmit");
            Rewired.ReInput.RegisterAction(10, "UICancel");
            Rewired.ReInput.RegisterAction(24, "Speedup");
            GameAssets.Create();

            SceneManager.SetBuildOrder(Names);
            SceneManager.RegisterScene(GameHost.FirstScene, BuildInit);
            SceneManager.RegisterScene("MainMenu", BuildMainMenu);
            SceneManager.RegisterScene(RunStart, BuildRunStart);
            SceneManager.RegisterScene(ForestMap, BuildForestMap);
            SceneManager.RegisterScene(CastleMap, BuildCastleMap);
            SceneManager.RegisterScene("Battle", BuildBattle);
            SceneManager.RegisterScene("TextScenario", BuildTextScenario);
            SceneManager.RegisterScene("Treasure", BuildTreasure);
            SceneManager.RegisterScene("ShopScenario", BuildShop);
            SceneManager.RegisterScene("PegMinigame", BuildPegMinigame);
            SceneManager.RegisterScene("WinScene", BuildWinScene);
            SceneManager.RegisterScene("LoseScene", BuildLoseScene);
            SceneManager.RegisterScene("FinalWinScene", BuildFinalWinScene);
        }

        /// <summary>The first scene: an object holding MainMenuInit.</summary>
        private static void BuildInit()
        {
            new GameObject("MainMenuInit").AddComponent<MainMenuInit>();
            ExtraParts.Init();
        }
    }
}
