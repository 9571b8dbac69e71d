// Stand-in for Rewired's generated-constants attribute (Rewired.Dev) and for two Rewired namespaces
// that the game's files import without using anything from them.
using System;

namespace Rewired.Dev
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PlayerIdFieldInfoAttribute : Attribute
    {
        public string friendlyName;
    }
}

// A namespace exists only through a type in it, so each imported-but-unused one holds an empty one.
namespace Rewired.UI.ControlMapper { internal static class NamespaceMarker { } }
namespace Rewired.Utils.Classes.Utility { internal static class NamespaceMarker { } }
