// Stand-in for the marking host: namespaces the program imports without using anything from them.
namespace OBNELIN.Marker.GUI.Common.AttachedMouseControls
{
    internal static class NamespaceMarker { }
}

namespace OBNELIN.Marker.GUI.Common.StagePositionsViewControls
{
    internal static class NamespaceMarker { }
}

namespace OBNELIN.Marker.Configuration.Definitions
{
    internal static class NamespaceMarker { }
}

namespace OBNELIN.Marker.Job.Executor
{
    internal static class NamespaceMarker { }
}

namespace OBNELIN.Marker.Common.GUI
{
    internal static class NamespaceMarker { }
}

namespace OBNELIN.Marker.VectorGraphicElement.ListElementHandler
{
    internal static class NamespaceMarker { }
}
