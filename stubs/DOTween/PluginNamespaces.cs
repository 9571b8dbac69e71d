// Stand-in for DOTween (DG.Tweening.Plugins.Options): the option type of the stand-in's value tweeners.
namespace DG.Tweening.Plugins.Options
{
    /// <summary>The stand-in's tweeners take no plug-in options.</summary>
    public struct NoOptions
    {
    }
}
