/*
 * Runs the Gmsh Mesh component on a 10 m cube and checks its log, triangle sizes and area, the
 * ground faces, and the Run toggle and process state afterwards. A second component with Run set
 * but no Brep must give no logs.
 */
using System.Diagnostics;
using System.Linq;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
    /// <summary>Needs gmsh where the component looks for it (`bash build.sh deps` links Debian's there).</summary>
    public class GmshTests
    {
        [Fact]
        public void GmshMeshesTheBoxSurfaceInMetresWithoutItsGroundFaces()
        {
            var def = Host.Solve("g = Gmsh Mesh\ng.Brep = box 0,0,0 10,10,10\ng.Max Size = 2\ng.Min Size = 1\ng.Run = true\n"
                + "empty = Gmsh Mesh\nempty.Run = true\n");
            var logs = (string)def.Output("g", "Logs");
            // The log shows the model scaled from metres to millimetres before the STEP export.
            Assert.Contains("Scale Meters → MM: 1000", logs);
            Assert.Contains("input.step", logs.Substring(logs.IndexOf("STEP EXPORT:")));
            Assert.Contains("Info    : Done meshing 2D", logs);

            var mesh = Assert.IsType<Mesh>(def.Output("g", "Mesh"));
            var faces = Enumerable.Range(0, mesh.Faces.Count).Select(i => mesh.Faces[i]).ToList();
            Assert.All(faces, f => Assert.True(f.IsTriangle));
            Point3d V(int i) => mesh.Vertices[i];
            var edges = faces.SelectMany(f => new[] { V(f.A).DistanceTo(V(f.B)), V(f.B).DistanceTo(V(f.C)), V(f.C).DistanceTo(V(f.A)) }).ToList();
            // With a Min Size of 1 and a Max Size of 2, edges must average between 1 and 2, and
            // the longest may reach 2.9.
            Assert.InRange(edges.Average(), 1, 2);
            Assert.InRange(edges.Max(), 1, 2.9);
            // In metres, the five sides but the one on Z=0: 500 m² of the box's surface.
            Assert.InRange(faces.Sum(f => Vector3d.CrossProduct(V(f.B) - V(f.A), V(f.C) - V(f.A)).Length / 2), 499.9, 500.1);
            // No triangle may lie wholly on Z = 0.
            Assert.DoesNotContain(faces, f => V(f.A).Z == 0 && V(f.B).Z == 0 && V(f.C).Z == 0);

            // The toggle at input index 3 reads false after solving, though g.Run was set true,
            // and no gmsh process is left running.
            Assert.False(((GUI.GH_ToggleParam)def.Components["g"].Params.Input[3]).Value);
            Assert.Empty(Process.GetProcessesByName("gmsh"));
            Assert.Null(def.Output("empty", "Logs"));
        }
    }
}
