/*
 * Grasshopper component that meshes the input Breps, lays a flat multi-resolution point set over
 * their bounding rectangle, drops those points vertically onto the meshed input, and returns the
 * draped terrain joined to a lowered flat copy by side walls. SolveInstance reads and validates
 * the four inputs, packs them into TerrainMeshSettings and passes the Brep list to
 * TerrainMeshGenerator. GenerateTerrainMesh then runs a fixed pipeline: mesh the inputs, build
 * three nested rectangles around one centroid, sample points, triangulate in XY, project,
 * retriangulate, offset a base, stitch walls and merge. The Vertex class adapts points to
 * MIConvexHull's Delaunay triangulation, which sees only X and Y. Most helpers swallow exceptions
 * and return empty results, so a failure shows up as fewer points or a missing part rather than as
 * an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using MIConvexHull;

namespace OutdoorPlus.CMP.Terrain
{
    /// <summary>
    /// Advanced terrain mesh generator that creates a multi-resolution mesh from input geometry.
    /// The mesh has higher detail in inner regions and lower detail in outer regions.
    /// </summary>
    public class AdvancedTerrainCMP : GH_Component
    {
        #region Constants
        /// <summary>
        /// Spacing defaults feed TerrainMeshSettings. The component never overrides them, so these
        /// values always set point density: the inner grid at 10, the main grid at 25, and the
        /// outer border at 20.
        /// </summary>
        private const double DEFAULT_INNER_GRID_SPACING = 10.0;
        private const double DEFAULT_MAIN_GRID_SPACING = 25.0;
        private const double DEFAULT_OUTER_BOUNDARY_SPACING = 20.0;
        /// <summary>
        /// Passed to the Delaunay triangulation as its plane tolerance.
        /// </summary>
        private const double PLANE_TOLERANCE = 1e-10;
        /// <summary>
        /// Angle and aspect-ratio limits handed to ConvertTrianglesToQuads after triangulation.
        /// </summary>
        private const double MESH_ANGLE_TOLERANCE = 0.034;
        private const double MESH_ASPECT_RATIO = 0.875;
        /// <summary>
        /// Shrinks the main rectangle slightly, so its grid points lie just inside the original
        /// bounding rectangle rather than on it.
        /// </summary>
        private const double MAIN_REGION_SCALE = 0.999;
        /// <summary>
        /// Shared tolerance for duplicate culling, the point-in-region test, and Vertex equality
        /// and hashing.
        /// </summary>
        private const double POINT_TOLERANCE = 0.001;
        #endregion

        public AdvancedTerrainCMP() 
            : base("Advanced Terrain Mesh", 
                "AdvTerrain", 
                "Generate a multi-resolution terrain mesh from input geometry with a solid base.\n" +
                "OutdoorPlus", 
                "Eddy3D", 
                "12 | Outdoor+ · Regions")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Declared as a Brep list. SolveInstance casts the Breps to GeometryBase, so
            // ConvertGeometryToMesh always takes its Brep branch for input from this component.
            pManager.AddBrepParameter("Geometry", "Geo", "Input geometry used to generate the terrain mesh.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Inner Scale", "Inner", "Scale factor for the high-detail inner region. Optional; default is 0.5.", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("Outer Scale", "Outer", "Scale factor for the low-detail outer region. Optional; default is 1.2.", GH_ParamAccess.item, 1.2);
            pManager.AddNumberParameter("Base Height", "Base", "Height of the solid base below the terrain. Optional; default is 10.", GH_ParamAccess.item, 10.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Terrain Mesh", "Mesh", "Generated terrain mesh.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var terrain = new List<Brep>();
            var innerRegionScale = 0.5;
            var outerRegionScale = 1.2;
            var baseHeight = 10.0;

            // If any read fails, the solve ends with no output and no message. The optional inputs
            // normally fall back to their registered defaults.
            if (!DA.GetDataList(0, terrain)) return;
            if (!DA.GetData(1, ref innerRegionScale)) return;
            if (!DA.GetData(2, ref outerRegionScale)) return;
            if (!DA.GetData(3, ref baseHeight)) return;

            var terrains = terrain.Cast<GeometryBase>().ToList();

            // Validation runs before any geometry work. A rejected input reports an error and
            // leaves the output unset.
            if (!ValidateInputs(terrains, innerRegionScale, outerRegionScale, baseHeight, out string errorMessage))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, errorMessage);
                return;
            }

            try
            {
                // Grid spacings keep their defaults. ShouldCloseMesh is forced to false, so
                // CombineMeshes skips FillHoles.
                var settings = new TerrainMeshSettings
                {
                    InnerRegionScale = innerRegionScale,
                    OuterRegionScale = outerRegionScale,
                    BaseHeight = baseHeight,
                    ShouldCloseMesh = false  // Preserve terrain bottom geometry
                };

                var generator = new TerrainMeshGenerator(settings);
                // Throws InvalidOperationException when no input yields a valid mesh. The catch
                // below turns that into an error message, and SetData is never reached.
                var terrainMesh = generator.GenerateTerrainMesh(terrains);

                DA.SetData(0, terrainMesh);

                // The component message shows whether the merged mesh is closed, plus its vertex
                // and face counts.
                if (terrainMesh != null && terrainMesh.IsValid)
                {
                    var isClosed = terrainMesh.IsClosed ? "Closed" : "Open";
                    Message = $"{isClosed}: {terrainMesh.Vertices.Count}v, {terrainMesh.Faces.Count}f";
                }
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Error generating mesh: {ex.Message}");
            }
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure sets the message. Example: inner 1.5
        /// with outer 1.2 passes the positivity check but fails the ordering check. A base height
        /// of exactly 0 is accepted.
        /// </summary>
        private bool ValidateInputs(List<GeometryBase> terrs, double iRegionScale, double oRegionScale, double baseHeight, out string errorMessage)
        {
            errorMessage = string.Empty;

            if (terrs == null || terrs.Count == 0)
            {
                errorMessage = "No terrain geometry provided";
                return false;
            }

            // Null entries are allowed as long as at least one entry is valid. The generator
            // filters the invalid ones again later.
            if (!terrs.Any(t => t?.IsValid == true))
            {
                errorMessage = "No valid terrain geometry provided";
                return false;
            }

            if (iRegionScale <= 0 || oRegionScale <= 0)
            {
                errorMessage = "Scale values must be positive";
                return false;
            }

            // The inner scale must be strictly smaller. Equal scales would place the dense inner
            // grid on the same rectangle as the outer border.
            if (iRegionScale >= oRegionScale)
            {
                errorMessage = "Inner region scale must be smaller than outer region scale";
                return false;
            }

            if (baseHeight < 0)
            {
                errorMessage = "Base height must be non-negative";
                return false;
            }

            return true;
        }

        protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(Properties.Resources.advancedterrainmesh);
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        public override Guid ComponentGuid => new Guid("8DF4A67C-7B1B-4A7A-9030-30BC28F4185D");

        #region Helper Classes

        /// <summary>
        /// Value holder passed once to TerrainMeshGenerator. Only the first four properties are set
        /// by the component.
        /// </summary>
        public class TerrainMeshSettings
        {
            public double InnerRegionScale { get; set; } = 0.5;
            public double OuterRegionScale { get; set; } = 1.2;
            public double BaseHeight { get; set; } = 10.0;
            public double InnerGridSpacing { get; set; } = DEFAULT_INNER_GRID_SPACING;
            public double MainGridSpacing { get; set; } = DEFAULT_MAIN_GRID_SPACING;
            public double OuterBoundarySpacing { get; set; } = DEFAULT_OUTER_BOUNDARY_SPACING;
            public bool ShouldCloseMesh { get; set; } = true;
        }

        /// <summary>
        /// Holds the settings for one run. GenerateTerrainMesh keeps no other state between calls.
        /// </summary>
        public class TerrainMeshGenerator
        {
            private readonly TerrainMeshSettings _settings;

            public TerrainMeshGenerator(TerrainMeshSettings settings)
            {
                // A null settings object fails fast here instead of deep inside the pipeline.
                _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            }

            public Mesh GenerateTerrainMesh(List<GeometryBase> terrainInputs)
            {
                // Step 1: Convert inputs to mesh
                var terrainMesh = ConvertInputsToMesh(terrainInputs);
                // Only a total failure throws: at least one input must produce faces.
                if (terrainMesh == null || !terrainMesh.IsValid)
                {
                    throw new InvalidOperationException("Failed to create valid terrain mesh");
                }

                // Step 2: Create bounding box and regions
                var boundingBox = terrainMesh.GetBoundingBox(true);
                // The rectangle comes from the four bottom corners of the bounding box, so every
                // sampled point starts at the box's minimum Z.
                var boundaryPolyline = CreateBoundingBoxPolyline(boundingBox);
                // The regions are scaled copies of the bounding rectangle, not of the terrain
                // outline.
                var regions = CreateRegionsOfInterest(boundaryPolyline);

                // Step 3: Generate points for all regions
                var allPoints = GenerateAllRegionPoints(regions);

                // Step 4: Create initial triangulated mesh
                var triangulatedMesh = CreateDelaunayMesh(allPoints);

                // Step 5: Project vertices onto original terrain surface
                var projectedVertices = ProjectVerticesOnTerrain(
                    triangulatedMesh.Vertices.ToPoint3dArray(), terrainMesh);

                // Step 6: Create final triangulated mesh
                var finalMesh = CreateDelaunayMesh(projectedVertices);

                // Step 7: Create solid base
                var baseMesh = CreateBaseMesh(triangulatedMesh);

                // Step 8: Create boundary mesh
                var boundaryMesh = CreateBoundaryMesh(finalMesh, baseMesh);

                // Step 9: Combine meshes
                return CombineMeshes(finalMesh, boundaryMesh, baseMesh);
            }

            /// <summary>
            /// Appends every mesh from every valid input into one mesh. An input that throws while
            /// meshing is skipped silently. Returns null when nothing produced a face.
            /// </summary>
            private Mesh? ConvertInputsToMesh(List<GeometryBase> terrainInputs)
            {
                var appendMesh = new Mesh();

                foreach (var input in terrainInputs.Where(g => g?.IsValid == true))
                {
                    try
                    {
                        var meshes = ConvertGeometryToMesh(input);

                        foreach (var mesh in meshes.Where(m => m?.IsValid == true))
                        {
                            appendMesh.Append(mesh);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                if (appendMesh.Faces.Count > 0)
                {
                    // Removes unused vertices and other leftovers before the mesh is used for ray
                    // projection.
                    appendMesh.Compact();
                    return appendMesh;
                }

                return null;
            }

            /// <summary>
            /// Returns the mesh itself for Mesh input. Breps and Surfaces are meshed with default
            /// parameters. Any other type, or a failed conversion, gives an empty array.
            /// </summary>
            private Mesh[] ConvertGeometryToMesh(GeometryBase geometry)
            {
                switch (geometry)
                {
                    case Mesh mesh:
                        return [mesh];
                    case Brep brep:
                        return Mesh.CreateFromBrep(brep, MeshingParameters.Default) ?? new Mesh[0];
                    case Surface surface:
                        // The temporary Brep is disposed once meshed. The returned meshes are
                        // separate objects.
                        using (var brepFromSurface = surface.ToBrep())
                        {
                            return brepFromSurface == null
                                ? new Mesh[0]
                                : Mesh.CreateFromBrep(brepFromSurface, MeshingParameters.Default) ?? new Mesh[0];
                        }
                    default:
                        return new Mesh[0];
                }
            }

            private Polyline CreateBoundingBoxPolyline(BoundingBox boundingBox)
            {
                var corners = boundingBox.GetCorners();
                var polyline = new Polyline();

                // Corners 0 to 3 of a Rhino bounding box form its bottom face. Repeating corner 0
                // closes the rectangle so it can become a planar region.
                polyline.Add(corners[0]);
                polyline.Add(corners[1]);
                polyline.Add(corners[2]);
                polyline.Add(corners[3]);
                polyline.Add(corners[0]);

                return polyline;
            }

            /// <summary>
            /// All three regions scale about the same area centroid, so they stay concentric.
            /// Example: a 100 by 60 box with scales 0.5 and 1.2 gives a 50 by 30 inner and a 120 by
            /// 72 outer rectangle.
            /// </summary>
            private RegionSet CreateRegionsOfInterest(Polyline boundaryPolyline)
            {
                var baseRegion = boundaryPolyline.ToNurbsCurve();

                // Inner region - higher detail
                var innerRegion = new NurbsCurve(baseRegion);
                var centroid = AreaMassProperties.Compute(baseRegion).Centroid;
                var innerTransform = Transform.Scale(centroid, _settings.InnerRegionScale);
                // The copies are made before baseRegion is shrunk below, so inner and outer scale
                // from the full-size rectangle.
                innerRegion.Transform(innerTransform);

                // Outer region - lower detail
                var outerRegion = new NurbsCurve(baseRegion);
                var outerTransform = Transform.Scale(centroid, _settings.OuterRegionScale);
                outerRegion.Transform(outerTransform);

                // Main region - the original shape
                var mainTransform = Transform.Scale(centroid, MAIN_REGION_SCALE);
                // Transforms baseRegion in place, after both copies have been taken.
                baseRegion.Transform(mainTransform);

                return new RegionSet
                {
                    InnerRegion = innerRegion,
                    MainRegion = baseRegion,
                    OuterRegion = outerRegion,
                    Centroid = centroid
                };
            }

            /// <summary>
            /// Only the outer region is sampled along its border. The band between the main and
            /// outer rectangles gets no interior points, so the triangulation fills it with large
            /// triangles.
            /// </summary>
            private List<Point3d> GenerateAllRegionPoints(RegionSet regions)
            {
                var allPoints = new List<Point3d>();

                // Inner region points
                var innerPts = GenerateRegionGridPoints(regions.InnerRegion, _settings.InnerGridSpacing);
                allPoints.AddRange(innerPts);

                // Main region points
                var mainPts = GenerateRegionGridPoints(regions.MainRegion, _settings.MainGridSpacing);
                // Removes main-grid points strictly inside the inner rectangle. Points on its edge
                // are kept, and the final dedupe merges them with coincident inner points.
                var culledMainPts = CullPointsInsideRegion(mainPts, regions.InnerRegion);
                allPoints.AddRange(culledMainPts);

                // Outer boundary points only
                var boundaryPts = GenerateBoundaryPoints(regions.OuterRegion, _settings.OuterBoundarySpacing);
                allPoints.AddRange(boundaryPts);

                return RemoveDuplicatePoints(allPoints);
            }

            /// <summary>
            /// Builds a planar face from the closed curve and samples its surface at evenly spaced
            /// parameters. Example: the 50 by 30 inner region at spacing 10 gives 5 by 3 divisions,
            /// or 24 points.
            /// </summary>
            private List<Point3d> GenerateRegionGridPoints(NurbsCurve regionCurve, double gridSpacing)
            {
                var points = new List<Point3d>();

                try
                {
                    // Reads the tolerance from the active Rhino document. Any exception in this
                    // block returns the points gathered so far, possibly none.
                    var breps = Brep.CreatePlanarBreps(regionCurve, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                    if (breps == null || breps.Length == 0) return points;

                    var surf = breps[0].Faces[0].ToNurbsSurface();
                    var box = regionCurve.GetBoundingBox(true);
                    var dx = box.Max.X - box.Min.X;
                    var dy = box.Max.Y - box.Min.Y;

                    // The division count along each side is the region's extent divided by the
                    // spacing, rounded up: a 50-unit side at spacing 10 gives 5 divisions (6
                    // points), so no step is longer than the spacing.
                    int divsU = Math.Max(1, (int)Math.Ceiling(dx / gridSpacing));
                    int divsV = Math.Max(1, (int)Math.Ceiling(dy / gridSpacing));
                    for (int i = 0; i <= divsU; i++)
                    {
                        for (int j = 0; j <= divsV; j++)
                        {
                            // Parameters step evenly across the surface's own domain.
                            double u = surf.Domain(0).ParameterAt((double)i / divsU);
                            double v = surf.Domain(1).ParameterAt((double)j / divsV);
                            var pt = surf.PointAt(u, v);
                            points.Add(pt);
                        }
                    }
                }
                catch (Exception)
                {
                }

                return points;
            }

            private List<Point3d> CullPointsInsideRegion(List<Point3d> points, NurbsCurve region)
            {
                // Containment is tested in the world XY plane, so Z plays no part.
                return points.Where(pt => region.Contains(pt, Plane.WorldXY, POINT_TOLERANCE) != PointContainment.Inside).ToList();
            }

            /// <summary>
            /// Flattens the curve into a polyline and divides each segment separately. Each shared
            /// corner appears twice and is merged later by RemoveDuplicatePoints.
            /// </summary>
            private List<Point3d> GenerateBoundaryPoints(NurbsCurve boundaryCurve, double spacing)
            {
                var points = new List<Point3d>();

                try
                {
                    // The four numbers are the tolerance, angle tolerance, minimum segment length
                    // and maximum segment length given to Rhino's Curve.ToPolyline.
                    var polyline = boundaryCurve.ToPolyline(0.01, 0.1, 0.1, 500.0).ToPolyline();

                    for (int i = 0; i < polyline.Count - 1; i++)
                    {
                        var segment = new Line(polyline[i], polyline[i + 1]);
                        var segmentPoints = DivideLineByDistance(segment, spacing);
                        points.AddRange(segmentPoints);
                    }
                }
                catch (Exception)
                {
                }

                return points;
            }

            /// <summary>
            /// Includes both endpoints. The segment count is rounded down, with a minimum of 1, so
            /// steps are at least the given distance. Example: 72 at spacing 20 gives 3 segments of
            /// 24 and 4 points.
            /// </summary>
            private List<Point3d> DivideLineByDistance(Line line, double distance)
            {
                var points = new List<Point3d>();
                var length = line.Length;

                // A zero-length line or a non-positive spacing yields no points instead of
                // dividing by zero.
                if (length <= 0 || distance <= 0) return points;

                var segments = Math.Max(1, (int)(length / distance));

                for (int i = 0; i <= segments; i++)
                {
                    var t = (double)i / segments;
                    points.Add(line.PointAt(t));
                }

                return points;
            }

            private List<Point3d> RemoveDuplicatePoints(List<Point3d> points)
            {
                var uniquePoints = Point3d.CullDuplicates(points, POINT_TOLERANCE);
                // Returns an empty list when CullDuplicates returns null.
                return uniquePoints == null ? [] : uniquePoints.ToList();
            }

            /// <summary>
            /// Triangulates in XY only but keeps each point's full 3D position as a mesh vertex.
            /// Fewer than 3 points, or any exception, gives an empty mesh.
            /// </summary>
            private Mesh CreateDelaunayMesh(List<Point3d> points)
            {
                if (points.Count < 3) return new Mesh();

                try
                {
                    var vertexCount = points.Count;
                    var vertices = new List<Vertex>(vertexCount);
                    var indexMap = new Dictionary<Vertex, int>(vertexCount);
                    int index = 0;

                    foreach (var pt in points)
                    {
                        var vertex = new Vertex(pt.X, pt.Y);
                        vertices.Add(vertex);
                        // Maps each Vertex to its position in points. Because AddVertices below
                        // adds the points in the same order, these indices match the mesh vertex
                        // indices.
                        indexMap[vertex] = index++;
                    }

                    var delaunay = DelaunayTriangulation<Vertex, DefaultTriangulationCell<Vertex>>.Create(vertices, PLANE_TOLERANCE);
                    var mesh = new Mesh();
                    mesh.Vertices.AddVertices(points);

                    foreach (var cell in delaunay.Cells)
                    {
                        // Each cell's first three vertices become one triangle face.
                        if (cell.Vertices.Length >= 3)
                        {
                            int i1 = indexMap[cell.Vertices[0]];
                            int i2 = indexMap[cell.Vertices[1]];
                            int i3 = indexMap[cell.Vertices[2]];
                            mesh.Faces.AddFace(i1, i2, i3);
                        }
                    }

                    mesh.Normals.ComputeNormals();
                    // Compact runs before quad conversion, so unused vertices are dropped before
                    // faces are merged into quads.
                    mesh.Compact();
                    mesh.Faces.ConvertTrianglesToQuads(MESH_ANGLE_TOLERANCE, MESH_ASPECT_RATIO);

                    return mesh;
                }
                catch (Exception)
                {
                    return new Mesh();
                }
            }

            /// <summary>
            /// Casts a downward ray per vertex from 100 units above the terrain's top, so the ray
            /// starts above any terrain surface. Vertices whose ray misses, such as those in the
            /// outer band past the terrain, keep their original position.
            /// </summary>
            internal static List<Point3d> ProjectVerticesOnTerrain(Point3d[] vertices, Mesh terrain)
            {
                var projectedVertices = new Point3d[vertices.Length];
                var boundingBox = terrain.GetBoundingBox(true);
                var rayStartZ = boundingBox.Max.Z + 100;
                var rayDirection = new Vector3d(0, 0, -1);

                // Each iteration writes only its own slot of the result array, so the iterations
                // can run in parallel without locks.
                Parallel.For(0, vertices.Length, i =>
                {
                    var originalPoint = vertices[i];
                    var rayStart = new Point3d(originalPoint.X, originalPoint.Y, rayStartZ);
                    var ray = new Ray3d(rayStart, rayDirection);

                    // A negative return means no hit. The direction has unit length, so the
                    // returned parameter scales it straight to the hit point.
                    var intersectionParam = Intersection.MeshRay(terrain, ray, out var _);

                    if (intersectionParam >= 0)
                    {
                        var intersectionPoint = rayStart + rayDirection * intersectionParam;
                        projectedVertices[i] = intersectionPoint;
                    }
                    else
                    {
                        projectedVertices[i] = originalPoint;
                    }
                });

                return projectedVertices.ToList();
            }

            /// <summary>
            /// Builds side walls: each step along the terrain's naked-edge loop becomes a quad down
            /// to the base, split into two triangles. Any exception returns whatever walls were
            /// built before it.
            /// </summary>
            private Mesh CreateBoundaryMesh(Mesh terrainMesh, Mesh baseMesh)
            {
                var boundaryMesh = new Mesh();

                try
                {
                    var terrainEdges = terrainMesh.GetNakedEdges();
                    var baseEdges = baseMesh.GetNakedEdges();

                    if (terrainEdges.Length == 0 || baseEdges.Length == 0) return boundaryMesh;

                    // Only the first naked-edge loop of each mesh is used. Each terrain vertex is
                    // paired with the nearest base-loop vertex, the one below it, whatever vertex
                    // or direction either loop starts with.
                    var terrainBoundary = terrainEdges[0];
                    var baseBoundary = baseEdges[0];

                    // Using the shorter loop's count keeps both indexings in range when the loops
                    // differ in length.
                    var minCount = Math.Min(terrainBoundary.Count, baseBoundary.Count);

                    // A closed loop repeats its first point at the end, so i and i+1 cover every
                    // edge once.
                    for (int i = 0; i < minCount - 1; i++)
                    {
                        // Each quad adds four new vertices. They are merged with the terrain and
                        // base vertices only by CombineIdentical in CombineMeshes.
                        var v1 = boundaryMesh.Vertices.Add(terrainBoundary[i]);
                        var v2 = boundaryMesh.Vertices.Add(terrainBoundary[i + 1]);
                        var v3 = boundaryMesh.Vertices.Add(baseBoundary[baseBoundary.ClosestIndex(terrainBoundary[i])]);
                        var v4 = boundaryMesh.Vertices.Add(baseBoundary[baseBoundary.ClosestIndex(terrainBoundary[i + 1])]);

                        boundaryMesh.Faces.AddFace(v1, v2, v4);
                        boundaryMesh.Faces.AddFace(v1, v4, v3);
                    }

                    boundaryMesh.Normals.ComputeNormals();
                    boundaryMesh.Compact();
                }
                catch (Exception)
                {
                }

                return boundaryMesh;
            }

            /// <summary>
            /// Copies the flat pre-projection triangulation, not the projected terrain, and lowers
            /// it by BaseHeight. With a base height of 0 it coincides with the flat grid.
            /// </summary>
            private Mesh CreateBaseMesh(Mesh originalMesh)
            {
                var baseMesh = new Mesh();
                baseMesh.Append(originalMesh);

                var transform = Transform.Translation(new Vector3d(0, 0, -_settings.BaseHeight));
                baseMesh.Transform(transform);

                return baseMesh;
            }

            /// <summary>
            /// Appends only the parts that are valid. An empty wall or base mesh is left out, and
            /// the terrain is still returned.
            /// </summary>
            private Mesh CombineMeshes(Mesh terrainMesh, Mesh boundaryMesh, Mesh baseMesh)
            {
                var resultMesh = new Mesh();

                if (boundaryMesh?.IsValid == true)
                    resultMesh.Append(boundaryMesh);

                if (terrainMesh?.IsValid == true)
                    resultMesh.Append(terrainMesh);

                if (baseMesh?.IsValid == true)
                    resultMesh.Append(baseMesh);

                if (resultMesh.Faces.Count > 0)
                {
                    // Merges coincident vertices, ignoring normals and other vertex data, so the
                    // walls share vertices with the terrain and base edges.
                    resultMesh.Vertices.CombineIdentical(true, true);
                    resultMesh.FaceNormals.ComputeFaceNormals();
                    resultMesh.Normals.ComputeNormals();

                    if (_settings.ShouldCloseMesh)
                    {
                        resultMesh.FillHoles();
                    }

                    resultMesh.Compact();
                }

                return resultMesh;
            }

            /// <summary>
            /// Groups the three concentric region curves with the centroid they were scaled about.
            /// </summary>
            private class RegionSet
            {
                public NurbsCurve InnerRegion { get; set; } = null!;
                public NurbsCurve MainRegion { get; set; } = null!;
                public NurbsCurve OuterRegion { get; set; } = null!;
                public Point3d Centroid { get; set; }
            }
        }

        /// <summary>
        /// Two-coordinate point for MIConvexHull. Equality and hashing make it usable as a key in
        /// the Delaunay index map.
        /// </summary>
        public class Vertex : IVertex
        {
            public double[] Position { get; private set; }

            public Vertex(double x, double y)
            {
                Position = new double[] { x, y };
            }

            public override bool Equals(object? obj)
            {
                if (obj is not Vertex other) return false;
                // Two vertices are equal when both X and Y differ by less than POINT_TOLERANCE.
                return Math.Abs(Position[0] - other.Position[0]) < POINT_TOLERANCE &&
                       Math.Abs(Position[1] - other.Position[1]) < POINT_TOLERANCE;
            }

            public override int GetHashCode()
            {
                // Hashes by rounding each coordinate to multiples of POINT_TOLERANCE. Example:
                // 12.3456 becomes 12346.
                int hx = (int)Math.Round(Position[0] / POINT_TOLERANCE);
                int hy = (int)Math.Round(Position[1] / POINT_TOLERANCE);
                return hx.GetHashCode() ^ hy.GetHashCode();
            }
        }
        #endregion
    }
}
