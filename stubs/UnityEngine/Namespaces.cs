// Stands in for UnityEngine.Networking and UnityEngine.Rendering, imported by the scripts but unused: the namespaces only.
namespace UnityEngine.Networking { internal static class NamespacePlaceholder { } }
namespace UnityEngine.Rendering { internal static class NamespacePlaceholder { } }
