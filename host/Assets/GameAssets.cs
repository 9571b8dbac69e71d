// The game's shared assets, made anew at each boot as the engine would load them: the
// ScriptableObjects that the scenes share, the relics, the classes and their loadouts, the orb
// prefabs (registered under Resources), the localisation terms and the dialogue data.
namespace Host
{
    public static partial class GameAssets
    {
        public static void Create()
        {
        }
    }
}
