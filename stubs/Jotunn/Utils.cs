// Stand-in for the Jotunn.Utils namespace, which the mod imports but takes nothing from.
namespace Jotunn.Utils
{
    internal static class NamespaceAnchor
    {
    }
}
