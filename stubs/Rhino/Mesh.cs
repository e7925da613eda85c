// Stand-in for RhinoCommon's Mesh, Brep and curves: plain, real math on vertex and face lists and on
// Breps made of planar polygon faces.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public abstract partial class GeometryBase
    {
        public abstract BoundingBox GetBoundingBox(bool accurate);
        public BoundingBox GetBoundingBox(Transform xf) { var b = GetBoundingBox(true); return new BoundingBox(b.GetCorners().Select(p => xf * p)); }
        public virtual bool IsValid => true;
        public abstract bool Transform(Transform xf);
        public bool Translate(Vector3d v) => Transform(Geometry.Transform.Translation(v));
        public bool Scale(double s) => Transform(Geometry.Transform.Scale(Point3d.Origin, s));
        public virtual GeometryBase Duplicate() => (GeometryBase)MemberwiseClone();
    }

    public partial struct MeshFace
    {
        public int A, B, C, D;
        public MeshFace(int a, int b, int c) { A = a; B = b; C = c; D = c; }
        public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }
        public bool IsTriangle => C == D;
        public bool IsQuad => C != D;
        public bool IsValid() => A >= 0 && B >= 0 && C >= 0 && D >= 0;
        public int this[int i] => i == 0 ? A : i == 1 ? B : i == 2 ? C : D;
        public override string ToString() => IsTriangle ? $"T({A},{B},{C})" : $"Q({A},{B},{C},{D})";
    }

    public partial class MeshVertexList : IEnumerable<Point3f>
    {
        internal readonly List<Point3f> Items = new List<Point3f>();
        public int Count => Items.Count;
        public Point3f this[int i] { get => Items[i]; set => Items[i] = value; }
        public int Add(double x, double y, double z) { Items.Add(new Point3f((float)x, (float)y, (float)z)); return Items.Count - 1; }
        public int Add(Point3d p) => Add(p.X, p.Y, p.Z);
        public int Add(Point3f p) => Add(p.X, p.Y, p.Z);
        public void AddVertices(IEnumerable<Point3d> points) { foreach (var p in points) Add(p); }
        public void AddVertices(IEnumerable<Point3f> points) { foreach (var p in points) Add(p); }
        public bool SetVertex(int i, Point3d p) { Items[i] = p; return true; }
        public bool SetVertex(int i, double x, double y, double z) => SetVertex(i, new Point3d(x, y, z));
        public void Clear() => Items.Clear();
        public Point3d[] ToPoint3dArray() => Items.Select(p => new Point3d(p)).ToArray();
        public Point3f[] ToPoint3fArray() => Items.ToArray();
        public float[] ToFloatArray() => Items.SelectMany(p => new[] { p.X, p.Y, p.Z }).ToArray();
        public IEnumerator<Point3f> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class MeshFaceList : IEnumerable<MeshFace>
    {
        internal readonly List<MeshFace> Items = new List<MeshFace>();
        public int Count => Items.Count;
        public int TriangleCount => Items.Count(f => f.IsTriangle);
        public int QuadCount => Items.Count(f => f.IsQuad);
        public MeshFace this[int i] { get => Items[i]; set => Items[i] = value; }
        public int AddFace(int a, int b, int c) { Items.Add(new MeshFace(a, b, c)); return Items.Count - 1; }
        public int AddFace(int a, int b, int c, int d) { Items.Add(new MeshFace(a, b, c, d)); return Items.Count - 1; }
        public int AddFace(MeshFace f) { Items.Add(f); return Items.Count - 1; }
        public void AddFaces(IEnumerable<MeshFace> faces) => Items.AddRange(faces);
        public MeshFace GetFace(int i) => Items[i];
        public void Clear() => Items.Clear();
        public int DeleteFaces(IEnumerable<int> indices)
        {
            var set = new HashSet<int>(indices); int before = Items.Count;
            var keep = Items.Where((f, i) => !set.Contains(i)).ToList(); Items.Clear(); Items.AddRange(keep);
            return before - Items.Count;
        }
        public bool ConvertQuadsToTriangles()
        {
            var res = new List<MeshFace>();
            foreach (var f in Items) { if (f.IsQuad) { res.Add(new MeshFace(f.A, f.B, f.C)); res.Add(new MeshFace(f.A, f.C, f.D)); } else res.Add(f); }
            Items.Clear(); Items.AddRange(res); return true;
        }
        public int[] ToIntArray(bool asTriangles)
        {
            var l = new List<int>();
            foreach (var f in Items)
            {
                if (asTriangles && f.IsQuad) l.AddRange(new[] { f.A, f.B, f.C, f.A, f.C, f.D });
                else if (asTriangles) l.AddRange(new[] { f.A, f.B, f.C });
                else l.AddRange(new[] { f.A, f.B, f.C, f.D });
            }
            return l.ToArray();
        }
        public IEnumerator<MeshFace> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class MeshVertexNormalList : List<Vector3f>
    {
        /// <summary>
        /// Returns true without touching the list, whereas RhinoCommon's ComputeNormals recomputes
        /// the vertex normals; Mesh.ComputeNormals below is the version that fills them here.
        /// </summary>
        public bool ComputeNormals() => true;
    }

    public partial class MeshFaceNormalList : List<Vector3f>
    {
    }

    public partial class Mesh : GeometryBase
    {
        public MeshVertexList Vertices { get; } = new MeshVertexList();
        public MeshFaceList Faces { get; } = new MeshFaceList();
        public MeshVertexNormalList Normals { get; } = new MeshVertexNormalList();
        public MeshFaceNormalList FaceNormals { get; } = new MeshFaceNormalList();

        public override bool IsValid => Vertices.Count > 0 && Faces.Count > 0 && Faces.All(f => f.A < Vertices.Count && f.B < Vertices.Count && f.C < Vertices.Count && f.D < Vertices.Count);

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Vertices.Select(v => new Point3d(v)));

        public override bool Transform(Transform xf)
        {
            for (int i = 0; i < Vertices.Count; i++) Vertices[i] = xf * new Point3d(Vertices[i]);
            return true;
        }

        public override GeometryBase Duplicate() => DuplicateMesh();

        public Mesh DuplicateMesh()
        {
            var m = new Mesh();
            m.Vertices.Items.AddRange(Vertices.Items);
            m.Faces.Items.AddRange(Faces.Items);
            m.Normals.AddRange(Normals);
            m.FaceNormals.AddRange(FaceNormals);
            return m;
        }

        public void Append(Mesh other)
        {
            if (other == null) return;
            int off = Vertices.Count;
            Vertices.Items.AddRange(other.Vertices.Items);
            foreach (var f in other.Faces) Faces.Items.Add(new MeshFace(f.A + off, f.B + off, f.C + off, f.D + off));
        }

        public void Append(IEnumerable<Mesh> meshes) { foreach (var m in meshes) Append(m); }

        /// <summary>Removes the vertices that no face uses and renumbers the faces.</summary>
        public bool Compact()
        {
            var map = new Dictionary<int, int>(); var verts = new List<Point3f>(); var faces = new List<MeshFace>();
            int M(int i) { if (!map.TryGetValue(i, out var j)) { j = verts.Count; map[i] = j; verts.Add(Vertices[i]); } return j; }
            foreach (var f in Faces) faces.Add(new MeshFace(M(f.A), M(f.B), M(f.C), M(f.D)));
            Vertices.Items.Clear(); Vertices.Items.AddRange(verts);
            Faces.Items.Clear(); Faces.Items.AddRange(faces);
            Normals.Clear(); FaceNormals.Clear();
            return true;
        }

        public Vector3d FaceNormal(int i)
        {
            var f = Faces[i];
            Point3d a = Vertices[f.A], b = Vertices[f.B], c = Vertices[f.C], d = Vertices[f.D];
            var n = f.IsQuad ? Vector3d.CrossProduct(c - a, d - b) : Vector3d.CrossProduct(b - a, c - a);
            n.Unitize(); return n;
        }

        public bool ComputeNormals()
        {
            FaceNormals.Clear();
            var vn = new Vector3d[Vertices.Count];
            for (int i = 0; i < Faces.Count; i++)
            {
                var n = FaceNormal(i); FaceNormals.Add((Vector3f)n);
                var f = Faces[i];
                foreach (var v in new[] { f.A, f.B, f.C, f.D }.Distinct()) vn[v] += n;
            }
            Normals.Clear();
            foreach (var n in vn) { var u = n; u.Unitize(); Normals.Add((Vector3f)u); }
            return true;
        }

        public Point3d GetFaceCenter(int i)
        {
            var f = Faces[i]; var idx = f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };
            var s = new Point3d(); foreach (var v in idx) s += new Point3d(Vertices[v]);
            return s / idx.Length;
        }

        public void Flip(bool vertexNormals, bool faceNormals, bool faceOrientation)
        {
            if (faceOrientation)
                for (int i = 0; i < Faces.Count; i++) { var f = Faces[i]; Faces[i] = f.IsQuad ? new MeshFace(f.A, f.D, f.C, f.B) : new MeshFace(f.A, f.C, f.B); }
            if (vertexNormals) for (int i = 0; i < Normals.Count; i++) { var n = Normals[i]; Normals[i] = new Vector3f(-n.X, -n.Y, -n.Z); }
            if (faceNormals) for (int i = 0; i < FaceNormals.Count; i++) { var n = FaceNormals[i]; FaceNormals[i] = new Vector3f(-n.X, -n.Y, -n.Z); }
        }

        /// <summary>
        /// The three counts are ignored, so the result always has the box's eight corners and six
        /// quads, whereas RhinoCommon splits each side into the given number of faces.
        /// </summary>
        public static Mesh CreateFromBox(Box box, int xCount, int yCount, int zCount)
        {
            var m = new Mesh(); var c = box.GetCorners();
            foreach (var p in c) m.Vertices.Add(p);
            // outward-facing quads: bottom, top, four sides
            m.Faces.AddFace(0, 3, 2, 1); m.Faces.AddFace(4, 5, 6, 7);
            m.Faces.AddFace(0, 1, 5, 4); m.Faces.AddFace(1, 2, 6, 5); m.Faces.AddFace(2, 3, 7, 6); m.Faces.AddFace(3, 0, 4, 7);
            return m;
        }

        public static Mesh CreateFromBox(BoundingBox box, int xCount, int yCount, int zCount) => CreateFromBox(new Box(box), xCount, yCount, zCount);

        /// <summary>Triangulates each planar face of the Brep (a fan from its first corner), or grids it under a maximum edge length.</summary>
        public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters mp = null)
        {
            if (brep == null || brep.Faces.Count == 0) return null;
            var m = new Mesh();
            foreach (var face in brep.Faces)
            {
                if (AddFaceGrid(m, face.Loop, mp)) continue;
                int off = m.Vertices.Count;
                foreach (var p in face.Loop) m.Vertices.Add(p);
                for (int i = 1; i + 1 < face.Loop.Count; i++) m.Faces.AddFace(off, off + i, off + i + 1);
            }
            return new[] { m };
        }
    }

    public partial class MeshingParameters
    {
        /// <summary>
        /// All three presets return a fresh instance with every property at its default, whereas
        /// RhinoCommon's presets carry different edge-length and density settings.
        /// </summary>
        public static MeshingParameters Default => new MeshingParameters();
        public static MeshingParameters FastRenderMesh => new MeshingParameters();
        public static MeshingParameters QualityRenderMesh => new MeshingParameters();
        public double MinimumEdgeLength { get; set; }
        public double MaximumEdgeLength { get; set; }
        public bool SimplePlanes { get; set; }
    }

    /// <summary>A planar face: its outer loop of corners, in order.</summary>
    public partial class BrepFace
    {
        public List<Point3d> Loop { get; } = new List<Point3d>();
        public int FaceIndex { get; internal set; }
        public Vector3d NormalAt()
        {
            var n = new Vector3d();
            for (int i = 0; i < Loop.Count; i++) { var a = Loop[i]; var b = Loop[(i + 1) % Loop.Count]; n += new Vector3d((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y)); }
            n.Unitize(); return n;
        }
        public double Area()
        {
            var n = new Vector3d(); var o = Loop[0];
            for (int i = 1; i + 1 < Loop.Count; i++) n += Vector3d.CrossProduct(Loop[i] - o, Loop[i + 1] - o);
            return n.Length / 2;
        }
    }

    public partial class Brep : GeometryBase
    {
        public BrepFaceList Faces { get; } = new BrepFaceList();

        public override bool IsValid => Faces.Count > 0;
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Faces.SelectMany(f => f.Loop));
        public override bool Transform(Transform xf)
        {
            foreach (var f in Faces) for (int i = 0; i < f.Loop.Count; i++) f.Loop[i] = xf * f.Loop[i];
            return true;
        }
        public override GeometryBase Duplicate() => DuplicateBrep();
        public Brep DuplicateBrep()
        {
            var b = new Brep();
            foreach (var f in Faces) b.AddFace(f.Loop);
            return b;
        }
        public void AddFace(IEnumerable<Point3d> loop)
        {
            var f = new BrepFace { FaceIndex = Faces.Count }; f.Loop.AddRange(loop); Faces.Add(f);
        }
        public static Brep CreateFromBox(Box box)
        {
            var m = Mesh.CreateFromBox(box, 1, 1, 1); return CreateFromMesh(m, false);
        }
        public static Brep CreateFromBox(BoundingBox box) => CreateFromBox(new Box(box));
        /// <summary>One planar face a mesh face.</summary>
        public static Brep CreateFromMesh(Mesh mesh, bool trimmedTriangles)
        {
            var b = new Brep();
            foreach (var f in mesh.Faces)
                b.AddFace((f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C }).Select(i => new Point3d(mesh.Vertices[i])));
            return b;
        }
        public double GetArea() => Faces.Sum(f => f.Area());
        public override string ToString() => $"Brep ({Faces.Count} faces)";
    }

    public abstract partial class Curve : GeometryBase
    {
        public abstract Point3d PointAtStart { get; }
        public abstract Point3d PointAtEnd { get; }
        public virtual bool IsClosed => PointAtStart.DistanceTo(PointAtEnd) < 1e-9;
        public abstract Point3d[] ControlPoints();
        public double GetLength() { var p = ControlPoints(); double l = 0; for (int i = 1; i < p.Length; i++) l += p[i].DistanceTo(p[i - 1]); return l; }
        /// <summary>
        /// Always succeeds by taking the control points as the polyline, whereas RhinoCommon
        /// returns false for a curve that is not a polyline, such as a smooth curve of degree above
        /// one.
        /// </summary>
        public bool TryGetPolyline(out Polyline polyline) { polyline = new Polyline(ControlPoints()); return true; }
    }

    public partial class Polyline : List<Point3d>
    {
        public Polyline() { }
        public Polyline(IEnumerable<Point3d> points) : base(points) { }
        public bool IsClosed => Count > 2 && this[0].DistanceTo(this[Count - 1]) < 1e-9;
        public PolylineCurve ToPolylineCurve() => new PolylineCurve(this);
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(this);
    }

    public partial class PolylineCurve : Curve
    {
        public List<Point3d> Points { get; }
        public PolylineCurve(IEnumerable<Point3d> points) { Points = points.ToList(); }
        public override Point3d PointAtStart => Points[0];
        public override Point3d PointAtEnd => Points[Points.Count - 1];
        public override Point3d[] ControlPoints() => Points.ToArray();
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Points);
        public override bool Transform(Transform xf) { for (int i = 0; i < Points.Count; i++) Points[i] = xf * Points[i]; return true; }
        public override GeometryBase Duplicate() => new PolylineCurve(Points);
        public override string ToString() => $"Polyline Curve ({Points.Count} points)";
    }

    public partial class LineCurve : PolylineCurve
    {
        public LineCurve(Line line) : base(new[] { line.From, line.To }) { }
        public LineCurve(Point3d a, Point3d b) : base(new[] { a, b }) { }
        public Line Line => new Line(PointAtStart, PointAtEnd);
        public override string ToString() => $"Line Curve ({PointAtStart} - {PointAtEnd})";
    }
}
