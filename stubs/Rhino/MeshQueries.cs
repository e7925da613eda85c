// Stand-in for RhinoCommon's mesh queries and edits (Rhino.Geometry.Mesh and its lists): topology
// (vertices at one location are one topology vertex), pieces, naked edges, closest point, face
// extraction and conversion; plain math on the vertex and face lists.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Rhino.FileIO;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public partial class Mesh
    {
        public Mesh() { Vertices.Owner = this; Faces.Owner = this; FaceNormals.Owner = this; }

        public MeshTopologyEdgeList TopologyEdges => new MeshTopologyEdgeList(this);
        public MeshNgonList Ngons { get; } = new MeshNgonList();

        internal static int[] Corners(MeshFace f) => f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };

        /// <summary>Topology vertex of each vertex: vertices at the same location share one.</summary>
        internal int[] TopologyVertexMap()
        {
            var ids = new Dictionary<(float, float, float), int>(); var map = new int[Vertices.Count];
            for (int i = 0; i < map.Length; i++)
            {
                var p = Vertices[i]; var k = (p.X, p.Y, p.Z);
                if (!ids.TryGetValue(k, out var id)) ids[k] = id = ids.Count;
                map[i] = id;
            }
            return map;
        }

        /// <summary>Each topology edge (lower, higher topology vertex) with its faces, in the order first met.</summary>
        internal List<KeyValuePair<(int, int), List<int>>> EdgeFaces(int[] topo)
        {
            var edges = new Dictionary<(int, int), List<int>>(); var order = new List<(int, int)>();
            for (int fi = 0; fi < Faces.Count; fi++)
            {
                var c = Corners(Faces[fi]);
                for (int k = 0; k < c.Length; k++)
                {
                    int a = topo[c[k]], b = topo[c[(k + 1) % c.Length]];
                    if (a == b) continue;
                    var key = (Math.Min(a, b), Math.Max(a, b));
                    if (!edges.TryGetValue(key, out var l)) { edges[key] = l = new List<int>(); order.Add(key); }
                    if (!l.Contains(fi)) l.Add(fi);
                }
            }
            return order.Select(k => new KeyValuePair<(int, int), List<int>>(k, edges[k])).ToList();
        }

        /// <summary>Closed when the mesh has faces and no edge is used by a single face.</summary>
        public bool IsClosed => Faces.Count > 0 && EdgeFaces(TopologyVertexMap()).All(e => e.Value.Count != 1);

        /// <summary>The edges used by one face, joined into polylines in face order; null when there are none.</summary>
        public Polyline[] GetNakedEdges()
        {
            var topo = TopologyVertexMap(); var naked = new HashSet<(int, int)>(EdgeFaces(topo).Where(e => e.Value.Count == 1).Select(e => e.Key));
            if (naked.Count == 0) return null;
            var next = new Dictionary<int, List<(int to, Point3d p, Point3d q)>>(); var hasIn = new HashSet<int>();
            foreach (var f in Faces)
            {
                var c = Corners(f);
                for (int k = 0; k < c.Length; k++)
                {
                    int a = topo[c[k]], b = topo[c[(k + 1) % c.Length]];
                    if (a == b || !naked.Contains((Math.Min(a, b), Math.Max(a, b)))) continue;
                    if (!next.TryGetValue(a, out var l)) next[a] = l = new List<(int, Point3d, Point3d)>();
                    l.Add((b, Vertices[c[k]], Vertices[c[(k + 1) % c.Length]])); hasIn.Add(b);
                }
            }
            var result = new List<Polyline>();
            var starts = next.Keys.Where(v => !hasIn.Contains(v)).Concat(next.Keys).ToList();
            foreach (var s in starts)
            {
                if (!next.TryGetValue(s, out var l0) || l0.Count == 0) continue;
                var pl = new Polyline { l0[0].p }; int cur = s;
                while (next.TryGetValue(cur, out var l) && l.Count > 0)
                {
                    var e = l[0]; l.RemoveAt(0); pl.Add(e.q); cur = e.to;
                    if (cur == s) break;
                }
                result.Add(pl);
            }
            return result.ToArray();
        }

        /// <summary>The pieces whose faces are connected through shared topology vertices.</summary>
        public Mesh[] SplitDisjointPieces()
        {
            var topo = TopologyVertexMap(); var parent = Enumerable.Range(0, topo.Length == 0 ? 0 : topo.Max() + 1).ToArray();
            int Find(int x) { while (parent[x] != x) x = parent[x] = parent[parent[x]]; return x; }
            foreach (var f in Faces) { var c = Corners(f); foreach (var v in c) parent[Find(topo[v])] = Find(topo[c[0]]); }
            var pieces = new Dictionary<int, Mesh>(); var order = new List<Mesh>();
            foreach (var f in Faces)
            {
                int root = Find(topo[f.A]);
                if (!pieces.TryGetValue(root, out var m)) { pieces[root] = m = new Mesh(); m.Vertices.Items.AddRange(Vertices.Items); order.Add(m); }
                m.Faces.AddFace(f);
            }
            foreach (var m in order) m.Compact();
            return order.ToArray();
        }

        /// <summary>Closest point on the faces (quads as two triangles).</summary>
        public Point3d ClosestPoint(Point3d p)
        {
            var best = Point3d.Unset; double bd = double.MaxValue;
            foreach (var t in Triangles())
            {
                var q = ClosestOnTriangle(p, t.a, t.b, t.c); var d = q.DistanceToSquared(p);
                if (d < bd) { bd = d; best = q; }
            }
            return best;
        }

        internal IEnumerable<(Point3d a, Point3d b, Point3d c, int face)> Triangles()
        {
            for (int i = 0; i < Faces.Count; i++)
            {
                var f = Faces[i];
                yield return (Vertices[f.A], Vertices[f.B], Vertices[f.C], i);
                if (f.IsQuad) yield return (Vertices[f.A], Vertices[f.C], Vertices[f.D], i);
            }
        }

        static Point3d ClosestOnTriangle(Point3d p, Point3d a, Point3d b, Point3d c)
        {
            Vector3d ab = b - a, ac = c - a, ap = p - a;
            double d1 = ab * ap, d2 = ac * ap; if (d1 <= 0 && d2 <= 0) return a;
            var bp = p - b; double d3 = ab * bp, d4 = ac * bp; if (d3 >= 0 && d4 <= d3) return b;
            double vc = d1 * d4 - d3 * d2; if (vc <= 0 && d1 >= 0 && d3 <= 0) return a + ab * (d1 / (d1 - d3));
            var cp = p - c; double d5 = ab * cp, d6 = ac * cp; if (d6 >= 0 && d5 <= d6) return c;
            double vb = d5 * d2 - d1 * d6; if (vb <= 0 && d2 >= 0 && d6 <= 0) return a + ac * (d2 / (d2 - d6));
            double va = d3 * d6 - d5 * d4; if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            double den = 1 / (va + vb + vc); return a + ab * (vb * den) + ac * (vc * den);
        }

        /// <summary>Inside by the parity of crossings of a ray; a point within tolerance of the faces is inside unless strictlyIn.</summary>
        public bool IsPointInside(Point3d point, double tolerance, bool strictlyIn)
        {
            if (ClosestPoint(point).DistanceTo(point) <= tolerance) return !strictlyIn;
            var dir = new Vector3d(0.5773, 0.5774, 0.5775); int n = 0;
            foreach (var t in Triangles()) if (Intersect.Intersection.RayTriangle(point, dir, t.a, t.b, t.c, out var s) && s > 0) n++;
            return n % 2 == 1;
        }

        /// <summary>Merges vertices at one location (the angle is not used).</summary>
        public void Weld(double angleToleranceRadians) => Vertices.CombineIdentical(true, true);

        /// <summary>Coplanar faces are not merged into n-gons here: the faces stay as they are.</summary>
        public bool MergeAllCoplanarFaces(double tolerance) => false;

        /// <summary>Fills each closed naked loop with a fan of triangles.</summary>
        public bool FillHoles()
        {
            var loops = GetNakedEdges(); if (loops == null) return false;
            foreach (var l in loops.Where(l => l.IsClosed && l.Count > 3))
            {
                int o = Vertices.Count; for (int i = 0; i < l.Count - 1; i++) Vertices.Add(l[i]);
                for (int i = 1; i + 1 < l.Count - 1; i++) Faces.AddFace(o, o + i + 1, o + i);
            }
            Vertices.CombineIdentical(true, true);
            return true;
        }

        /// <summary>Collapses each face whose area is below lessThanArea and above greaterThanArea to its center; returns how many.</summary>
        public int CollapseFacesByArea(double lessThanArea, double greaterThanArea)
        {
            int n = 0;
            for (int i = 0; i < Faces.Count; i++)
            {
                var c = Corners(Faces[i]); double area = 0;
                for (int k = 1; k + 1 < c.Length; k++) area += Vector3d.CrossProduct(Vertices[c[k]] - (Point3d)Vertices[c[0]], Vertices[c[k + 1]] - (Point3d)Vertices[c[0]]).Length / 2;
                if (!(area < lessThanArea && area > greaterThanArea)) continue;
                var center = GetFaceCenter(i); foreach (var v in c) Vertices[v] = center; n++;
            }
            if (n == 0) return 0;
            Vertices.CombineIdentical(true, true);
            Faces.Items.RemoveAll(f => Corners(f).Distinct().Count() < 3);
            Compact();
            return n;
        }

        /// <summary>Splitting by other meshes is not done here: the mesh comes back whole.</summary>
        public Mesh[] Split(IEnumerable<Mesh> meshes, double tolerance, bool splitAtCoplanar, TextLog textLog, CancellationToken cancel, IProgress<double> progress) => new[] { DuplicateMesh() };
        /// <summary>
        /// As with the overload above, the cutting mesh is ignored here and a single copy comes
        /// back, whereas RhinoCommon splits this mesh where the other mesh crosses it.
        /// </summary>
        public Mesh[] Split(Mesh mesh) => new[] { DuplicateMesh() };

        /// <summary>Remeshing is not done here: a copy comes back.</summary>
        public Mesh QuadRemesh(QuadRemeshParameters parameters) => DuplicateMesh();

        public bool IsValidWithLog(out string log)
        {
            log = IsValid ? "" : Vertices.Count == 0 ? "Mesh has no vertices." : Faces.Count == 0 ? "Mesh has no faces." : "A face refers to a missing vertex.";
            return IsValid;
        }

        /// <summary>A cube whose faces are split into 2^subdivisions by 2^subdivisions quads, projected onto the sphere.</summary>
        public static Mesh CreateQuadSphere(Sphere sphere, int subdivisions)
        {
            var m = new Mesh(); int n = 1 << Math.Max(0, subdivisions);
            var axes = new[] { Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis };
            foreach (var d in axes) foreach (var s in new[] { 1, -1 })
            {
                var z = d * s; var u = axes[(Array.IndexOf(axes, d) + 1) % 3]; var v = Vector3d.CrossProduct(z, u);
                int o = m.Vertices.Count;
                for (int j = 0; j <= n; j++) for (int i = 0; i <= n; i++)
                {
                    var p = z + u * (2.0 * i / n - 1) + v * (2.0 * j / n - 1); p.Unitize();
                    m.Vertices.Add(sphere.Center + p * sphere.Radius);
                }
                for (int j = 0; j < n; j++) for (int i = 0; i < n; i++)
                {
                    int a = o + j * (n + 1) + i; m.Faces.AddFace(a, a + 1, a + n + 2, a + n + 1);
                }
            }
            m.Vertices.CombineIdentical(true, true);
            return m;
        }
    }

    public partial class MeshVertexList
    {
        internal Mesh Owner;
        public int Capacity { get => Items.Capacity; set => Items.Capacity = value; }

        /// <summary>Removes the vertices no face uses; returns how many.</summary>
        public int CullUnused() { int before = Count; Owner.Compact(); return before - Count; }

        /// <summary>Merges vertices at the same location and renumbers the faces.</summary>
        public bool CombineIdentical(bool ignoreNormals, bool ignoreAdditional)
        {
            // ignoreNormals and ignoreAdditional are not read in this stub, so vertices merge on
            // location alone and the normals are cleared afterwards; RhinoCommon with
            // ignoreNormals false merges only vertices whose normals also match.
            var topo = Owner.TopologyVertexMap(); var first = new Dictionary<int, int>(); var map = new int[Count]; var kept = new List<Point3f>();
            for (int i = 0; i < Count; i++) { if (!first.TryGetValue(topo[i], out var j)) { first[topo[i]] = j = kept.Count; kept.Add(Items[i]); } map[i] = j; }
            bool changed = kept.Count < Count;
            Items.Clear(); Items.AddRange(kept);
            for (int i = 0; i < Owner.Faces.Count; i++) { var f = Owner.Faces[i]; Owner.Faces[i] = new MeshFace(map[f.A], map[f.B], map[f.C], map[f.D]); }
            Owner.Normals.Clear();
            return changed;
        }
    }

    public partial class MeshFaceList
    {
        internal Mesh Owner;
        public int Capacity { get => Items.Capacity; set => Items.Capacity = value; }
        public Point3d GetFaceCenter(int index) => Owner.GetFaceCenter(index);

        /// <summary>Removes the given faces from the mesh and returns them as a new mesh.</summary>
        public Mesh ExtractFaces(IEnumerable<int> faceIndices)
        {
            var set = new HashSet<int>(faceIndices); var m = new Mesh();
            m.Vertices.Items.AddRange(Owner.Vertices.Items);
            foreach (var i in set.OrderBy(i => i)) m.Faces.AddFace(Items[i]);
            DeleteFaces(set); m.Compact();
            return m;
        }

        /// <summary>Splits along the shorter diagonal each quad whose fourth corner is off the plane of the first three by more than planarTolerance.</summary>
        public int ConvertNonPlanarQuadsToTriangles(double planarTolerance, double angleToleranceRadians, int splitMethod)
        {
            var res = new List<MeshFace>(); int n = 0; var v = Owner.Vertices;
            foreach (var f in Items)
            {
                if (f.IsQuad)
                {
                    Point3d a = v[f.A], b = v[f.B], c = v[f.C], d = v[f.D];
                    var nrm = Vector3d.CrossProduct(b - a, c - a); nrm.Unitize();
                    // This stub never reads angleToleranceRadians or splitMethod and always takes
                    // the shorter diagonal, whereas RhinoCommon also uses the angle test and lets
                    // splitMethod decide how each quad is divided.
                    if (planarTolerance != RhinoMath.UnsetValue && Math.Abs((d - a) * nrm) > planarTolerance)
                    {
                        n++;
                        if (a.DistanceTo(c) <= b.DistanceTo(d)) { res.Add(new MeshFace(f.A, f.B, f.C)); res.Add(new MeshFace(f.A, f.C, f.D)); }
                        else { res.Add(new MeshFace(f.A, f.B, f.D)); res.Add(new MeshFace(f.B, f.C, f.D)); }
                        continue;
                    }
                }
                res.Add(f);
            }
            Items.Clear(); Items.AddRange(res);
            return n;
        }

        /// <summary>Joins pairs of neighbouring triangles into quads where their normals differ by at most the angle and the
        /// shorter diagonal is at least minimumDiagonalLengthRatio of the longer.</summary>
        public bool ConvertTrianglesToQuads(double angleToleranceRadians, double minimumDiagonalLengthRatio)
        {
            var topo = Owner.TopologyVertexMap(); var used = new bool[Count]; var res = new List<MeshFace>(); var v = Owner.Vertices; bool any = false;
            var byEdge = Owner.EdgeFaces(topo).ToDictionary(e => e.Key, e => e.Value);
            for (int i = 0; i < Count; i++)
            {
                if (used[i]) continue; used[i] = true; var f = Items[i];
                if (f.IsTriangle)
                {
                    var c = new[] { f.A, f.B, f.C };
                    for (int k = 0; k < 3; k++)
                    {
                        int p = c[k], q = c[(k + 1) % 3], r = c[(k + 2) % 3];
                        var key = (Math.Min(topo[p], topo[q]), Math.Max(topo[p], topo[q]));
                        int j = byEdge[key].Count == 2 ? byEdge[key].Where(x => x != i && !used[x] && Items[x].IsTriangle).DefaultIfEmpty(-1).First() : -1;
                        if (j < 0) continue;
                        var g = Items[j]; int s = new[] { g.A, g.B, g.C }.First(x => topo[x] != topo[p] && topo[x] != topo[q]);
                        double d1 = v[r].DistanceTo(v[s]), d2 = v[p].DistanceTo(v[q]);
                        var nrm = Owner.FaceNormal(i);
                        bool convex = (Vector3d.CrossProduct(v[s] - (Point3d)v[r], v[p] - (Point3d)v[r]) * nrm) * (Vector3d.CrossProduct(v[s] - (Point3d)v[r], v[q] - (Point3d)v[r]) * nrm) < 0;
                        if (!convex || Vector3d.VectorAngle(nrm, Owner.FaceNormal(j)) > angleToleranceRadians || Math.Min(d1, d2) < minimumDiagonalLengthRatio * Math.Max(d1, d2)) continue;
                        f = new MeshFace(q, r, p, s); used[j] = true; any = true; break;
                    }
                }
                res.Add(f);
            }
            Items.Clear(); Items.AddRange(res);
            return any;
        }
    }

    public partial class MeshFaceNormalList
    {
        internal Mesh Owner;
        public bool ComputeFaceNormals()
        {
            Clear(); for (int i = 0; i < Owner.Faces.Count; i++) Add((Vector3f)Owner.FaceNormal(i));
            return true;
        }
    }

    /// <summary>No n-gons are made here, so the list stays empty.</summary>
    public partial class MeshNgonList : List<MeshNgon> { }

    public partial class MeshNgon
    {
        /// <summary>
        /// This stub always gives an empty array, unlike RhinoCommon, which returns the n-gon's
        /// boundary vertex indices.
        /// </summary>
        public uint[] BoundaryVertexIndexList() => new uint[0];
    }

    public partial class QuadRemeshParameters
    {
        public double TargetEdgeLength { get; set; }
        public int TargetQuadCount { get; set; }
    }
}

namespace Rhino.Geometry.Collections
{
    /// <summary>The mesh's edges between topology vertices, each with the faces that use it.</summary>
    public partial class MeshTopologyEdgeList
    {
        readonly Mesh _mesh; readonly List<KeyValuePair<(int, int), List<int>>> _edges; readonly Point3d[] _points;
        internal MeshTopologyEdgeList(Mesh mesh)
        {
            _mesh = mesh; var topo = mesh.TopologyVertexMap(); _edges = mesh.EdgeFaces(topo);
            _points = new Point3d[topo.Length == 0 ? 0 : topo.Max() + 1];
            for (int i = 0; i < topo.Length; i++) _points[topo[i]] = mesh.Vertices[i];
        }
        public int Count => _edges.Count;
        public int[] GetConnectedFaces(int topologyEdgeIndex) => _edges[topologyEdgeIndex].Value.ToArray();
        public Line EdgeLine(int topologyEdgeIndex) { var k = _edges[topologyEdgeIndex].Key; return new Line(_points[k.Item1], _points[k.Item2]); }
    }
}
