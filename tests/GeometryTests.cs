/*
 * Tests MIConvexHull's 2D Delaunay triangulation and RhinoCommon's mesh ray, line and split calls
 * on unit squares and boxes with known answers. Each area, hit distance or piece count can be
 * worked out by hand.
 */
using System.Collections.Generic;
using System.Linq;
using MIConvexHull;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Xunit;

namespace Tests
{
    /// <summary>The geometry rules the terrain, geometry-check and MRT jobs rest on.</summary>
    public class GeometryTests
    {
        /// <summary>
        /// A 2D vertex for MIConvexHull, whose Position holds x and y.
        /// </summary>
        class V : IVertex { public V(double x, double y) { Position = new[] { x, y }; } public double[] Position { get; } }

        [Fact]
        public void DelaunayOfASquareGivesTwoTrianglesCoveringIt()
        {
            // The 2 x 2 square splits into two triangles whose areas, half the Z of each edge
            // cross product, must sum to 4.
            var cells = DelaunayTriangulation<V, DefaultTriangulationCell<V>>.Create(new List<V> { new V(0, 0), new V(2, 0), new V(2, 2), new V(0, 2) }, 1e-10).Cells.ToList();
            Assert.Equal(2, cells.Count);
            Assert.Equal(4.0, cells.Sum(c => Vector3d.CrossProduct(new Vector3d(c.Vertices[1].Position[0] - c.Vertices[0].Position[0], c.Vertices[1].Position[1] - c.Vertices[0].Position[1], 0),
                new Vector3d(c.Vertices[2].Position[0] - c.Vertices[0].Position[0], c.Vertices[2].Position[1] - c.Vertices[0].Position[1], 0)).Z / 2), 9);
        }

        [Fact]
        public void RaysAndLinesAgainstAMesh()
        {
            var box = Mesh.CreateFromBox(new BoundingBox(0, 0, 0, 1, 1, 1), 1, 1, 1);
            // A ray from z = 5 pointing down meets the top face at z = 1, a parameter of 4 for a
            // unit direction; pointing up it misses, and MeshRay returns a negative value.
            Assert.Equal(4.0, Intersection.MeshRay(box, new Ray3d(new Point3d(0.5, 0.5, 5), -Vector3d.ZAxis)), 9);
            Assert.True(Intersection.MeshRay(box, new Ray3d(new Point3d(0.5, 0.5, 5), Vector3d.ZAxis)) < 0);
            // The line starts on the top face and runs upward, so it meets the mesh at exactly one
            // point.
            Assert.Single(Intersection.MeshLine(box, new Line(new Point3d(0.5, 0.5, 1), new Point3d(0.5, 0.5, 3)), out _));
        }

        [Fact]
        public void TwoSeparateBoxesAreTwoClosedPieces()
        {
            var m = Mesh.CreateFromBox(new BoundingBox(0, 0, 0, 1, 1, 1), 1, 1, 1);
            m.Append(Mesh.CreateFromBox(new BoundingBox(3, 0, 0, 4, 1, 1), 1, 1, 1));
            // The two boxes share no vertices, so the split gives two pieces, each still closed.
            var pieces = m.SplitDisjointPieces();
            Assert.Equal(2, pieces.Length);
            Assert.All(pieces, p => Assert.True(p.IsClosed));
        }
    }
}
