// Stand-in for RengeGames health bars (the offering portal animation imports the namespace but names none of its types): only the
// namespace is declared, so the using directive resolves.
namespace RengeGames.HealthBars.Primitives
{
    internal static class NamespaceAnchor
    {
    }
}
