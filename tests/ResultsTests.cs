/*
 * Reads simulation results back from a fresh temporary copy of example/results. Cases copies that
 * folder, leaving out .obj files, and returns a script that defines shared regions and two
 * Outdoor+ Case components: c on the demo case and k on the clean case, both pointing into the
 * copy. Each test appends its own components to that script and solves it. The tests cover log
 * parsing, mesh reading and OBJ export, cell and zone reading, checkMesh sets, face warnings from
 * prepareLog.txt, and how Plot Residuals opens folders and saves its choice. Each test makes its
 * own copy, so files written by one test never reach another.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using GH_IO.Serialization;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Reading results back from a copy of example/results: case `demo` (a polyMesh of 3 hex cells in a row
    /// along X, cell zones trees (0) and hedge (1 2), sets skewFaces (4 7), concaveCells (2) and
    /// nonManifoldPoints (0 15), a snappyHexMesh log with a FOAM FATAL ERROR, a failed checkMesh log,
    /// prepareLog.txt, postProcessing) and case `clean` (logs without errors).
    /// </summary>
    public class ResultsTests
    {
        /// <summary>
        /// Walks up from the test binaries until a directory holding example/results is found. If
        /// none exists, the walk reaches the root, GetDirectoryName returns null and Path.Combine
        /// throws.
        /// </summary>
        static string FindRepo()
        {
            var dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "example", "results"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        /// <summary>A temp copy of example/results; Outdoor+ Cases `c` (demo) and `k` (clean) read from it.</summary>
        static (string Dir, string Text) Cases()
        {
            var src = Path.Combine(FindRepo(), "example", "results");
            var dir = Path.Combine(Path.GetTempPath(), "results_" + Guid.NewGuid().ToString("N"));
            // .obj files are not copied, so any OBJ found in the copy afterwards was written by
            // the test.
            foreach (var f in Directory.GetFiles(src, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".obj")))
            {
                // Cutting off the source path and its separator leaves the relative path, which is
                // then rebuilt under the temporary directory.
                var to = Path.Combine(dir, f.Substring(src.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to);
            }
            var regions = "air = Air Region\nm1 = Building Material\nm1.Material = Hamstad5Brick\nb = Building Region\nb.Building Mesh = box 0,0,0 1,1,1\n"
                + "b.Outer Material <- m1.Material Settings\nb.Inner Material <- m1.Material Settings\nv = Vegetation Region\nv.Vegetation Mesh = box 2,0,0 3,1,1\n"
                + "box = Box Domain\nss = Simulation Settings\n";
            // Both cases share the same regions, domain and timing, and Read Case makes each one
            // load its folder from the working directory.
            string Case(string id, string name) => $"{id} = Outdoor+ Case\n{id}.Case Name = {name}\n{id}.Working Directory = {dir}\n{id}.Air Region <- air.Air Region\n"
                + $"{id}.Vegetation Region <- v.Vegetation Region\n{id}.Building Region <- b.Building Region\n{id}.Domain Parameters <- box.Domain Parameters\n"
                + $"{id}.Timing Settings <- ss.Simulation Settings\n{id}.Read Case = true\n";
            return (dir, regions + Case("c", "demo") + Case("k", "clean"));
        }

        /// <summary>
        /// Builds the air-region mesh of case c, which several tests reuse.
        /// </summary>
        const string AirMesh = "m = Create Mesh\nm.Case <- c.Case\nm.Region = air\n";

        /// <summary>
        /// Keeps only the report lines that start with the component's id.
        /// </summary>
        static string[] Messages(Definition def, string id) => def.Report().Where(l => l.StartsWith(id + ": ")).ToArray();

        [Fact]
        public void ParseCaseLogsGivesTheFatalErrorAndTheFailedCheckMeshAndAcleanFolderNone()
        {
            var (dir, cases) = Cases();
            // A checkMesh log with a step number, in a subfolder, is checked like the others.
            Directory.CreateDirectory(Path.Combine(dir, "demo", "logs"));
            // The file contains no "Mesh OK", so it must be counted as a failed checkMesh like the
            // top-level log.
            File.WriteAllText(Path.Combine(dir, "demo", "logs", "19_checkMesh_buildings.txt"), "Checking geometry...\n");
            var def = Host.Solve(cases + "p = Parse Case Logs\np.Case <- c.Case\np.Run = true\npk = Parse Case Logs\npk.Case <- k.Case\npk.Run = true");

            // In the error label, the step prefix 19_ is dropped and the file's underscore turns
            // into a space, unlike checkMesh_air.
            Assert.Equal(new object[] { "[snappyHexMesh air] FATAL ERROR: cannot find file \"/case/system/snappyHexMeshDict\"",
                "[checkMesh_air] MESH FAILED: checkMesh did not report 'Mesh OK'",
                "[checkMesh buildings] MESH FAILED: checkMesh did not report 'Mesh OK'" }, def.Outputs("p", "Errors"));
            var summary = (string)def.Output("p", "Log Summary");
            Assert.Contains("[ERROR] 03_snappyHexMesh_air.txt: 1 error(s) found", summary);
            Assert.Contains("[ERROR] checkMesh_air.txt: 1 error(s) found", summary);
            Assert.Contains("[OK] prepareLog.txt", summary);
            // The component message shows the error count, here 3.
            Assert.Equal("❌ 3 Errors", def.Components["p"].Message);
            Assert.Empty(def.Outputs("pk", "Errors"));
            Assert.Contains("[OK] checkMesh_air.txt", (string)def.Output("pk", "Log Summary"));
            Assert.Equal("✅ Logs OK", def.Components["pk"].Message);
        }

        [Fact]
        public void CreateMeshGivesThePolyMeshFacesAndCountsAndRejectsARegionOutsideTheCase()
        {
            var (_, cases) = Cases();
            // The region "../x" reaches outside the case, so component x must reject it.
            var def = Host.Solve(cases + AirMesh + "x = Create Mesh\nx.Case <- c.Case\nx.Region = ../x");

            var mesh = (Mesh)def.Output("m", "Unified Mesh");
            // Three hexahedra have 3 × 6 = 18 faces, minus the 2 shared between neighbours, giving
            // 16. The points form four cross-sections of 4, also 16.
            Assert.Equal(16, mesh.Faces.Count);
            Assert.All(Enumerable.Range(0, 16), i => Assert.True(mesh.Faces[i].IsQuad));
            Assert.Equal(16, def.Output("m", "Number of Faces"));
            Assert.Equal(16, def.Output("m", "Number of Points"));
            Assert.Contains(Messages(def, "x"), l => l.StartsWith("x: Error: Security Error: '../x' is not a valid name"));
            Assert.Null(def.Output("x", "Unified Mesh"));
        }

        [Fact]
        public void CreateObjWritesTheUsedVerticesAndOneBasedFacesInTheCaseAndRejectsABadName()
        {
            var (dir, cases) = Cases();
            // Faces 4, 5 and 6 are exported; the name "bad name" contains a space and must be
            // rejected.
            var def = Host.Solve(cases + AirMesh + "o = Create OBJ\no.Mesh Data <- m.Mesh Data\no.File Name = site\no.Face Indices = 4 ; 5 ; 6\no.Write = true\n"
                + "x = Create OBJ\nx.Mesh Data <- m.Mesh Data\nx.File Name = bad name\nx.Write = true");

            Assert.Equal("OBJ file written. Faces: 3, Unique Vertices: 8", def.Output("o", "Output Info"));
            // Vertices are listed in the order they are first used, and faces index them from 1.
            // Face 5 reuses vertices 4 and 3 of face 4 and adds two new ones, so three faces need
            // only 8 vertices.
            Assert.Equal(new[] { "v 0 0 0", "v 0 1 0", "v 1 1 0", "v 1 0 0", "v 2 1 0", "v 2 0 0", "v 3 1 0", "v 3 0 0", "f 1 2 3 4", "f 4 3 5 6", "f 6 5 7 8" },
                File.ReadAllLines(Path.Combine(dir, "demo", "site.obj")));
            Assert.Contains(Messages(def, "x"), l => l.StartsWith("x: Error: Security Error: 'bad name' is not a valid name"));
        }

        [Fact]
        public void ReadCellsGivesEachCellsFacesAndTheZones()
        {
            var (_, cases) = Cases();
            // Component ro reads the same mesh but starts at face 4.
            var def = Host.Solve(cases + "r = Read Cells\nr.Case <- c.Case\nr.Region = air\nro = Read Cells\nro.Case <- c.Case\nro.Region = air\nro.Chunk Offset = 4");

            var cells = def.Components["r"].Params.Output[0].VolatileData;
            // Each cell gets its own branch of face indices; cell 0's six faces are 0, 2, 4, 7, 10
            // and 13.
            Assert.Equal(new[] { 0, 2, 4, 7, 10, 13 }, cells.get_Branch(new Grasshopper.Kernel.Data.GH_Path(0)).Cast<Grasshopper.Kernel.Types.GH_Integer>().Select(g => g.Value));
            Assert.Equal(new[] { 3, 6, 9, 12, 15, 1 }, cells.get_Branch(new Grasshopper.Kernel.Data.GH_Path(2)).Cast<Grasshopper.Kernel.Types.GH_Integer>().Select(g => g.Value));
            // There is one branch for each of the three cells.
            Assert.Equal(3, cells.PathCount);
            // Read from face 4 on, a cell's faces keep their own numbers.
            var offsetCells = def.Components["ro"].Params.Output[0].VolatileData;
            Assert.Equal(new[] { 4, 7, 10, 13 }, offsetCells.get_Branch(new Grasshopper.Kernel.Data.GH_Path(0)).Cast<Grasshopper.Kernel.Types.GH_Integer>().Select(g => g.Value));
            Assert.Equal(new object[] { "trees", "hedge" }, def.Outputs("r", "Cell Zone Names"));
            Assert.Equal(new object[] { 0, 1, 2 }, def.Outputs("r", "Cell Zone Indices"));
        }

        /// <summary>The cell set gives the faces of its own cells (cell 2, x from 2 to 3), not of every cell.</summary>
        [Fact]
        public void ReadCheckMeshGivesEachSetAsFacesTheSetCellsFacesOrPoints()
        {
            var (_, cases) = Cases();
            var def = Host.Solve(cases + AirMesh + "cm = Read checkMesh\ncm.Case <- c.Case\ncm.Mesh <- m.Mesh Data");

            // The names are sorted before comparing, so the check does not depend on the order of
            // the outputs.
            Assert.Equal(new[] { "concaveCells", "nonManifoldPoints", "skewFaces" }, def.Components["cm"].Params.Output.Select(p => p.Name).OrderBy(n => n));
            var faces = (Mesh)def.Output("cm", "skewFaces");
            // Skew faces 4 and 7 are returned as a mesh, and their first vertices lie at z = 0 and
            // z = 1.
            Assert.Equal(new[] { 0f, 1f }, Enumerable.Range(0, 2).Select(i => faces.Vertices[faces.Faces[i].A].Z));
            var cell = (Mesh)def.Output("cm", "concaveCells");
            Assert.Equal(6, cell.Faces.Count);
            Assert.All(cell.Vertices, v => Assert.InRange(v.X, 2, 3));
            // Points 0 and 15 are opposite corners of the three-cell row.
            Assert.Equal(new object[] { new Point3d(0, 0, 0), new Point3d(3, 1, 1) }, def.Outputs("cm", "nonManifoldPoints"));
        }

        [Fact]
        public void FaceWarningsGivesTheFacesWithNoBasePointInPrepareLog()
        {
            var (_, cases) = Cases();
            var def = Host.Solve(cases + AirMesh + "fw = Face Warnings\nfw.Case <- c.Case\nfw.Mesh <- m.Unified Mesh");

            // Faces 5 and 12 are the ones prepareLog.txt lists without a base point.
            Assert.Equal(new object[] { 5, 12 }, def.Outputs("fw", "Face Indices"));
            var mesh = (Mesh)def.Output("fw", "Warning Faces");
            Assert.Equal(2, mesh.Faces.Count);
            // The two warning faces together span x from 1 to 3 across the full height and width
            // of the row.
            Assert.Equal(new BoundingBox(new Point3d(1, 0, 0), new Point3d(3, 1, 1)), mesh.GetBoundingBox(true));
        }

        /// <summary>
        /// This machine's Mono can't open an address through the desktop: the button's two openings end in their
        /// messages, the Open Case Directory menu in its error; none throws out of the click or the menu.
        /// </summary>
        [Fact]
        public void PlotResidualsOpensTheViewerAndFolderKeepsItsTargetAndWarnsWithoutPostProcessing()
        {
            var (dir, cases) = Cases();
            // Component w is switched to the Streamlit viewer through its menu and then clicked.
            // Component wk is clicked on the clean case, which has no postProcessing folder, and p
            // opens the case directory through its menu.
            var def = Host.Solve(cases + "w = Plot Residuals\nw.Case <- c.Case\nmenu w Use Streamlit For Plot Input\nclick w\n"
                + "wk = Plot Residuals\nwk.Case <- k.Case\nclick wk\np = Parse Case Logs\np.Case <- c.Case\nmenu p 📂 Open Case Directory");

            // These are exactly w's two messages, one error and one warning, in that order.
            Assert.Equal(new[] { "w: Error: Could not open folder: Cannot find the specified file", "w: Warning: Could not open folder: Cannot find the specified file" }, Messages(def, "w"));
            Assert.Contains($"wk: Warning: The residuals folder \"{Path.Combine(dir, "clean", "postProcessing")}\" does not exist.", Messages(def, "wk"));
            Assert.Contains("p: Error: Could not open folder: Cannot find the specified file", Messages(def, "p"));

            var chunk = new GH_LooseChunk("component");
            def.Components["w"].Write(chunk);
            // The viewer chosen from the menu is stored in the chunk as ResidualViewerTarget.
            Assert.Equal(1, chunk.GetInt32("ResidualViewerTarget"));
            var reread = (GUI.GH_BeautifulComponent)Definition.Create("Plot Residuals");
            reread.Read(chunk);
            // After reading the chunk back, the fresh component's label shows the Streamlit
            // viewer.
            Assert.Equal(new[] { "📊 Streamlit Viewer" }, reread.Labels);
        }
    }
}
