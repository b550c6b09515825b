// Stand-in for Prism: namespaces the program imports without using anything from them.
namespace Prism.Commands
{
    internal static class NamespaceMarker { }
}

namespace Prism.Events
{
    internal static class NamespaceMarker { }
}
