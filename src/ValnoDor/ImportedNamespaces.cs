// Namespaces that game files import without using anything from them.
namespace KittyUtils
{
    internal static class Placeholder
    {
    }
}
