// The rooms: treasure, shop, dialogue scenario and peg minigame.
namespace Host
{
    public static partial class HostScenes
    {
        private static void BuildTreasure() { }
        private static void BuildShop() { }
        private static void BuildTextScenario() { }
        private static void BuildPegMinigame() { }
    }
}
