// Namespaces that the plug-ins' files import. A namespace exists for an importer only when it
// holds a type, so the two that hold nothing of their own carry an empty internal marker.
namespace MetaFOAM.Enums
{
    /// <summary>The kind of a region, as regionProperties groups them.</summary>
    public enum RegionType { fluid, solid, vegetation }
}

namespace OutdoorPlus.Parameters
{
    internal static class NamespaceMarker { }
}

namespace UtilityWorker
{
    internal static class NamespaceMarker { }
}
