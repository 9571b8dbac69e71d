// Stand-in for EasyTransition (the debug menu imports the namespace but names none of its types): only the
// namespace is declared, so the using directive resolves.
namespace EasyTransition
{
    internal static class NamespaceAnchor
    {
    }
}
