// Stand-in for Coffee UIParticle (Coffee.UIExtensions; the post-battle upgrade canvas imports the namespace but names none of its types): only the
// namespace is declared, so the using directive resolves.
namespace Coffee.UIExtensions
{
    internal static class NamespaceAnchor
    {
    }
}
