/*
 * These tests cover the Outdoor+ Case component and its companions: Deconstruct Case, Check
 * Geometry and Advanced Terrain Mesh. CaseDefinition builds a definition script in which `id =
 * Component` adds a component, `id.Input = value` sets an input and `<-` wires one component's
 * output into another's input. Each test solves such a script with Host.Solve, usually in a fresh
 * Host.TempDir folder. It then checks the written OpenFOAM files, the domain and refinement boxes,
 * the meshes, the logs and messages, and that trigger toggles are reset. Two tests build an
 * OutdoorPlusCase directly, and one feeds unsafe names to check that nothing is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eto.Forms;
using Example;
using MetaFOAM;
using OutdoorPlus;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
    public class CaseTests
    {
        /// <summary>Regions as a user makes them (wind along X, a building and a vegetation box), a Box Domain and an Outdoor+ Case `c` in dir.</summary>
        internal static string CaseDefinition(string dir, string name = "demo", string building = "box 0,0,0 10,10,20", string vegetation = "box 20,0,0 30,10,8", string domain = "box.Front Extension = 50\nbox.Back Extension = 100\nbox.Side Extension = 40\nbox.Top Extension = 60\nbox.Refinement Box Extension = 10") =>
            "abl = ABL Condition\nabl.Wind Speed = 3\nabl.Wind Direction = 1,0,0\nair = Air Region\nair.ABL Settings <- abl.ABL Settings\n"
            + "m1 = Building Material\nm1.Material = Hamstad5Brick\nm2 = Building Material\nm2.Material = HamstadPlaster\n"
            + $"b = Building Region\nb.Building Mesh = {building}\nb.Outer Material <- m1.Material Settings\nb.Inner Material <- m2.Material Settings\n"
            + $"v = Vegetation Region\nv.Vegetation Mesh = {vegetation}\n"
            + $"box = Box Domain\nbox.Cell Size = 5\n{domain}\n"
            + "ss = Simulation Settings\nss.CPU Count = 4\n"
            + $"c = Outdoor+ Case\nc.Case Name = {name}\nc.Working Directory = {dir}\nc.Air Region <- air.Air Region\nc.Vegetation Region <- v.Vegetation Region\n"
            + "c.Building Region <- b.Building Region\nc.Domain Parameters <- box.Domain Parameters\nc.Timing Settings <- ss.Simulation Settings\n";

        /// <summary>
        /// This is the same lookup as in CaseRunTests, but for any component id.
        /// </summary>
        static bool Toggle(Definition def, string id, string name) => ((GUI.GH_ToggleParam)def.Components[id].Params.Input.Single(p => p.Name == name)).Value;

        /// <summary>
        /// A Box's intervals are measured in its own plane. For a domain turned to face the wind,
        /// these six numbers are in that plane's frame rather than in world X, Y and Z.
        /// </summary>
        static double[] Extents(object box)
        {
            var b = (Box)box;
            return new[] { b.X.Min, b.X.Max, b.Y.Min, b.Y.Max, b.Z.Min, b.Z.Max };
        }

        [Fact]
        public void WriteWritesTheCaseAndGivesItsDomainAndMeshes()
        {
            var dir = Host.TempDir();
            // The menu line invokes the component's Copy Case Path item, whose result the test
            // reads from the clipboard at the end.
            var def = Host.Solve(CaseDefinition(dir) + "c.Write = true\nmenu c 📋 Copy Case Path");
            var caseDir = Path.Combine(dir, "demo");

            Assert.Contains("flowDir         (1 0 0);", File.ReadAllText(Path.Combine(caseDir, "0", "air", "U")));
            Assert.Contains("numberOfSubdomains 4;", File.ReadAllText(Path.Combine(caseDir, "system", "decomposeParDict")));
            Assert.StartsWith("solid buildings", File.ReadAllText(Path.Combine(caseDir, "constant", "triSurface", "buildings.stl")));
            // The cell counts follow from the domain size divided by the cell size 5: X is 180/5 =
            // 36, Y is 90/5 = 18 and Z is 80/5 = 16.
            Assert.Contains("(hex (0 1 2 3 4 5 6 7) (36 18 16)", File.ReadAllText(Path.Combine(caseDir, "system", "blockMeshDict")));
            Assert.True(File.Exists(Path.Combine(caseDir, "system", "controlDict")));
            // The geometry spans x 0..30, y 0..10 and z 0..20. Front 50 and back 100 give x
            // −50..130, side 40 gives y −40..50, and top 60 gives z 0..80, with the ground kept at
            // 0.
            Assert.Equal(new double[] { -50, 130, -40, 50, 0, 80 }, Extents(def.Output("c", "Domain Box")));
            // The refinement extension of 10 pads the geometry on every side except below the
            // ground: x −10..40, y −10..20, z 0..30.
            Assert.Equal(new double[] { -10, 40, -10, 20, 0, 30 }, Extents(def.Output("c", "Refinement Box")));
            // The two boxes, building and vegetation, have 12 faces each.
            Assert.Equal(24, ((Mesh)def.Output("c", "Total Mesh")).Faces.Count);
            Assert.Equal(12, ((Mesh)def.Output("c", "Building")).Faces.Count);
            Assert.Contains("Wrote system/blockMeshDict", (string)def.Output("c", "Logs"));
            Assert.False(Toggle(def, "c", "Write"));
            Assert.Equal(caseDir, new Clipboard().Text);
        }

        [Fact]
        public void ReadBuildsTheCaseWithoutWritingAndClearRemovesTheFolder()
        {
            var dir = Host.TempDir();
            var def = Host.Solve(CaseDefinition(dir) + "c.Read Case = true");
            Assert.IsType<OutdoorPlusCase>(def.Output("c", "Case"));
            Assert.Equal(new double[] { -50, 130, -40, 50, 0, 80 }, Extents(def.Output("c", "Domain Box")));
            // Read Case must leave the working folder empty.
            Assert.Empty(Directory.GetFileSystemEntries(dir));
            Assert.False(Toggle(def, "c", "Read Case"));

            // The folder is created by hand so that Clear Case has something to delete.
            Directory.CreateDirectory(Path.Combine(dir, "demo", "system"));
            def.Set("c", "Clear Case", "true");
            def.Solve();
            Assert.False(Directory.Exists(Path.Combine(dir, "demo")));
            Assert.Null(def.Output("c", "Case"));
        }

        [Fact]
        public void DeconstructCaseGivesNameKindGeometryDomainFolderAndRegions()
        {
            var dir = Host.TempDir();
            var def = Host.Solve(CaseDefinition(dir) + "c.Read Case = true\nd = Deconstruct Case\nd.Case <- c.Case");
            Assert.Equal("demo", def.Output("d", "Name"));
            Assert.Equal("OutdoorPlus", def.Output("d", "Type"));
            Assert.Equal(24, ((Mesh)def.Output("d", "Geometry")).Faces.Count);
            Assert.Equal(new double[] { -50, 130, -40, 50, 0, 80 }, Extents(def.Output("d", "Domain")));
            Assert.Equal(new object[] { Path.Combine(dir, "demo") }, def.Outputs("d", "Case Folders"));
            // Regions are listed as air, vegetation, then buildings.
            Assert.Equal(new object[] { "air", "vegetation", "buildings" }, def.Outputs("d", "Regions"));
        }

        [Fact]
        public void CheckGeometryPassesAnOpenBoxOnTheGroundAndFailsTheOthers()
        {
            var dir = Host.TempDir();
            // This writes one OBJ with 10-unit cubes that have no bottom face unless bottom is
            // set. `o` counts the vertices already written, so each cube's 1-based face indices
            // point at its own eight vertices: 1–4 at z0 and 5–8 at z0+10. All v lines are written
            // before all f lines.
            string Obj(string name, params (double x0, double y0, double z0, bool bottom)[] boxes)
            {
                var lines = new List<string>();
                foreach (var (x0, y0, z0, bottom) in boxes)
                {
                    int o = lines.Count(l => l.StartsWith("v "));
                    foreach (var z in new[] { z0, z0 + 10 })
                        foreach (var (x, y) in new[] { (x0, y0), (x0 + 10, y0), (x0 + 10, y0 + 10), (x0, y0 + 10) }) lines.Add(FormattableString.Invariant($"v {x} {y} {z}"));
                    var faces = new List<int[]> { new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 4, 8, 7 }, new[] { 4, 1, 5, 8 }, new[] { 5, 6, 7, 8 } };
                    if (bottom) faces.Add(new[] { 1, 4, 3, 2 });
                    lines.AddRange(faces.Select(f => "f " + string.Join(" ", f.Select(i => i + o))));
                }
                File.WriteAllLines(Path.Combine(dir, name), lines.Where(l => l.StartsWith("v ")).Concat(lines.Where(l => l.StartsWith("f "))));
                return "obj " + Path.Combine(dir, name);
            }
            // This gives five buildings: an open box on the ground, a closed box, an open box
            // lifted by 0.2, and two open boxes in overlap.obj that overlap by 5 in x and y.
            var meshes = string.Join(" ; ", Obj("open.obj", (0, 0, 0, false)), Obj("closed.obj", (20, 0, 0, true)),
                Obj("lifted.obj", (40, 0, 0.2, false)), Obj("overlap.obj", (60, 0, 0, false), (65, 5, 0, false)));

            // The vegetation box is moved to 100,100 so it cannot collide with any building.
            var def = Host.Solve(CaseDefinition(dir, "check", meshes, "box 100,100,0 110,110,8") + "c.Read Case = true\ng = Check Geometry\ng.Case <- c.Case\ng.Check = true");

            var logs = def.Outputs("g", "Logs").Cast<string>().ToList();
            Assert.Contains("Status: Found 5 Buildings and 1 Trees.", logs);
            // The open box on the ground (building 0) gets no log line at all.
            Assert.DoesNotContain(logs, l => l.StartsWith("Building 0:"));
            Assert.Contains("Building 1: Error: Closed solid (has bottom faces). Does your case have floating elements?", logs);
            Assert.Contains("Building 2: Error: Open edge found at Z=0.20. Must place on top of XY plane. | Error: Floating element too low (0.20m < 0.5m). Does your case have floating elements?", logs);
            // Buildings 3 and 4 are the two boxes from overlap.obj.
            Assert.Contains("Building 3: Error: Collision between Building 3 and 4.", logs);
            Assert.Equal("❌ Geometry Failed", def.Components["g"].Message);
            Assert.False(Toggle(def, "g", "Check"));
        }

        [Fact]
        public void AdvancedTerrainMeshFollowsTheSlopeOverABase()
        {
            var dir = Host.TempDir();
            // The surface rises along x, with z = x/10, from 0 at x=0 to 10 at x=100.
            File.WriteAllText(Path.Combine(dir, "slope.obj"), "v 0 0 0\nv 100 0 10\nv 100 100 10\nv 0 100 0\nf 1 2 3 4\n");
            var def = Host.Solve($"t = Advanced Terrain Mesh\nt.Geometry = obj {Path.Combine(dir, "slope.obj")}\nt.Base Height = 10");

            var mesh = (Mesh)def.Output("t", "Terrain Mesh");
            // The filter keeps vertices above the base (z > −5) and strictly inside the square, so
            // the boundary and base vertices are left out.
            var top = mesh.Vertices.Select(v => (Point3d)v).Where(p => p.Z > -5 && p.X > 0.01 && p.X < 99.99 && p.Y > 0.01 && p.Y < 99.99).ToList();
            Assert.NotEmpty(top);
            Assert.All(top, p => Assert.Equal(p.X / 10, p.Z, 0.0005));
            // The inner region (25 to 75) is sampled every 10 (the inner grid spacing), the rest every 25 at most.
            Assert.Equal(new[] { 35.0, 45, 55, 65 }, top.Where(p => p.X > 25.5 && p.X < 74.5 && p.Y > 25.5 && p.Y < 74.5).Select(p => Math.Round(p.X, 3)).Distinct().OrderBy(x => x));
            // With the slope's lowest point at 0 and Base Height 10, the lowest vertex sits at
            // −10.
            Assert.Equal(-10, mesh.Vertices.Min(v => v.Z), 3);
            // The component message ends with the vertex and face counts.
            Assert.EndsWith($"{mesh.Vertices.Count}v, {mesh.Faces.Count}f", def.Components["t"].Message);
        }

        [Fact]
        public void UnsetSidesAreNotPaddedAndTheDomainFrontFacesTheWind()
        {
            // Only the front extension is set, and the wind blows along Y.
            var def = Host.Solve(CaseDefinition(Host.TempDir(), domain: "box.Front Extension = 50").Replace("abl.Wind Direction = 1,0,0", "abl.Wind Direction = 0,1,0") + "c.Read Case = true");
            var domain = (Box)def.Output("c", "Domain Box");
            Assert.Equal(new Vector3d(0, 1, 0), domain.Plane.XAxis);
            // The plane's X axis is world Y and its Y axis is Z × X = (−1,0,0). The geometry's
            // world y 0..10 becomes 0..10 along the wind, padded to −50 in front, and world x
            // 0..30 becomes −30..0.
            Assert.Equal(new double[] { -50, 10, -30, 0, 0, 20 }, Extents(domain));
            // With no refinement extension set, the refinement box is just the geometry's extents
            // in the same frame.
            Assert.Equal(new double[] { 0, 10, -30, 0, 0, 20 }, Extents(def.Output("c", "Refinement Box")));
        }

        [Fact]
        public void WriteCaseWritesAppendedEntriesAsListElements()
        {
            // The two entries share a key and pass true, so both are appended to the same key.
            var address = new Address(TopFolder.constant, "air", "grassProperties");
            var setting = new Setting(new List<Entry>
            {
                new Entry(address, new EntryKey("grassPatches"), "patch0", true),
                new Entry(address, new EntryKey("grassPatches"), "patch1", true),
            });
            var dir = Host.TempDir();
            var c = new OutdoorPlusCase("demo", dir, new double[] { 5, -1, -1, -1, -1, -1 }, new AirRegion(new Setting()),
                new VegetationRegion(new Setting(), null, 1), new BuildingRegion("buildings", new Setting(), null), setting);
            c.WriteCase();
            // Both appended values end up in one parenthesised list under the key.
            Assert.Contains("grassPatches (patch0 patch1);", File.ReadAllText(Path.Combine(dir, "demo", "constant", "air", "grassProperties")));
        }

        [Fact]
        public void UnsafeCaseNameOrDirectoryIsASecurityErrorAndNoCase()
        {
            var dir = Host.TempDir();
            // Each pair has a parent-folder step, once in the case name and once in the working
            // directory.
            foreach (var (name, workDir) in new[] { ("../x", dir), ("demo", dir + "/../y") })
            {
                var def = Host.Solve(CaseDefinition(workDir, name) + "c.Write = true");
                // There must be exactly one error message, and it must start with "Security Error:
                // ".
                Assert.StartsWith("Security Error: ", def.Components["c"].RuntimeMessages(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error).Single());
                Assert.Null(def.Output("c", "Case"));
                Assert.False(Toggle(def, "c", "Write"));
            }
            // Neither attempt may have written anything under the temp folder.
            Assert.Empty(Directory.GetFileSystemEntries(dir));
        }
    }
}
