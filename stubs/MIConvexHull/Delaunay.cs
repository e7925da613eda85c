// Stand-in for the MIConvexHull library (not served on NuGet here): the 2-D Delaunay triangulation
// the files call (IVertex, DefaultTriangulationCell, DelaunayTriangulation.Create), computed by
// Bowyer–Watson insertion.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MIConvexHull
{
    public interface IVertex
    {
        double[] Position { get; }
    }

    public class DefaultTriangulationCell<TVertex> where TVertex : IVertex
    {
        public TVertex[] Vertices { get; set; }
    }

    public class DelaunayTriangulation<TVertex, TCell> where TVertex : IVertex where TCell : DefaultTriangulationCell<TVertex>, new()
    {
        public IEnumerable<TCell> Cells { get; private set; }

        /// <summary>Triangulates the vertices by their first two coordinates; each cell's vertices run counter-clockwise.
        /// A point on a circumcircle within the tolerance (relative to the circle) counts as outside it.</summary>
        public static DelaunayTriangulation<TVertex, TCell> Create(IList<TVertex> data, double PlaneDistanceTolerance)
        {
            int n = data.Count;
            var result = new DelaunayTriangulation<TVertex, TCell> { Cells = new List<TCell>() };
            if (n < 3) return result;
            double minX = data.Min(v => v.Position[0]), maxX = data.Max(v => v.Position[0]), minY = data.Min(v => v.Position[1]), maxY = data.Max(v => v.Position[1]);
            double mx = (minX + maxX) / 2, my = (minY + maxY) / 2, d = Math.Max(Math.Max(maxX - minX, maxY - minY), 1e-9) * 100;
            // coordinates relative to the centre, then the three corners of a triangle around them all
            var x = data.Select(v => v.Position[0] - mx).Concat(new[] { -d, d, 0 }).ToArray();
            var y = data.Select(v => v.Position[1] - my).Concat(new[] { -d, -d, d }).ToArray();
            double tol = Math.Max(PlaneDistanceTolerance, 1e-12);

            var tris = new List<(int a, int b, int c, double cx, double cy, double r2)> { Tri(n, n + 1, n + 2) };
            (int, int, int, double, double, double) Tri(int a, int b, int c)
            {
                double ax = x[a], ay = y[a], bx = x[b], by = y[b], cx = x[c], cy = y[c];
                double den = 2 * (ax * (by - cy) + bx * (cy - ay) + cx * (ay - by));
                double a2 = ax * ax + ay * ay, b2 = bx * bx + by * by, c2 = cx * cx + cy * cy;
                double ox = (a2 * (by - cy) + b2 * (cy - ay) + c2 * (ay - by)) / den, oy = (a2 * (cx - bx) + b2 * (ax - cx) + c2 * (bx - ax)) / den;
                return (a, b, c, ox, oy, (ax - ox) * (ax - ox) + (ay - oy) * (ay - oy));
            }

            for (int p = 0; p < n; p++)
            {
                var bad = tris.Where(t => (x[p] - t.cx) * (x[p] - t.cx) + (y[p] - t.cy) * (y[p] - t.cy) < t.r2 * (1 - tol)).ToList();
                if (bad.Count == 0) continue; // a repeated point
                var edges = new HashSet<(int, int)>(bad.SelectMany(t => new[] { (t.a, t.b), (t.b, t.c), (t.c, t.a) }));
                var boundary = edges.Where(e => !edges.Contains((e.Item2, e.Item1))).ToList();
                tris.RemoveAll(t => bad.Contains(t));
                foreach (var (a, b) in boundary) tris.Add(Tri(a, b, p));
            }

            result.Cells = tris.Where(t => t.a < n && t.b < n && t.c < n)
                .Select(t => new TCell { Vertices = new[] { data[t.a], data[t.b], data[t.c] } }).ToList();
            return result;
        }
    }
}
