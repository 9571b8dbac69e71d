/*
 * Rewired player id constants, System and Player0, each tagged with a friendly display name.
 */
namespace RewiredConsts {
    public static class Player {
        [Rewired.Dev.PlayerIdFieldInfoAttribute(friendlyName="System")]
        public const int System = 9999999;
        [Rewired.Dev.PlayerIdFieldInfoAttribute(friendlyName="Player")]
        public const int Player0 = 0;
    }
}
