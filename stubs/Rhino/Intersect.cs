// Stand-in for RhinoCommon's Rhino.Geometry.Intersect.Intersection: rays, lines and meshes against
// mesh faces (quads as two triangles), by plain ray/triangle math.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
    public static class Intersection
    {
        const double Eps = 1e-9;

        /// <summary>Where the line origin + t·dir crosses the triangle (edges included); false when parallel or off it.</summary>
        internal static bool RayTriangle(Point3d o, Vector3d dir, Point3d a, Point3d b, Point3d c, out double t)
        {
            t = 0; Vector3d e1 = b - a, e2 = c - a, pv = Vector3d.CrossProduct(dir, e2); double det = e1 * pv;
            if (Math.Abs(det) < 1e-14 * Math.Max(1, e1.Length * e2.Length * dir.Length)) return false;
            var tv = o - a; double u = tv * pv / det; if (u < -Eps || u > 1 + Eps) return false;
            var qv = Vector3d.CrossProduct(tv, e1); double v = dir * qv / det; if (v < -Eps || u + v > 1 + Eps) return false;
            t = e2 * qv / det; return true;
        }

        /// <summary>The ray parameter of the first face hit (point = position + t·direction); negative when it misses.</summary>
        public static double MeshRay(Mesh mesh, Ray3d ray) => MeshRay(mesh, ray, out _);

        public static double MeshRay(Mesh mesh, Ray3d ray, out int[] meshFaceIndices)
        {
            double best = double.MaxValue; var faces = new List<int>();
            foreach (var tr in mesh.Triangles())
            {
                if (!RayTriangle(ray.Position, ray.Direction, tr.a, tr.b, tr.c, out var t) || t < 0 || t > best + Eps) continue;
                if (t < best - Eps) faces.Clear();
                best = Math.Min(best, t); if (!faces.Contains(tr.face)) faces.Add(tr.face);
            }
            meshFaceIndices = faces.ToArray();
            return faces.Count == 0 ? -1.0 : best;
        }

        /// <summary>The points where the segment meets the faces, ordered from its start; hits at the endpoints count.</summary>
        public static Point3d[] MeshLine(Mesh mesh, Line line, out int[] faceIds)
        {
            var hits = new List<(double t, Point3d p, int face)>();
            foreach (var tr in mesh.Triangles())
            {
                if (!RayTriangle(line.From, line.Direction, tr.a, tr.b, tr.c, out var t) || t < -Eps || t > 1 + Eps) continue;
                var p = line.PointAt(t);
                if (!hits.Any(h => h.p.DistanceTo(p) < 1e-9)) hits.Add((t, p, tr.face));
            }
            hits.Sort((x, y) => x.t.CompareTo(y.t));
            faceIds = hits.Select(h => h.face).ToArray();
            return hits.Select(h => h.p).ToArray();
        }

        /// <summary>The curves where the faces of the two meshes cross, joined into polylines where their ends meet within tolerance.</summary>
        public static Polyline[] MeshMeshAccurate(Mesh meshA, Mesh meshB, double tolerance)
        {
            var tb = meshB.Triangles().Select(t => (t.a, t.b, t.c, box: Box3(t.a, t.b, t.c, tolerance))).ToList();
            var segs = new List<(Point3d, Point3d)>();
            foreach (var ta in meshA.Triangles())
            {
                var boxA = Box3(ta.a, ta.b, ta.c, tolerance);
                foreach (var t in tb)
                {
                    if (!BoundingBox.Intersection(boxA, t.box).IsValid) continue;
                    var pts = new List<Point3d>();
                    EdgeHits(ta.a, ta.b, ta.c, t.a, t.b, t.c, pts); EdgeHits(t.a, t.b, t.c, ta.a, ta.b, ta.c, pts);
                    if (pts.Count < 2) continue;
                    var pair = (from p in pts from q in pts select (p, q)).OrderByDescending(x => x.p.DistanceTo(x.q)).First();
                    if (pair.p.DistanceTo(pair.q) > tolerance) segs.Add(pair);
                }
            }
            var lines = new List<Polyline>();
            while (segs.Count > 0)
            {
                var pl = new Polyline { segs[0].Item1, segs[0].Item2 }; segs.RemoveAt(0);
                for (bool grown = true; grown;)
                {
                    grown = false;
                    for (int i = 0; i < segs.Count; i++)
                    {
                        var (p, q) = segs[i];
                        if (pl[pl.Count - 1].DistanceTo(p) <= tolerance) pl.Add(q);
                        else if (pl[pl.Count - 1].DistanceTo(q) <= tolerance) pl.Add(p);
                        else if (pl[0].DistanceTo(q) <= tolerance) pl.Insert(0, p);
                        else if (pl[0].DistanceTo(p) <= tolerance) pl.Insert(0, q);
                        else continue;
                        segs.RemoveAt(i--); grown = true;
                    }
                }
                lines.Add(pl);
            }
            return lines.ToArray();
        }

        static BoundingBox Box3(Point3d a, Point3d b, Point3d c, double inflate) { var bb = new BoundingBox(new[] { a, b, c }); bb.Inflate(inflate); return bb; }

        /// <summary>Adds where the edges of triangle (a,b,c) meet triangle (p,q,r), skipping edges that lie in its plane.</summary>
        static void EdgeHits(Point3d a, Point3d b, Point3d c, Point3d p, Point3d q, Point3d r, List<Point3d> pts)
        {
            foreach (var (s, e) in new[] { (a, b), (b, c), (c, a) })
                if (RayTriangle(s, e - s, p, q, r, out var t) && t >= -Eps && t <= 1 + Eps)
                {
                    var x = s + (e - s) * t;
                    if (!pts.Any(y => y.DistanceTo(x) < 1e-9)) pts.Add(x);
                }
        }
    }
}
