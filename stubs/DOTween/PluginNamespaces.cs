// Stand-in for DOTween (DG.Tweening.Plugins.Options, DG.Tweening.Plugins.Core.PathCore): the option type of the
// stand-in's value tweeners, and the path namespace that game files import (nothing in them calls into it).
namespace DG.Tweening.Plugins.Options
{
    /// <summary>The stand-in's tweeners take no plug-in options.</summary>
    public struct NoOptions
    {
    }
}

namespace DG.Tweening.Plugins.Core.PathCore
{
    /// <summary>Only here so that the namespace exists for the game's using directive; no path tweens are made.</summary>
    public class Path
    {
    }
}
