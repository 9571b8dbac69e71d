// Stand-in for AYellowpaper (the shop item imports the namespace but names none of its types): only the
// namespace is declared, so the using directive resolves.
namespace AYellowpaper
{
    internal static class NamespaceAnchor
    {
    }
}
