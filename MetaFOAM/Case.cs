using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace MetaFOAM
{
    /// <summary>A case on disk: the folder its files live in.</summary>
    public abstract class Case
    {
        protected Case(string caseDir)
        {
            CaseDir = caseDir;
        }

        public string CaseDir { get; }
    }

    /// <summary>An interval along one axis of a box.</summary>
    public readonly struct Extent
    {
        public Extent(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; }
        public double Max { get; }
        public double Length => Max - Min;

        public override string ToString() => FormattableString.Invariant($"{Min} to {Max}");
    }

    /// <summary>The frame of a box: its origin and its X and Y axes (Z is X × Y).</summary>
    public class BoxFrame
    {
        public BoxFrame(Vec3 origin, Vec3 xAxis, Vec3 yAxis)
        {
            Origin = origin;
            XAxis = xAxis;
            YAxis = yAxis;
        }

        public Vec3 Origin { get; }
        public Vec3 XAxis { get; }
        public Vec3 YAxis { get; }
        public Vec3 ZAxis => Vec3.Cross(XAxis, YAxis);

        public Vec3 PointAt(double x, double y, double z) => Origin + XAxis * x + YAxis * y + ZAxis * z;

        /// <summary>A world point in this frame's coordinates.</summary>
        public Vec3 ToLocal(Vec3 p) => new Vec3(Vec3.Dot(p - Origin, XAxis), Vec3.Dot(p - Origin, YAxis), Vec3.Dot(p - Origin, ZAxis));
    }

    /// <summary>A box given by a frame and its extents measured along the frame's axes.</summary>
    public class OrientedBox
    {
        public OrientedBox(BoxFrame plane, Extent x, Extent y, Extent z)
        {
            Plane = plane;
            X = x;
            Y = y;
            Z = z;
        }

        public BoxFrame Plane { get; }
        public Extent X { get; }
        public Extent Y { get; }
        public Extent Z { get; }

        /// <summary>The corners in world coordinates, in blockMesh's order: the bottom four counter-clockwise from (X.Min, Y.Min), then the top four.</summary>
        public Vec3[] Corners() => new[] { Z.Min, Z.Max }
            .SelectMany(z => new[] { (X.Min, Y.Min), (X.Max, Y.Min), (X.Max, Y.Max), (X.Min, Y.Max) }.Select(c => Plane.PointAt(c.Item1, c.Item2, z)))
            .ToArray();

        public override string ToString() => $"Box X {X}, Y {Y}, Z {Z}";
    }

    /// <summary>
    /// An Outdoor+ case: its regions, the user's setting and the domain around the geometry, kept in
    /// memory until <see cref="WriteCase"/> writes them under CaseDir (the working directory joined
    /// with the case name).
    /// </summary>
    public abstract partial class OutdoorPlusCaseCore : Case
    {
        /// <summary>Box Domain's default cell size, for a list that leaves it unset.</summary>
        const double DefaultCellSize = 20;

        readonly Setting _setting;
        readonly double _cellSize;

        /// <summary>
        /// Builds the case without writing anything. domainBoxParas is Box Domain's list [cell size,
        /// front, back, side, top, refinement box]; -1 (or a missing value) means not set: a side that
        /// is not set is not padded. The domain's X axis is the wind's flow direction (the air
        /// region's inlet flowDir, else world X), so front is upwind and back downwind; the floor
        /// stays at the geometry's lowest point.
        /// </summary>
        protected OutdoorPlusCaseCore(string caseName, string workDir, double[] domainBoxParas, AirRegion airRegion,
            VegetationRegion vegetationRegion, BuildingRegion buildingRegion, Setting setting, TerrainRegion terrainRegion = null)
            : base(Path.Combine(workDir, caseName))
        {
            Name = caseName;
            AirRegion = airRegion;
            VegetationRegion = vegetationRegion;
            BuildingRegion = buildingRegion;
            TerrainRegion = terrainRegion;
            _setting = setting ?? new Setting();

            double Para(int i) => i < domainBoxParas.Length && domainBoxParas[i] >= 0 ? domainBoxParas[i] : 0;
            _cellSize = Para(0) > 0 ? Para(0) : DefaultCellSize;

            var plane = FlowFrame(airRegion);
            var local = TotalMesh.Vertices.Select(v => plane.ToLocal(new Vec3(v[0], v[1], v[2]))).ToList();
            Extent Bounds(Func<Vec3, double> c, double low, double high) => local.Count == 0
                ? new Extent(-low, high)
                : new Extent(local.Min(c) - low, local.Max(c) + high);
            Domain = new OrientedBox(plane, Bounds(p => p.X, Para(1), Para(2)), Bounds(p => p.Y, Para(3), Para(3)), Bounds(p => p.Z, 0, Para(4)));
            double r = Para(5);
            Refinement = new OrientedBox(plane, Bounds(p => p.X, r, r), Bounds(p => p.Y, r, r), Bounds(p => p.Z, 0, r));
        }

        protected string Name { get; }

        public AirRegion AirRegion { get; }
        public VegetationRegion VegetationRegion { get; }
        public BuildingRegion BuildingRegion { get; }
        /// <summary>Null when the case has no terrain.</summary>
        public TerrainRegion TerrainRegion { get; }

        public OrientedBox Domain { get; }
        public OrientedBox Refinement { get; }

        IEnumerable<Region> Regions => new Region[] { AirRegion, VegetationRegion, BuildingRegion, TerrainRegion }.Where(r => r != null);

        /// <summary>The surfaces of all regions as one mesh.</summary>
        public STLMesh TotalMesh
        {
            get
            {
                var vertices = new List<double[]>();
                var faces = new List<int[]>();
                foreach (var mesh in Regions.Select(r => r.SurfaceMesh).Where(m => m != null))
                {
                    int offset = vertices.Count;
                    vertices.AddRange(mesh.Vertices);
                    faces.AddRange(mesh.Faces.Select(f => f.Select(i => i + offset).ToArray()));
                }
                return new STLMesh(StlFormat.ASCII, vertices, faces);
            }
        }

        /// <summary>The wind's horizontal direction as X, world Z up.</summary>
        static BoxFrame FlowFrame(AirRegion air)
        {
            var flowDir = air?.Setting.Entries.LastOrDefault(e => e.Key.ToString() == "boundaryField.front.flowDir")?.Value as string;
            var x = Util.TryParseVector(flowDir, out double dx, out double dy, out _) && dx * dx + dy * dy > 0
                ? new Vec3(dx, dy, 0).Normalized()
                : new Vec3(1, 0, 0);
            return new BoxFrame(new Vec3(0, 0, 0), x, Vec3.Cross(new Vec3(0, 0, 1), x));
        }

        #region files

        /// <summary>
        /// Every file of the case: the regions' surfaces, then the dictionaries, each gathering in
        /// order the case's base (<see cref="BaseCase"/>: a serial decomposeParDict, regionProperties,
        /// the dictionaries the meshing reads and the regions' whole fields), the regions' settings,
        /// the user's setting, the refinement box of each snappyHexMeshDict and the domain's
        /// blockMeshDict; a later entry wins on the same key.
        /// </summary>
        IEnumerable<FileContainer> FileContainers
        {
            get
            {
                var entries = BaseCase();
                foreach (var r in Regions) entries.AddSetting(r.Setting);
                entries.AddSetting(_setting);

                var refinement = Refinement.Corners();
                foreach (var snappy in entries.Entries.Select(e => e.Address).Where(a => a.Top == TopFolder.system && a.File.StartsWith("snappyHexMeshDict.")).Distinct().ToList())
                {
                    var box = new Foamonary();
                    box.AddValue("type", "searchableBox");
                    box.AddValue("min", Vector(new Vec3(refinement.Min(c => c.X), refinement.Min(c => c.Y), refinement.Min(c => c.Z))));
                    box.AddValue("max", Vector(new Vec3(refinement.Max(c => c.X), refinement.Max(c => c.Y), refinement.Max(c => c.Z))));
                    entries.AddEntry(new Entry(snappy, new EntryKey("geometry", "refinementBox"), box));
                }
                entries.AddSetting(BlockMeshDict());

                return Regions.SelectMany(r => r.FileContainers.OfType<MeshContainer>()).Concat(entries.ToFileContainers());
            }
        }

        static string Vector(Vec3 v) => Util.FormatVector(v.X, v.Y, v.Z);

        /// <summary>The domain as one block of cells of the cell size, its faces the patches front (inlet), back, sides, top and ground.</summary>
        Setting BlockMeshDict()
        {
            var address = new Address(TopFolder.system, "blockMeshDict");
            int Cells(Extent e) => Math.Max(1, (int)Math.Ceiling(e.Length / _cellSize - 1e-9));
            var boundary = new Foamist();
            foreach (var (name, type, faces) in new[]
            {
                ("front", "patch", "((0 4 7 3))"), ("back", "patch", "((1 2 6 5))"), ("sides", "patch", "((0 1 5 4) (3 7 6 2))"),
                ("top", "patch", "((4 5 6 7))"), ("ground", "wall", "((0 3 2 1))"),
            })
            {
                var patch = new Foamonary();
                patch.AddValue("type", type);
                patch.AddValue("faces", faces);
                boundary.Add(name, patch);
            }
            return new Setting(new List<Entry>
            {
                new Entry(address, new EntryKey("convertToMeters"), "1"),
                new Entry(address, new EntryKey("vertices"), "(" + string.Join(" ", Domain.Corners().Select(Vector)) + ")"),
                new Entry(address, new EntryKey("blocks"), $"(hex (0 1 2 3 4 5 6 7) ({Cells(Domain.X)} {Cells(Domain.Y)} {Cells(Domain.Z)}) simpleGrading (1 1 1))"),
                new Entry(address, new EntryKey("edges"), "()"),
                new Entry(address, new EntryKey("boundary"), boundary),
                new Entry(address, new EntryKey("mergePatchPairs"), "()"),
            });
        }

        /// <summary>Finds a file of the case in memory by its address.</summary>
        public bool TryGetFileContainer(Address address, out FileContainer container, out string message)
        {
            container = FileContainers.FirstOrDefault(f => f.Address.Equals(address));
            message = container == null ? $"The case has no file {address}." : "";
            return container != null;
        }

        /// <summary>Writes every file of the case under CaseDir and returns the log of what it wrote.</summary>
        public string WriteCase()
        {
            var log = new StringBuilder();
            // Each region's constant folder, which the meshing scripts move the region's mesh into.
            foreach (var r in Regions) Directory.CreateDirectory(Path.Combine(CaseDir, "constant", r.Name));
            foreach (var file in FileContainers)
            {
                var path = Path.Combine(new[] { CaseDir }.Concat(file.Address.ToString().Split('/')).ToArray());
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, file is MeshContainer m ? StlText(file.Address.File, m.STLMesh) : DictionaryText(file));
                log.AppendLine($"Wrote {file.Address}");
            }
            log.AppendLine($"Case '{Name}' written to {CaseDir}");
            return log.ToString();
        }

        /// <summary>An OpenFOAM file: the FoamFile header and the dictionary; a table is written as its list alone.</summary>
        static string DictionaryText(FileContainer file)
        {
            var dict = file.Foamonary;
            if (!Util.IsTable(dict))
            {
                dict.TryGetValue("internalField", out var internalField);
                var header = new Foamonary();
                header.AddValue("version", "2.0");
                header.AddValue("format", "ascii");
                header.AddValue("class", file.Address.Top != TopFolder.zero ? "dictionary"
                    : internalField is string s && s.StartsWith("uniform (") ? "volVectorField" : "volScalarField");
                header.AddValue("location", "\"" + file.Address.ToString().Substring(0, Math.Max(0, file.Address.ToString().LastIndexOf('/'))) + "\"");
                header.AddValue("object", file.Address.File);
                var withHeader = new Foamonary();
                withHeader.AddFoamanary("FoamFile", header);
                withHeader.Items.AddRange(dict.Items);
                dict = withHeader;
            }
            var sb = new StringBuilder();
            Util.PrintOFDictionaryNew(dict, 0, true, ref sb, true);
            return sb.ToString();
        }

        static string StlText(string fileName, STLMesh mesh)
        {
            string name = Path.GetFileNameWithoutExtension(fileName);
            var sb = new StringBuilder().AppendLine("solid " + name);
            foreach (var f in mesh.Faces)
            {
                var p = f.Select(i => new Vec3(mesh.Vertices[i][0], mesh.Vertices[i][1], mesh.Vertices[i][2])).ToArray();
                var n = Vec3.Cross(p[1] - p[0], p[2] - p[0]).Normalized();
                sb.AppendLine("  facet normal " + Vector(n).Trim('(', ')'));
                sb.AppendLine("    outer loop");
                foreach (var v in p) sb.AppendLine("      vertex " + Vector(v).Trim('(', ')'));
                sb.AppendLine("    endloop").AppendLine("  endfacet");
            }
            return sb.AppendLine("endsolid " + name).ToString();
        }

        /// <summary>
        /// Loads the surface foamToSurface wrote (constant/triSurface/&lt;file&gt;, an OBJ) into the
        /// named region and writes it as that region's STL beside it, for the meshing that follows.
        /// </summary>
        public void FinalizeTerrainExtraction(string file, string region)
        {
            var target = Regions.First(r => r.Name == region);
            var folder = Path.Combine(CaseDir, "constant", "triSurface");
            var vertices = new List<double[]>();
            var faces = new List<int[]>();
            foreach (var parts in File.ReadLines(Path.Combine(folder, file)).Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)))
            {
                if (parts.Length >= 4 && parts[0] == "v")
                    vertices.Add(parts.Skip(1).Take(3).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray());
                else if (parts.Length >= 4 && parts[0] == "f")
                {
                    var idx = parts.Skip(1).Select(s => int.Parse(s.Split('/')[0], CultureInfo.InvariantCulture) - 1).ToArray();
                    for (int i = 1; i + 1 < idx.Length; i++) faces.Add(new[] { idx[0], idx[i], idx[i + 1] });
                }
            }
            target.SurfaceMesh = new STLMesh(StlFormat.ASCII, vertices, faces);
            File.WriteAllText(Path.Combine(folder, region + ".stl"), StlText(region + ".stl", target.SurfaceMesh));
        }

        #endregion

        #region pipelines

        static string Tee(string command, string log) => $"{command} 2>&1 | tee -a {log}";

        int Subdomains()
        {
            if (!TryGetFileContainer(new Address(TopFolder.system, "decomposeParDict"), out var dict, out string message)) throw new Exception(message);
            if (!dict.Foamonary.TryGetValue("numberOfSubdomains", out object value) || value is not string n)
                throw new Exception("numberOfSubdomains value was not found in decomposeParDict");
            return int.Parse(n, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The meshing pipeline, one step per log: the terrain extraction (when asked for and the case
        /// has terrain), blockMesh, surfaceFeatures, snappyHexMesh for air and vegetation (decomposed
        /// under mpirun when parallel), the extruded building and terrain layers, the air's cell sets
        /// and fields, and checkMesh of every region. The closing line is the caller's.
        /// </summary>
        public IEnumerable<OpenFoamStep> GetMeshingSteps(bool parallel, bool includeTerrainExtraction)
        {
            int np = parallel ? Subdomains() : 1, order = 1;
            string V = VegetationRegion.Name, B = BuildingRegion.Name, T = TerrainRegion?.Name;
            var steps = new List<OpenFoamStep>();
            void Add(string log, IEnumerable<string> commands, string expectedOutput = null) => steps.Add(new OpenFoamStep(
                order++, Path.GetFileNameWithoutExtension(log), log, commands.ToList(), expectedOutput != null, expectedOutput ?? ""));
            IEnumerable<string> Snappy(string copyBackground, string dict, string decomposeArgs, string log) =>
                new[] { copyBackground, $"cp system/snappyHexMeshDict.{dict} system/snappyHexMeshDict" }.Concat(parallel
                    ? new[] { Tee($"decomposePar {decomposeArgs}", log), Tee($"mpirun -np {np} snappyHexMesh -overwrite -parallel", log), Tee("reconstructPar -constant -latestTime -noFields", log) }
                    : new[] { Tee("snappyHexMesh -overwrite", log) });
            void Extrude(string region, string dict, string log1, string log2, params string[] before)
            {
                Add(log1, before.Concat(new[] { $"cp system/{region}/{dict}_layer1 system/extrudeMeshDict", Tee("extrudeMesh", log1) }));
                Add(log2, new[]
                {
                    $"cp system/{region}/{dict}_layer2 system/extrudeMeshDict", Tee("extrudeMesh", log2),
                    "mv constant/polyMesh/sets/addedCells* constant/polyMesh/sets/addedCells_layer2",
                    $"rm -rf constant/{region}/polyMesh", $"mv constant/polyMesh constant/{region}",
                });
            }

            if (includeTerrainExtraction && T != null)
            {
                Add("00a_blockMesh.txt", new[] { Tee("blockMesh", "00a_blockMesh.txt") });
                Add("00b_snappyHexMesh.txt", new[]
                {
                    Tee("snappyHexMesh -dict system/snappyHexMeshDict.terrain -overwrite", "00b_snappyHexMesh.txt"),
                    "foamToSurface constant/triSurface/terrain.obj",
                    "rm -f 0/cellLevel 0/pointLevel 0/cellLevel.gz 0/pointLevel.gz",
                    "rm -rf constant/polyMesh",
                }, "terrain.obj");
            }
            Add("01_blockMesh.txt", new[] { Tee("blockMesh", "01_blockMesh.txt") });
            Add("02_surfaceFeatures.txt", new[] { Tee("surfaceFeatures", "02_surfaceFeatures.txt") });
            Add("03_snappyHexMesh_air.txt", Snappy("cp -r constant/polyMesh constant/polyMesh.bckp", "air", "-force", "03_snappyHexMesh_air.txt")
                .Concat(new[] { "rm -rf constant/air/polyMesh", "mv constant/polyMesh constant/air/" }));
            Add("04_changeDictionary_air.txt", new[] { Tee("changeDictionary -region air", "04_changeDictionary_air.txt") });
            Add("05_snappyHexMesh_veg.txt", Snappy("cp -r constant/polyMesh.bckp constant/polyMesh", "veg", "-copyZero -force", "05_snappyHexMesh_veg.txt")
                .Concat(new[] { $"rm -rf constant/{V}/polyMesh", $"mv constant/polyMesh constant/{V}/" }));
            Add("06_createPatch_veg.txt", new[] { Tee($"createPatch -region {V} -overwrite", "06_createPatch_veg.txt") });
            Add("07_changeDictionary_veg.txt", new[] { Tee($"changeDictionary -region {V}", "07_changeDictionary_veg.txt"), "rm -rf constant/polyMesh.bckp" });
            Extrude(B, "extrudeMeshDict_buildings", $"08a_extrudeMesh_{B}.txt", $"08b_extrudeMesh_{B}.txt", "rm -rf system/extrudeMeshDict");
            Add($"09_createPatch_{B}.txt", new[] { Tee($"createPatch -region {B} -overwrite", $"09_createPatch_{B}.txt") });
            Add($"10_changeDictionary_{B}.txt", new[] { Tee($"changeDictionary -region {B}", $"10_changeDictionary_{B}.txt") });
            Add($"11_topoSet_{B}.txt", new[] { Tee($"topoSet -region {B}", $"11_topoSet_{B}.txt") });
            if (T != null)
            {
                Extrude(T, "extrudeMeshDict_terrain", $"12_extrudeMesh_{T}_layer1.txt", $"13_extrudeMesh_{T}_layer2.txt");
                Add($"14_createPatch_{T}.txt", new[] { Tee($"createPatch -region {T} -overwrite", $"14_createPatch_{T}.txt") });
                Add($"15_changeDictionary_{T}.txt", new[] { Tee($"changeDictionary -region {T}", $"15_changeDictionary_{T}.txt") });
                Add($"16_topoSet_{T}.txt", new[] { Tee($"topoSet -region {T}", $"16_topoSet_{T}.txt") });
            }
            Add("17_topoSet_air.txt", new[] { Tee("topoSet -region air", "17_topoSet_air.txt") });
            Add("18_setFields_air.txt", new[] { Tee("setFields -region air", "18_setFields_air.txt") });
            foreach (var r in new[] { "air", V, B, T }.Where(r => r != null))
                Add($"checkMesh_{r}.txt", (r == "air" ? new[] { "echo \"=== Running checkMesh for all regions ===\"" } : new string[0])
                    .Concat(new[] { Tee($"checkMesh -region {r}", $"checkMesh_{r}.txt") }));
            return steps;
        }

        /// <summary>
        /// The simulation pipeline: faceAgglomerate, calcLAI, viewFactorsGen and solarRayTracingGen
        /// on their regions, then urbanMicroclimateFoam; parallel runs decompose all regions first,
        /// run each tool under mpirun and reconstruct at the end. The steps are the same whether the
        /// run is interactive or not: the closing line, and its pause, are the caller's.
        /// </summary>
        public IEnumerable<OpenFoamStep> GetSimulationSteps(bool parallel, bool interactive)
        {
            string V = VegetationRegion.Name;
            var tools = new[] { $"faceAgglomerate -region {V}", "calcLAI -region air", $"viewFactorsGen -region {V}", $"solarRayTracingGen -region {V}", "urbanMicroclimateFoam" };
            var logs = parallel
                ? new[] { "run_02_faceAgglomerateLog.txt", "run_03_calcLAILog.txt", "run_04_viewFactorsGenLog.txt", "run_05_solarRayTracingGen.txt", "23_urbanMicroClimateFoamLog.txt" }
                : new[] { "run_01_faceAgglomerate.txt", "run_02_calcLAI.txt", "run_03_viewFactors.txt", "run_04_solarRayTracing.txt", "run_05_urbanMicroclimateFoam.txt" };
            int np = parallel ? Subdomains() : 1, order = 1;
            var steps = new List<OpenFoamStep>();
            void Add(string log, string command) => steps.Add(new OpenFoamStep(order++, Path.GetFileNameWithoutExtension(log), log, new List<string> { command }, false, ""));
            if (parallel) Add("run_01_decomposePar.txt", Tee("decomposePar -force -allRegions", "run_01_decomposePar.txt"));
            for (int i = 0; i < tools.Length; i++)
                Add(logs[i], parallel ? $"mpirun -np {np} {tools[i]} -parallel 2>&1 | tee {logs[i]}" : $"{tools[i]} 2>&1 | tee {logs[i]}");
            if (parallel) Add("run_24_reconstructParLog.txt", "reconstructPar -allRegions | tee run_24_reconstructParLog.txt");
            return steps;
        }

        #endregion
    }
}
