// The main menu scene (title, class select, difficulty, loadout, purchase gate, demo mode).
namespace Host
{
    public static partial class HostScenes
    {
        private static void BuildMainMenu()
        {
        }
    }
}
