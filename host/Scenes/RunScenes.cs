// The run's scenes: the run start (GameInit), the maps, and the end scenes.
namespace Host
{
    public static partial class HostScenes
    {
        private static void BuildRunStart() { }
        private static void BuildForestMap() { }
        private static void BuildCastleMap() { }
        private static void BuildWinScene() { }
        private static void BuildLoseScene() { }
        private static void BuildFinalWinScene() { }
    }
}
