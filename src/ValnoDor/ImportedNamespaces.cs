// Namespaces that game files import without using anything from them.
namespace COC
{
    internal static class Placeholder
    {
    }
}

namespace KittyUtils
{
    internal static class Placeholder
    {
    }
}

namespace BinaryEncoding
{
    internal static class Placeholder
    {
    }
}

namespace ValnoDor.Resilience
{
    internal static class Placeholder
    {
    }
}
