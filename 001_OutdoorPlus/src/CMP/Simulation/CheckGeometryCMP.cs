/*
 * Checks the building and tree meshes of a connected case for problems and reports the results as
 * text logs and as colored viewport previews. Solve unwraps the input into an ICheckableGeometry,
 * but runs the checks only when the Check toggle is on. A run splits the building mesh into
 * disjoint pieces, tests each piece alone, and uses an R-tree to find building pairs that collide.
 * It then tests each tree against all buildings merged into one mesh. Each mesh gets a CheckResult
 * whose color and debug geometry are kept in _visualResults and _clipBox, which the draw overrides
 * read later, while the logs are cached so a later solution with the toggle off can output them
 * again.
 */
using Grasshopper.Kernel;
using OutdoorPlus.Parameters;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GUI;
using System.Windows.Forms;
using Rhino.Display;
using OutdoorPlus.Properties;

namespace OutdoorPlus.CMP.Simulation
{
    public class CheckGeometryCMP : GH_BeautifulComponent
    {
        /// <summary>
        /// Severity of one mesh. Within the building and tree loops it only rises from Good to
        /// Warning to Bad and never falls back.
        /// </summary>
        private enum CheckStatus { Good, Warning, Bad }

        /// <summary>
        /// Record for one mesh, filled during Solve and read when drawing. It holds the mesh, its
        /// box, a color that stays gray until a status is set, messages that become one log line,
        /// and curves or points marking where a problem was found.
        /// </summary>
        private class CheckResult
        {
            public Mesh Geometry { get; set; }
            public BoundingBox BBox { get; set; }
            public Color DisplayColor { get; set; }
            public List<string> Messages { get; set; }
            public List<GeometryBase> DebugGeometry { get; set; }

            public CheckResult(Mesh mesh)
            {
                Geometry = mesh;
                // The Z thresholds in the checks and the R-tree collision filter both read this
                // box.
                BBox = mesh.GetBoundingBox(accurate: true);
                DisplayColor = Color.Gray;
                Messages = new List<string>();
                DebugGeometry = new List<GeometryBase>();
            }
        }

        /// <summary>
        /// The last case that cast successfully. It is kept even when no check runs, so the context
        /// menu can read its case directory, and it is cleared on missing or wrong input.
        /// </summary>
        private ICheckableGeometry _checkable;
        /// <summary>
        /// Results drawn by the preview overrides. They are replaced by an empty list at the start
        /// of each run and filled again only when the run ends without an exception.
        /// </summary>
        private List<CheckResult> _visualResults = new List<CheckResult>();
        /// <summary>
        /// Union of all checked mesh boxes, used as the preview clipping box. It stays empty until
        /// a run succeeds.
        /// </summary>
        private BoundingBox _clipBox = BoundingBox.Empty;
        /// <summary>
        /// One shaded material per display color, created on first draw and disposed when the
        /// component is removed from the document.
        /// </summary>
        private readonly Dictionary<Color, DisplayMaterial> _materialCache = new Dictionary<Color, DisplayMaterial>();
        /// <summary>
        /// Logs of the last run, null until the first run. While the toggle is off they are output
        /// again in place of the "set to true" warning.
        /// </summary>
        private List<string> _cachedLogs = null;

        public CheckGeometryCMP()
            : base("Check Geometry", "Check Geo", "Tests for buildings and trees for Eddy3D-OutdoorPlus simulation.", "Eddy3D", "13 | Outdoor+ · Simulation")
        {
            Message = "Ready";
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Case", "C", "The Outdoor or Outdoor+ case to check.", GH_ParamAccess.item);
            pManager.AddParameter(new GH_ToggleParam("Check", "C", "Whether to perform the geometry check.", this, false));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Logs", "L", "Log messages from the geometry check.", GH_ParamAccess.list);
        }

