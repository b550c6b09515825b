// Stand-in for the marking host's shared library: namespaces the program imports without using anything from them.
namespace OBNELIN.Shared.Json
{
    internal static class NamespaceMarker { }
}

namespace OBNELIN.Shared.Prism.Events
{
    internal static class NamespaceMarker { }
}
