using System.Collections.Generic;
using Rhino.Geometry;

namespace GUI
{
    /// <summary>What a case shows of itself: its name, kind, geometry and domain.</summary>
    public interface ICaseInfo
    {
        string CaseName { get; }
        string CaseKind { get; }
        Mesh DisplayMesh { get; }
        Box DomainBox { get; }
    }

    /// <summary>The geometry of a case that the geometry check inspects, and its folder.</summary>
    public interface ICheckableGeometry
    {
        Mesh CheckBuildingMesh { get; }
        IReadOnlyList<Mesh> CheckTreeMeshes { get; }
        string CheckCaseDir { get; }
    }
}
