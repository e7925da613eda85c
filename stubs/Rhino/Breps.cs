// Stand-in for RhinoCommon's Brep operations, planar surfaces and mesher settings: Breps here are
// planar polygon faces, so a face's surface is its plane over the face's extent, and meshing with
// a maximum edge length divides each face into a grid.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public partial class BrepFaceList : List<BrepFace>
    {
        /// <summary>Planar faces have no creases to split at.</summary>
        public bool SplitKinkyFaces(double kinkTolerance, bool compact) => true;
    }

    /// <summary>A straight edge between two face corners.</summary>
    public partial class BrepEdge : LineCurve
    {
        public BrepEdge(Point3d a, Point3d b) : base(a, b) { }
    }

    public partial class BrepEdgeList : List<BrepEdge> { }

    public partial class BrepFace
    {
        public Brep DuplicateFace(bool duplicateMeshes) { var b = new Brep(); b.AddFace(Loop); return b; }

        /// <summary>The face's plane, parameterised from the low corner of the face's extent (x along world X where the face is
        /// level, else horizontal), with the domain spanning the face.</summary>
        public NurbsSurface ToNurbsSurface()
        {
            var n = NormalAt();
            var x = Math.Abs(n.Z) > 0.9 ? Vector3d.XAxis - n * n.X : Vector3d.CrossProduct(Vector3d.ZAxis, n);
            var pl = new Plane(Loop[0], x, Vector3d.CrossProduct(n, x));
            var uv = Loop.Select(p => { pl.ClosestParameter(p, out var u, out var v); return (u, v); }).ToList();
            double u0 = uv.Min(t => t.u), v0 = uv.Min(t => t.v);
            return new NurbsSurface(new Plane(pl.PointAt(u0, v0), pl.XAxis, pl.YAxis), new Interval(0, uv.Max(t => t.u) - u0), new Interval(0, uv.Max(t => t.v) - v0));
        }
    }

    public partial class Brep
    {
        /// <summary>The distinct straight edges of the faces.</summary>
        public BrepEdgeList Edges
        {
            get
            {
                var l = new BrepEdgeList(); var seen = new HashSet<(Point3d, Point3d)>();
                foreach (var f in Faces)
                    for (int i = 0; i < f.Loop.Count; i++)
                    {
                        Point3d a = f.Loop[i], b = f.Loop[(i + 1) % f.Loop.Count];
                        if (seen.Add((a, b)) && seen.Add((b, a))) l.Add(new BrepEdge(a, b));
                    }
                return l;
            }
        }

        /// <summary>Coplanar neighbours are not merged here: the faces stay as they are.</summary>
        public bool MergeCoplanarFaces(double tolerance) => false;
        public void Standardize() { }
        public bool Compact() => true;

        /// <summary>A closed planar curve gives one Brep with one face bounded by its corners; anything else gives null.</summary>
        public static Brep[] CreatePlanarBreps(Curve inputLoop, double tolerance)
        {
            if (inputLoop == null || !inputLoop.IsClosed) return null;
            var pts = inputLoop.ControlPoints(); var b = new Brep(); b.AddFace(pts.Take(pts.Length - 1));
            return new[] { b };
        }
    }

    public abstract partial class Surface : GeometryBase
    {
        public abstract Brep ToBrep();
    }

    /// <summary>A planar surface: a plane over a u and v domain.</summary>
    public partial class NurbsSurface : Surface
    {
        public Plane Plane; readonly Interval[] _domain;
        public NurbsSurface(Plane plane, Interval u, Interval v) { Plane = plane; _domain = new[] { u, v }; }
        public Interval Domain(int direction) => _domain[direction];
        public Point3d PointAt(double u, double v) => Plane.PointAt(u, v);
        Point3d[] Corners() => new[] { PointAt(_domain[0].T0, _domain[1].T0), PointAt(_domain[0].T1, _domain[1].T0), PointAt(_domain[0].T1, _domain[1].T1), PointAt(_domain[0].T0, _domain[1].T1) };
        public override Brep ToBrep() { var b = new Brep(); b.AddFace(Corners()); return b; }
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Corners());
        public override bool Transform(Transform xf) { Plane.Transform(xf); return true; }
        public override GeometryBase Duplicate() => new NurbsSurface(Plane, _domain[0], _domain[1]);
    }

    public partial class MeshingParameters
    {
        public double GridAspectRatio { get; set; }
        public double GridAngle { get; set; }
        public bool RefineGrid { get; set; }
        public bool JaggedSeams { get; set; }
    }

    public partial class Mesh
    {
        /// <summary>With a maximum edge length, meshes a face as a grid: four corners as quads, other polygons as a fan of
        /// triangles each divided into smaller triangles. False when there is no maximum edge length.</summary>
        internal static bool AddFaceGrid(Mesh m, List<Point3d> loop, MeshingParameters mp)
        {
            double h = mp?.MaximumEdgeLength ?? 0;
            if (h <= 0) return false;
            int N(double len) => Math.Max(1, (int)Math.Ceiling(len / h - 1e-9));
            if (loop.Count == 4)
            {
                int nu = N(Math.Max(loop[0].DistanceTo(loop[1]), loop[3].DistanceTo(loop[2]))), nv = N(Math.Max(loop[0].DistanceTo(loop[3]), loop[1].DistanceTo(loop[2])));
                int o = m.Vertices.Count;
                for (int j = 0; j <= nv; j++) for (int i = 0; i <= nu; i++)
                {
                    double s = (double)i / nu, t = (double)j / nv;
                    m.Vertices.Add(loop[0] * ((1 - s) * (1 - t)) + loop[1] * (s * (1 - t)) + loop[2] * (s * t) + loop[3] * ((1 - s) * t));
                }
                for (int j = 0; j < nv; j++) for (int i = 0; i < nu; i++) { int a = o + j * (nu + 1) + i; m.Faces.AddFace(a, a + 1, a + nu + 2, a + nu + 1); }
                return true;
            }
            for (int k = 1; k + 1 < loop.Count; k++)
            {
                Point3d a = loop[0], b = loop[k], c = loop[k + 1];
                int n = N(Math.Max(a.DistanceTo(b), Math.Max(b.DistanceTo(c), c.DistanceTo(a)))), o = m.Vertices.Count;
                int Idx(int i, int j) => o + i * (n + 1) - i * (i - 1) / 2 + j; // row i has n + 1 - i points
                for (int i = 0; i <= n; i++) for (int j = 0; j <= n - i; j++) m.Vertices.Add(a + (b - a) * ((double)j / n) + (c - a) * ((double)i / n));
                for (int i = 0; i < n; i++) for (int j = 0; j < n - i; j++)
                {
                    m.Faces.AddFace(Idx(i, j), Idx(i, j + 1), Idx(i + 1, j));
                    if (j + 1 < n - i) m.Faces.AddFace(Idx(i, j + 1), Idx(i + 1, j + 1), Idx(i + 1, j));
                }
            }
            return true;
        }
    }
}
