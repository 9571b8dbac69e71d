// The battle scene.
namespace Host
{
    public static partial class HostScenes
    {
        private static void BuildBattle() { }
    }
}
