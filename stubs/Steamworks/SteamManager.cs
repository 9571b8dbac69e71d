// Stand-in for Steamworks.NET's SteamManager: the Steam client is not running here, so Initialized
// is always false and callers take their own not-initialized path.
public static class SteamManager
{
    public static bool Initialized
    {
        get { return false; }
    }
}
