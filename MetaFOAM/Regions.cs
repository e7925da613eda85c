using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MetaFOAM.Enums;

namespace MetaFOAM
{
    /// <summary>
    /// A region of a case: its name, kind and setting. Its files are one container per address of
    /// the setting's entries, after the container of its surface when it has one.
    /// </summary>
    public abstract class Region
    {
        readonly STLMesh _mesh;

        protected Region(string name, RegionType type, Setting setting, STLMesh mesh = null)
        {
            Name = name;
            RegionType = type;
            Setting = setting;
            _mesh = mesh;
        }

        protected Region(Region other) : this(other.Name, other.RegionType, other.Setting.Copy(), other._mesh) { }

        public string Name { get; }
        public RegionType RegionType { get; }
        public Setting Setting { get; }

        protected STLMesh SurfaceMesh => _mesh;

        public IEnumerable<FileContainer> FileContainers
        {
            get
            {
                var files = Setting.ToFileContainers();
                if (_mesh == null) return files;
                var stl = new MeshContainer(new Address(TopFolder.constant, "", new[] { "triSurface" }, Name + ".stl"), _mesh);
                return new FileContainer[] { stl }.Concat(files);
            }
        }

        public override string ToString() => $"{RegionType} region {Name} ({FileContainers.Count()} files)";
    }

    public class AirRegion : Region
    {
        public AirRegion(Setting setting) : base("air", RegionType.fluid, setting) { }

        public AirRegion(AirRegion other) : base(other) { }
    }

    public class BuildingRegion : Region
    {
        public BuildingRegion(string name, Setting setting, STLMesh mesh) : base(name, RegionType.solid, setting, mesh) { }

        public BuildingRegion(BuildingRegion other) : base(other) { }

        public STLMesh Mesh => SurfaceMesh;
    }

    public class VegetationRegion : Region
    {
        public VegetationRegion(Setting setting, STLMesh mesh, double lad) : base("vegetation", RegionType.vegetation, setting, mesh)
        {
            LAD = lad;
        }

        public VegetationRegion(VegetationRegion other) : base(other)
        {
            LAD = other.LAD;
        }

        public STLMesh Mesh => SurfaceMesh;

        /// <summary>Leaf area density (m²/m³).</summary>
        public double LAD { get; }
    }

    /// <summary>The ground: a surface layer over a soil layer, extruded to the given depths.</summary>
    public class TerrainRegion : Region
    {
        public TerrainRegion(Setting setting, double srfDepth, double soilDepth) : base("terrain", RegionType.solid, setting)
        {
            Setting.AddEntry(Thickness(1, srfDepth));
            Setting.AddEntry(Thickness(2, soilDepth));
        }

        public TerrainRegion(TerrainRegion other) : base(other) { }

        Entry Thickness(int layer, double depth) => new Entry(
            new Address(TopFolder.system, Name, "extrudeMeshDict_terrain_layer" + layer),
            new EntryKey("linearNormalCoeffs", "thickness"),
            depth.ToString(CultureInfo.InvariantCulture));
    }
}