        protected override void Solve(IGH_DataAccess DA)
        {
            object input = null;
            // A missing or null input clears the stored case and returns with no output.
            if (!DA.GetData(0, ref input) || input == null)
            {
                _checkable = null;
                return;
            }

            var run = false;
            DA.GetData(1, ref run);

            ICheckableGeometry castedCase = null;
            // Values that arrive through a generic parameter may be wrapped in GH_ObjectWrapper,
            // so the wrapped value is tried before the raw input.
            if (input is Grasshopper.Kernel.Types.GH_ObjectWrapper wrapper)
            {
                castedCase = wrapper.Value as ICheckableGeometry;
            }
            else
            {
                castedCase = input as ICheckableGeometry;
            }

            if (castedCase == null)
            {
                _checkable = null;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input must be an Outdoor Case or Outdoor+ Case.");
                return;
            }

            // The case is stored before the toggle test, so the menu has a case directory even
            // when no check has run.
            _checkable = castedCase;

            if (!run)
            {
                if (_cachedLogs == null)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Set 'Run' to true to run the checks.");
                else
                    DA.SetDataList(0, _cachedLogs);
                return;
            }

            Message = "⌛ Checking...";
            // The preview is cleared before the try block, so if an exception stops the run it
            // shows nothing instead of the previous run's results.
            _visualResults = new List<CheckResult>();
            _clipBox = BoundingBox.Empty;

            var allResults = new List<CheckResult>();
            var mergedMeshesBbox = BoundingBox.Empty;
            var buildingMeshes = new List<Mesh>();
            var treeMeshes = new List<Mesh>();
            var logs = new List<string>();
            // All building pieces appended into one mesh. The tree checks test against it with a
            // single intersection call and a closest-point query rather than one call per
            // building.
            var mergedBuildings = new Mesh();
            // Union of the building boxes, used as a cheap filter before the tree-building
            // intersection test.
            var bboxMergedBuildings = BoundingBox.Empty;
            var hasErrors = false;
            var hasWarnings = false;

            try
            {
                var bMesh = _checkable.CheckBuildingMesh;
                // SplitDisjointPieces splits the building mesh into its connected pieces, so each
                // building index in the logs refers to one piece. A null or invalid building mesh
                // adds no buildings.
                if (bMesh != null && bMesh.IsValid) buildingMeshes.AddRange(bMesh.SplitDisjointPieces());

                foreach (var m in _checkable.CheckTreeMeshes)
                {
                    // Null or invalid tree meshes are skipped without a message and are not
                    // counted in the status line.
                    if (m != null && m.IsValid) treeMeshes.Add(m);
                }

                logs.Add("----------------------------");
                logs.Add("This is a general geometry check for an Eddy3D-OutdoorPlus case. It checks for buildings and vegetation (trees) elements to be valid forthe urbanMicroclimateFoam solver.We suggest inspecting the internal OpenFOAM meshes in Paraview.");
                logs.Add("Green: OK");
                logs.Add("Orange: Warning");
                logs.Add("Red: Bad geometry");
                logs.Add("----------------------------");
                logs.Add($"Status: Found {buildingMeshes.Count} Buildings and {treeMeshes.Count} Trees.");
                logs.Add("----------------------------");

                var buildingResults = buildingMeshes.Select(m => new CheckResult(m)).ToList();
                var treeResults = treeMeshes.Select(m => new CheckResult(m)).ToList();

                logs.Add("------Buildings check------");


                // 1. Individual Checks
                for (int i = 0; i < buildingResults.Count; i++)
                {
                    var res = buildingResults[i];
                    var mesh = res.Geometry;
                    var status = CheckStatus.Good;

                    bboxMergedBuildings.Union(res.BBox);

                    // Check if mesh is fully closed
                    if (mesh.IsClosed)
                    {
                        status = CheckStatus.Bad;
                        res.Messages.Add("Error: Closed solid (has bottom faces). Does your case have floating elements?");
                    }
                    else
                    {
                        // Check for Open Edges on Z ~ 0 (Whole model check)
                        var naked = mesh.GetNakedEdges();
                        if (naked != null)
                        {
                            foreach (var p in naked)
                            {
                                var pBbox = p.BoundingBox;
                                // Every naked edge loop should be a footprint at ground level. A
                                // loop whose box center lies more than 0.1 from Z=0 is an error: a
                                // loop centered at Z=3.00 (an open roof) fails, while one at
                                // Z=0.05 passes. Each failing loop is added as a debug curve.
                                if (Math.Abs(pBbox.Center.Z) > 0.1)
                                {
                                    status = CheckStatus.Bad;
                                    res.Messages.Add($"Error: Open edge found at Z={pBbox.Center.Z:F2}. Must place on top of XY plane.");
                                    res.DebugGeometry.Add(p.ToPolylineCurve());
                                }
                            }
                        }
                    }

                    var bBox = res.BBox;
                    // A base between 0.01 and 0.5 above ground is an error. For example, Min.Z =
                    // 0.30 fails and draws a line from the base center down to Z=0. Min.Z = 0.005
                    // counts as grounded, and Min.Z = 0.80 is not flagged by this test.
                    if (bBox.Min.Z > 0.01)
                    {
                        if (bBox.Min.Z < 0.5)
                        {
                            status = CheckStatus.Bad;
                            res.Messages.Add($"Error: Floating element too low ({bBox.Min.Z:F2}m < 0.5m). Does your case have floating elements?");
                            res.DebugGeometry.Add(new LineCurve(new Point3d(bBox.Center.X, bBox.Center.Y, bBox.Min.Z), new Point3d(bBox.Center.X, bBox.Center.Y, 0)));
                        }
                    }

                    var topo = mesh.TopologyEdges;
                    for (int e = 0; e < topo.Count; e++)
                    {
                        var connected = topo.GetConnectedFaces(e);
                        // Edges shared by more than two faces are skipped, so only naked edges and
                        // ordinary two-face edges are measured.
                        if (connected.Length > 2) continue;

                        var line = topo.EdgeLine(e);
                        // Each edge shorter than 0.5 adds its own message and raises a warning
                        // unless the building is already Bad. A finely meshed building can
                        // therefore produce a long log line.
                        if (line.Length < 0.5)
                        {
                            if (status != CheckStatus.Bad) status = CheckStatus.Warning;
                            res.Messages.Add($"Warning: Short edge ({line.Length:F2}m).");

                            res.DebugGeometry.Add(new LineCurve(line));
                        }
                    }

                    if (status == CheckStatus.Bad) hasErrors = true;
                    if (status == CheckStatus.Warning) hasWarnings = true;

                    // This color comes from the individual checks only; the collision pass below
                    // can still turn it red.
                    res.DisplayColor = GetColor(status);
                    mergedMeshesBbox.Union(bBox);
                }

                // 2. Inter-building collision check
                mergedBuildings.Append(buildingMeshes);

                using var rtree = new RTree();
                for (int i = 0; i < buildingResults.Count; i++)
                {
                    var bbox = buildingResults[i].BBox;
                    // Each box shrinks by 0.01 on every side, so buildings whose boxes only touch,
                    // such as neighbours sharing a wall plane, are not paired. Two boxes must
                    // overlap by more than about 0.02 to become candidates.
                    bbox.Inflate(-0.01);
                    rtree.Insert(bbox, i);
                }

                for (int i = 0; i < buildingResults.Count; i++)
                {
                    var resA = buildingResults[i];
                    var bboxA = resA.BBox;
                    bboxA.Inflate(-0.01);

                    rtree.Search(bboxA, (sender, args) =>
                    {
                        int j = args.Id;
                        // The search also returns the searched box itself, so skipping j <= i
                        // tests each pair once and never a building against itself.
                        if (j <= i) return; // Check unique pairs only

                        var resB = buildingResults[j];
                        // A hit turns both buildings red and gives both the same message naming
                        // the two indices. It sets hasErrors but not the per-building status, and
                        // polylines with fewer than two points are not drawn.
                        var intersections = Intersection.MeshMeshAccurate(resA.Geometry, resB.Geometry, 0.01);
                        if (intersections != null && intersections.Length > 0)
                        {
                            resA.DisplayColor = GetColor(CheckStatus.Bad);
                            resB.DisplayColor = GetColor(CheckStatus.Bad);
                            hasErrors = true;
                            var msg = $"Error: Collision between Building {i} and {j}.";
                            resA.Messages.Add(msg);
                            resB.Messages.Add(msg);

                            foreach (var pl in intersections)
                            {
                                if (pl != null && pl.Count > 1)
                                {
                                    resA.DebugGeometry.Add(pl.ToPolylineCurve());
                                    resB.DebugGeometry.Add(pl.ToPolylineCurve());
                                }
                            }
                        }
                    });
                }
                allResults.AddRange(buildingResults);

                // Building logs are written after the collision pass so that collision messages
                // appear in each building's line. Buildings without messages are not logged.
                for (int i = 0; i < buildingResults.Count; i++)
                {
                    var res = buildingResults[i];
                    if (res.Messages.Count > 0) logs.Add($"Building {i}: {string.Join(" | ", res.Messages)}");
                }

                logs.Add("------Vegetation check------");

                // Tree Checks
                for (int t = 0; t < treeResults.Count; t++)
                {
                    var res = treeResults[t];
                    var mesh = res.Geometry;
                    var status = CheckStatus.Good;

                    // Unlike buildings, trees must be closed solids.
                    if (!mesh.IsClosed)
                    {
                        status = CheckStatus.Bad;
                        res.Messages.Add("Error: Mesh not closed. Must be water-tight.");
                    }

                    var bBox = res.BBox;

                    // The tolerance is 0.01 below ground. A lowest point at -0.005 passes, while
                    // -0.20 fails and is marked with a point at the base center.
                    if (bBox.Min.Z < -0.01)
                    {
                        status = CheckStatus.Bad;
                        res.Messages.Add($"Error: Sinks into ground (MinZ: {bBox.Min.Z:F2}). Must be placed above the XY plane.");
                        res.DebugGeometry.Add(new Rhino.Geometry.Point(new Point3d(bBox.Center.X, bBox.Center.Y, bBox.Min.Z)));
                    }

                    if (mergedBuildings.Faces.Count > 0)
                    {
                        var searchBox = bBox;
                        // The tree box, grown by 0.5, is tested against the combined box of all
                        // buildings. Only trees that pass this filter get the intersection test
                        // and the proximity scan below.
                        searchBox.Inflate(0.5);

                        if (BoundingBox.Intersection(searchBox, bboxMergedBuildings).IsValid)
                        {
                            // Testing against the merged mesh finds any touching building in one
                            // call, but the message does not say which building.
                            var intersections = Intersection.MeshMeshAccurate(mesh, mergedBuildings, 0.01);
                            if (intersections != null && intersections.Length > 0)
                            {
                                status = CheckStatus.Bad;
                                res.Messages.Add("Error: Tree intersects building.");

                                foreach (var pl in intersections)
                                {
                                    if (pl != null && pl.Count > 1)
                                    {
                                        res.DebugGeometry.Add(pl.ToPolylineCurve());
                                    }
                                }
                            }
                            else
                            {

                                // Warning: Close proximity (< 2.5m)
                                if (status != CheckStatus.Bad)
                                {
                                    // This scan runs only when the tree hits no building and has
                                    // no earlier error. It measures from tree vertices only to the
                                    // nearest point on the merged buildings, and stops early once
                                    // a vertex is within 0.001. A nearest vertex 1.80 away gives a
                                    // warning and a line between the two points; one 3.00 away
                                    // gives no message.
                                    double minDist = double.MaxValue;
                                    Point3d p1 = Point3d.Unset;
                                    Point3d p2 = Point3d.Unset;

                                    foreach (var v in mesh.Vertices)
                                    {
                                        var p = (Point3d)v;
                                        var cp = mergedBuildings.ClosestPoint(p);
                                        var d = p.DistanceTo(cp);
                                        if (d < minDist)
                                        {
                                            minDist = d;
                                            p1 = p;
                                            p2 = cp;
                                        }
                                        if (d < 0.001) break; // Touches
                                    }

                                    if (minDist < 2.5)
                                    {
                                        status = CheckStatus.Warning;
                                        res.Messages.Add($"Warning: Too close to building ({minDist:F2}m < 2.5m).");
                                        if (p1.IsValid && p2.IsValid)
                                        {
                                            res.DebugGeometry.Add(new LineCurve(p1, p2));
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (status == CheckStatus.Bad) hasErrors = true;
                    if (status == CheckStatus.Warning) hasWarnings = true;

                    res.DisplayColor = GetColor(status);
                    mergedMeshesBbox.Union(bBox);

                    allResults.Add(res);

                    // Trees are logged inside their loop because no later pass adds messages to
                    // them.
                    if (res.Messages.Count > 0) logs.Add($"Tree {t}: {string.Join(" | ", res.Messages)}");
                }

                _visualResults = allResults;
                _clipBox = mergedMeshesBbox;

                // Any error anywhere outranks all warnings in the component message.
                if (hasErrors) Message = "❌ Geometry Failed";
                else if (hasWarnings) Message = "⚠️ Geometry Warning";
                else Message = "✅ Geometry OK";
            }
            catch (Exception ex)
            {
                // The full exception text goes to the logs. Results gathered before the failure
                // are not shown, but the partial logs are still cached and output below.
                logs.Add("CRITICAL ERROR: " + ex.ToString());
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                Message = "❌ Error";
            }

            // Logs are cached and output after both successful and failed runs, and the Check
            // toggle is reset after every run.
            _cachedLogs = logs;
            DA.SetDataList(0, logs);
            ResetToggle("Check");
        }

        /// <summary>
        /// Maps a status to its preview color. The gray default matches the color a new CheckResult
        /// starts with.
        /// </summary>
        private Color GetColor(CheckStatus status)
        {
            switch (status)
            {
                case CheckStatus.Good: return Color.LimeGreen;
                case CheckStatus.Warning: return Color.Orange;
                case CheckStatus.Bad: return Color.Red;
                default: return Color.Gray;
            }
        }

        /// <summary>
        /// Empty until a run completes.
        /// </summary>
        public override BoundingBox ClippingBox => _clipBox;

        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            // Nothing is drawn before a first run or after a failed one, because _visualResults is
            // empty then.
            if (args?.Display == null || _visualResults == null || _visualResults.Count == 0) return;

            foreach (var result in _visualResults)
            {
                if (result != null && result.Geometry != null)
                {
                    var mat = GetShadedMaterial(result.DisplayColor);
                    args.Display.DrawMeshShaded(result.Geometry, mat);
                }
            }
        }

        /// <summary>
        /// Materials are cached by color with 0.6 transparency, so redraws reuse one object per
        /// distinct color.
        /// </summary>
        private DisplayMaterial GetShadedMaterial(Color color)
        {
            if (!_materialCache.TryGetValue(color, out var mat))
            {
                mat = new DisplayMaterial(color, 0.6);
                _materialCache[color] = mat;
            }
            return mat;
        }

        /// <summary>
        /// Releases the cached materials before the base removal logic runs.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            foreach (var mat in _materialCache.Values)
            {
                mat?.Dispose();
            }
            _materialCache.Clear();
            base.RemovedFromDocument(document);
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (args?.Display == null || _visualResults == null || _visualResults.Count == 0) return;

            foreach (var result in _visualResults)
            {
                if (result != null)
                {
                    if (result.Geometry != null)
                    {
                        var col = result.DisplayColor;
                        // Wires are drawn lighter than the faces by adding 40 to each channel,
                        // capped at 255. Red (255,0,0) becomes (255,40,40), and orange (255,165,0)
                        // becomes (255,205,40).
                        var wireColor = Color.FromArgb(
                            Math.Min(255, col.R + 40),
                            Math.Min(255, col.G + 40),
                            Math.Min(255, col.B + 40)
                        );
                        args.Display.DrawMeshWires(result.Geometry, wireColor);
                    }

                    if (result.DebugGeometry != null && result.DebugGeometry.Count > 0)
                    {
                        foreach (var geo in result.DebugGeometry)
                        {
                            // Debug curves are drawn cyan at width 3, and debug points (a tree
                            // base below ground) as magenta X marks. Other geometry types are not
                            // drawn.
                            if (geo is Curve curve)
                            {
                                args.Display.DrawCurve(curve, Color.Cyan, 3);
                            }
                            else if (geo is Rhino.Geometry.Point point)
                            {
                                args.Display.DrawPoint(point.Location, PointStyle.X, 5, Color.Magenta);
                            }
                        }
                    }
                }
            }
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            GH_DocumentObject.Menu_AppendSeparator(menu);
            // The lambdas read the case directory when a menu item is used, so they see the case
            // stored at that moment, or null when none is stored.
            CaseMenuHelper.AppendOpenDirectory(menu, this, () => _checkable?.CheckCaseDir);
            CaseMenuHelper.AppendCopyPath(menu, this, () => _checkable?.CheckCaseDir,
                () => SetTransientLabel("✅ Path Copied!", 2000, () =>
                {
                    // When the transient label ends, the labels are cleared and the layout expired
                    // so the component redraws at its normal size.
                    Labels = null;
                    Attributes?.ExpireLayout();
                }));
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        protected override Bitmap Icon => IconHelper.FromResource(Resources.checkgeom);
        public override Guid ComponentGuid => new Guid("85A4B0A3-12C7-4CB7-A269-B72446688E26");
    }
}
