// Stand-in for RhinoCommon's basic geometry (Rhino.Geometry): plain, real math on points,
// vectors, intervals, planes, boxes, bounding boxes and transforms.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rhino.Geometry
{
    public partial struct Point3d : IEquatable<Point3d>
    {
        public double X, Y, Z;
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(Point3f p) : this(p.X, p.Y, p.Z) { }
        public Point3d(Vector3d v) : this(v.X, v.Y, v.Z) { }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
        /// <summary>
        /// Any index other than 0 or 1 reads or writes Z here. RhinoCommon's Point3d indexer throws
        /// IndexOutOfRangeException for an index outside 0 to 2.
        /// </summary>
        public double this[int i] { get => i == 0 ? X : i == 1 ? Y : Z; set { if (i == 0) X = value; else if (i == 1) Y = value; else Z = value; } }
        public double DistanceTo(Point3d o) => (this - o).Length;
        public double DistanceToSquared(Point3d o) => (this - o).SquareLength;
        public void Transform(Transform xf) { this = xf * this; }
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator +(Point3d p, Point3d q) => new Point3d(p.X + q.X, p.Y + q.Y, p.Z + q.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d p, Point3d q) => new Vector3d(p.X - q.X, p.Y - q.Y, p.Z - q.Z);
        public static Point3d operator *(Point3d p, double s) => new Point3d(p.X * s, p.Y * s, p.Z * s);
        public static Point3d operator *(double s, Point3d p) => p * s;
        public static Point3d operator /(Point3d p, double s) => new Point3d(p.X / s, p.Y / s, p.Z / s);
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public static implicit operator Point3d(Point3f p) => new Point3d(p);
        public static explicit operator Vector3d(Point3d p) => new Vector3d(p.X, p.Y, p.Z);
        public bool Equals(Point3d o) => this == o;
        public override bool Equals(object o) => o is Point3d p && this == p;
        public override int GetHashCode() => (X, Y, Z).GetHashCode();
        public bool EpsilonEquals(Point3d o, double eps) => Math.Abs(X - o.X) <= eps && Math.Abs(Y - o.Y) <= eps && Math.Abs(Z - o.Z) <= eps;
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
        public static Point3d[] CullDuplicates(IEnumerable<Point3d> points, double tolerance)
        {
            var kept = new List<Point3d>();
            foreach (var p in points) if (!kept.Any(k => k.DistanceTo(p) <= tolerance)) kept.Add(p);
            return kept.ToArray();
        }
    }

    public partial struct Point3f
    {
        public float X, Y, Z;
        public Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }
        public static implicit operator Point3f(Point3d p) => new Point3f((float)p.X, (float)p.Y, (float)p.Z);
        public double DistanceTo(Point3f o) => new Point3d(this).DistanceTo(new Point3d(o));
        public override string ToString() => new Point3d(this).ToString();
    }

    public partial struct Vector3f
    {
        public float X, Y, Z;
        public Vector3f(float x, float y, float z) { X = x; Y = y; Z = z; }
        public static implicit operator Vector3d(Vector3f v) => new Vector3d(v.X, v.Y, v.Z);
        public static explicit operator Vector3f(Vector3d v) => new Vector3f((float)v.X, (float)v.Y, (float)v.Z);
    }

    public partial struct Vector3d : IEquatable<Vector3d>
    {
        public double X, Y, Z;
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vector3d(Point3d p) : this(p.X, p.Y, p.Z) { }
        public Vector3d(Vector3f v) : this(v.X, v.Y, v.Z) { }
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public static Vector3d Unset => new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
        public double Length => Math.Sqrt(SquareLength);
        public double SquareLength => X * X + Y * Y + Z * Z;
        public bool IsZero => X == 0 && Y == 0 && Z == 0;
        public bool IsTiny(double tol = 1e-12) => Math.Abs(X) <= tol && Math.Abs(Y) <= tol && Math.Abs(Z) <= tol;
        /// <summary>
        /// As with Point3d, any index other than 0 or 1 maps to Z here instead of throwing as
        /// RhinoCommon does.
        /// </summary>
        public double this[int i] { get => i == 0 ? X : i == 1 ? Y : Z; set { if (i == 0) X = value; else if (i == 1) Y = value; else Z = value; } }
        public bool Unitize() { var l = Length; if (l <= 0) return false; X /= l; Y /= l; Z /= l; return true; }
        public void Reverse() { X = -X; Y = -Y; Z = -Z; }
        public void Transform(Transform xf) { this = xf * this; }
        public static Vector3d CrossProduct(Vector3d a, Vector3d b) => new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            double l = a.Length * b.Length; if (l <= 0) return RhinoMath.UnsetValue;
            return Math.Acos(Math.Max(-1, Math.Min(1, a * b / l)));
        }
        /// <summary>
        /// Here the result is unitized, and the return value is whether that succeeded.
        /// RhinoCommon's PerpendicularTo leaves its result not unitized, so lengths can differ from
        /// Rhino's.
        /// </summary>
        public bool PerpendicularTo(Vector3d v)
        {
            var c = Math.Abs(v.Z) < 0.9 ? CrossProduct(v, ZAxis) : CrossProduct(v, XAxis);
            this = c; return Unitize();
        }
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(Vector3d a, double s) => new Vector3d(a.X * s, a.Y * s, a.Z * s);
        public static Vector3d operator *(double s, Vector3d a) => a * s;
        public static Vector3d operator /(Vector3d a, double s) => new Vector3d(a.X / s, a.Y / s, a.Z / s);
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);
        public static explicit operator Point3d(Vector3d v) => new Point3d(v.X, v.Y, v.Z);
        public bool Equals(Vector3d o) => this == o;
        public override bool Equals(object o) => o is Vector3d v && this == v;
        public override int GetHashCode() => (X, Y, Z).GetHashCode();
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    public partial struct Interval
    {
        public double T0, T1;
        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }
        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
        public double Length => T1 - T0;
        public double Mid => 0.5 * (T0 + T1);
        public bool IsValid => RhinoMath.IsValidDouble(T0) && RhinoMath.IsValidDouble(T1);
        public bool IsIncreasing => T0 < T1;
        public bool IncludesParameter(double t) => t >= Min && t <= Max;
        public double ParameterAt(double n) => T0 + n * (T1 - T0);
        public double NormalizedParameterAt(double t) => (t - T0) / (T1 - T0);
        public static Interval Unset => new Interval(RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0} To {1}", T0, T1);
    }

    public partial struct Plane
    {
        public Point3d Origin;
        public Vector3d XAxis, YAxis, ZAxis;
        public Plane(Point3d origin, Vector3d x, Vector3d y)
        {
            Origin = origin; x.Unitize(); XAxis = x;
            var z = Vector3d.CrossProduct(x, y); z.Unitize(); ZAxis = z;
            YAxis = Vector3d.CrossProduct(z, x); YAxis.Unitize();
        }
        public Plane(Point3d origin, Vector3d normal)
        {
            Origin = origin; normal.Unitize(); ZAxis = normal;
            var x = new Vector3d(); x.PerpendicularTo(normal); XAxis = x;
            YAxis = Vector3d.CrossProduct(normal, x); YAxis.Unitize();
        }
        public static Plane WorldXY => new Plane { Origin = Point3d.Origin, XAxis = Vector3d.XAxis, YAxis = Vector3d.YAxis, ZAxis = Vector3d.ZAxis };
        public static Plane Unset => new Plane { Origin = Point3d.Unset, XAxis = Vector3d.Unset, YAxis = Vector3d.Unset, ZAxis = Vector3d.Unset };
        public Vector3d Normal => ZAxis;
        /// <summary>
        /// Only the origin and a non-zero, valid X axis are checked here. RhinoCommon's
        /// Plane.IsValid also requires the three axes to form a right-handed orthonormal frame, so
        /// a plane with a degenerate Y or Z axis still passes this test.
        /// </summary>
        public bool IsValid => Origin.IsValid && XAxis.IsValid && !XAxis.IsZero;
        public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;
        public Point3d PointAt(double u, double v, double w) => Origin + XAxis * u + YAxis * v + ZAxis * w;
        public bool ClosestParameter(Point3d p, out double u, out double v) { var d = p - Origin; u = d * XAxis; v = d * YAxis; return true; }
        public Point3d ClosestPoint(Point3d p) { ClosestParameter(p, out var u, out var v); return PointAt(u, v); }
        public double DistanceTo(Point3d p) => (p - Origin) * ZAxis;
        /// <summary>
        /// This returns void, while RhinoCommon's Plane.Transform returns bool. The plane is
        /// rebuilt through the three-argument constructor, so the transformed axes are unitized and
        /// re-orthogonalized.
        /// </summary>
        public void Transform(Transform xf) { var o = xf * Origin; var x = xf * (Origin + XAxis) - o; var y = xf * (Origin + YAxis) - o; this = new Plane(o, x, y); }
    }

    public partial struct BoundingBox
    {
        public Point3d Min, Max;
        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }
        public BoundingBox(double x0, double y0, double z0, double x1, double y1, double z1) : this(new Point3d(x0, y0, z0), new Point3d(x1, y1, z1)) { }
        public BoundingBox(IEnumerable<Point3d> points)
        {
            this = Empty;
            foreach (var p in points) Union(p);
        }
        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 1, 1), new Point3d(-1, -1, -1));
        public static BoundingBox Unset => new BoundingBox(Point3d.Unset, Point3d.Unset);
        public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public Point3d Center => (Min + Max) / 2;
        public Vector3d Diagonal => Max - Min;
        public double Volume => IsValid ? Diagonal.X * Diagonal.Y * Diagonal.Z : 0;
        public void Union(Point3d p)
        {
            if (!IsValid) { Min = p; Max = p; return; }
            Min = new Point3d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
            Max = new Point3d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
        }
        public void Union(BoundingBox b) { if (!b.IsValid) return; Union(b.Min); Union(b.Max); }
        public static BoundingBox Union(BoundingBox a, BoundingBox b) { a.Union(b); return a; }
        public bool Contains(Point3d p) => Contains(p, false);
        public bool Contains(Point3d p, bool strict) => strict
            ? p.X > Min.X && p.X < Max.X && p.Y > Min.Y && p.Y < Max.Y && p.Z > Min.Z && p.Z < Max.Z
            : p.X >= Min.X && p.X <= Max.X && p.Y >= Min.Y && p.Y <= Max.Y && p.Z >= Min.Z && p.Z <= Max.Z;
        public bool Inflate(double d) { Min -= new Vector3d(d, d, d); Max += new Vector3d(d, d, d); return true; }
        public bool Inflate(double x, double y, double z) { Min -= new Vector3d(x, y, z); Max += new Vector3d(x, y, z); return true; }
        public Point3d[] GetCorners() => new[]
        {
            new Point3d(Min.X, Min.Y, Min.Z), new Point3d(Max.X, Min.Y, Min.Z), new Point3d(Max.X, Max.Y, Min.Z), new Point3d(Min.X, Max.Y, Min.Z),
            new Point3d(Min.X, Min.Y, Max.Z), new Point3d(Max.X, Min.Y, Max.Z), new Point3d(Max.X, Max.Y, Max.Z), new Point3d(Min.X, Max.Y, Max.Z),
        };
        public Point3d ClosestPoint(Point3d p) => new Point3d(Math.Max(Min.X, Math.Min(Max.X, p.X)), Math.Max(Min.Y, Math.Min(Max.Y, p.Y)), Math.Max(Min.Z, Math.Min(Max.Z, p.Z)));
        public override string ToString() => $"{Min} - {Max}";
    }

    public partial struct Box
    {
        public Plane Plane;
        public Interval X, Y, Z;
        public Box(Plane plane, Interval x, Interval y, Interval z) { Plane = plane; X = x; Y = y; Z = z; }
        public Box(BoundingBox b) : this(Plane.WorldXY, new Interval(b.Min.X, b.Max.X), new Interval(b.Min.Y, b.Max.Y), new Interval(b.Min.Z, b.Max.Z)) { }
        public Box(Plane plane, BoundingBox b) : this(plane, new Interval(b.Min.X, b.Max.X), new Interval(b.Min.Y, b.Max.Y), new Interval(b.Min.Z, b.Max.Z)) { }
        public static Box Empty => new Box(Plane.WorldXY, new Interval(0, 0), new Interval(0, 0), new Interval(0, 0));
        public static Box Unset => new Box(Plane.Unset, Interval.Unset, Interval.Unset, Interval.Unset);
        /// <summary>Valid when the plane is valid and every side has a positive length.</summary>
        public bool IsValid => Plane.IsValid && X.IsValid && Y.IsValid && Z.IsValid && X.Max > X.Min && Y.Max > Y.Min && Z.Max > Z.Min;
        public Point3d Center => PointAt(0.5, 0.5, 0.5);
        public double Volume => X.Length * Y.Length * Z.Length;
        public Point3d PointAt(double x, double y, double z) => Plane.PointAt(X.ParameterAt(x), Y.ParameterAt(y), Z.ParameterAt(z));
        public Point3d[] GetCorners()
        {
            var c = new Point3d[8]; int i = 0;
            foreach (var z in new[] { Z.Min, Z.Max })
            {
                c[i++] = Plane.PointAt(X.Min, Y.Min, z); c[i++] = Plane.PointAt(X.Max, Y.Min, z);
                c[i++] = Plane.PointAt(X.Max, Y.Max, z); c[i++] = Plane.PointAt(X.Min, Y.Max, z);
            }
            return c;
        }
        public BoundingBox BoundingBox => new BoundingBox(GetCorners());
        public bool Contains(Point3d p) { Plane.ClosestParameter(p, out var u, out var v); var w = Plane.DistanceTo(p); return X.IncludesParameter(u) && Y.IncludesParameter(v) && Z.IncludesParameter(w); }
        /// <summary>
        /// Only the plane moves, and the X, Y and Z intervals stay as they were. Take Scale(Origin,
        /// 2) on a box whose plane origin is (1,0,0) with X from 0 to 1: it gives origin (2,0,0), X
        /// still 0 to 1 and unit axes, so the box keeps its size. RhinoCommon's Box.Transform
        /// scales the box.
        /// </summary>
        public bool Transform(Transform xf) { Plane.Transform(xf); return true; }
        public Brep ToBrep() => Brep.CreateFromBox(this);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Box ({0}) {1},{2},{3} to {4},{5},{6}", Plane.Origin, X.Min, Y.Min, Z.Min, X.Max, Y.Max, Z.Max);
    }

    public partial struct Transform
    {
        /// <summary>
        /// A Transform whose M is null, as in default(Transform), acts as the identity in the
        /// indexer and in every product below. RhinoCommon's default Transform is all zeros, not
        /// the identity.
        /// </summary>
        public double[,] M;
        public static Transform Identity { get { var t = new Transform { M = new double[4, 4] }; for (int i = 0; i < 4; i++) t.M[i, i] = 1; return t; } }
        /// <summary>
        /// Writing one entry of a transform with a null M first fills M with the identity, so the
        /// other entries keep their identity values.
        /// </summary>
        public double this[int r, int c] { get => (M ?? Identity.M)[r, c]; set { M ??= Identity.M; M[r, c] = value; } }
        public static Transform Translation(Vector3d v) { var t = Identity; t.M[0, 3] = v.X; t.M[1, 3] = v.Y; t.M[2, 3] = v.Z; return t; }
        public static Transform Translation(double x, double y, double z) => Translation(new Vector3d(x, y, z));
        public static Transform Scale(Point3d anchor, double s)
        {
            var t = Identity; for (int i = 0; i < 3; i++) { t.M[i, i] = s; t.M[i, 3] = (1 - s) * anchor[i]; }
            return t;
        }
        public static Transform Rotation(double angle, Vector3d axis, Point3d center)
        {
            axis.Unitize(); double c = Math.Cos(angle), s = Math.Sin(angle), k = 1 - c, x = axis.X, y = axis.Y, z = axis.Z;
            var t = Identity;
            t.M[0, 0] = c + x * x * k; t.M[0, 1] = x * y * k - z * s; t.M[0, 2] = x * z * k + y * s;
            t.M[1, 0] = y * x * k + z * s; t.M[1, 1] = c + y * y * k; t.M[1, 2] = y * z * k - x * s;
            t.M[2, 0] = z * x * k - y * s; t.M[2, 1] = z * y * k + x * s; t.M[2, 2] = c + z * z * k;
            for (int i = 0; i < 3; i++) t.M[i, 3] = center[i] - (t.M[i, 0] * center.X + t.M[i, 1] * center.Y + t.M[i, 2] * center.Z);
            return t;
        }
        public static Point3d operator *(Transform t, Point3d p)
        {
            var m = t.M ?? Identity.M;
            return new Point3d(m[0, 0] * p.X + m[0, 1] * p.Y + m[0, 2] * p.Z + m[0, 3], m[1, 0] * p.X + m[1, 1] * p.Y + m[1, 2] * p.Z + m[1, 3], m[2, 0] * p.X + m[2, 1] * p.Y + m[2, 2] * p.Z + m[2, 3]);
        }
        public static Vector3d operator *(Transform t, Vector3d v)
        {
            var m = t.M ?? Identity.M;
            return new Vector3d(m[0, 0] * v.X + m[0, 1] * v.Y + m[0, 2] * v.Z, m[1, 0] * v.X + m[1, 1] * v.Y + m[1, 2] * v.Z, m[2, 0] * v.X + m[2, 1] * v.Y + m[2, 2] * v.Z);
        }
        public static Transform operator *(Transform a, Transform b)
        {
            var r = new Transform { M = new double[4, 4] }; var ma = a.M ?? Identity.M; var mb = b.M ?? Identity.M;
            for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) for (int k = 0; k < 4; k++) r.M[i, j] += ma[i, k] * mb[k, j];
            return r;
        }
    }

    public partial struct Line
    {
        public Point3d From, To;
        public Line(Point3d from, Point3d to) { From = from; To = to; }
        public double Length => From.DistanceTo(To);
        public Vector3d Direction => To - From;
        public Point3d PointAt(double t) => From + (To - From) * t;
        public bool IsValid => From.IsValid && To.IsValid && From != To;
        public override string ToString() => $"Line ({From} - {To})";
    }

    public partial struct Ray3d
    {
        public Ray3d(Point3d position, Vector3d direction) { Position = position; Direction = direction; }
        public Point3d Position { get; }
        public Vector3d Direction { get; }
    }
}

namespace Rhino
{
    public static partial class RhinoMath
    {
        public const double UnsetValue = -1.23432101234321E+308;
        public const double ZeroTolerance = 2.3283064365386963e-10;
        public const double SqrtEpsilon = 1.490116119385000000e-8;
        public static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
        public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
        public static double ToDegrees(double radians) => radians * 180.0 / Math.PI;
        public static double Clamp(double v, double lo, double hi) => v < lo ? lo : v > hi ? hi : v;
        public static int Clamp(int v, int lo, int hi) => v < lo ? lo : v > hi ? hi : v;
    }
}
