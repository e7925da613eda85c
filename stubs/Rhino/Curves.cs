// Stand-in for RhinoCommon's curve queries and small geometry types (Rhino.Geometry): degree-1
// NURBS curves (straight spans between control points), point containment in a closed curve,
// area centroids, spheres, point objects and bounding-box overlap; plain math.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public enum PointContainment { Unset, Inside, Outside, Coincident }

    public abstract partial class GeometryBase : IDisposable
    {
        public void Dispose() { }
    }

    public partial struct BoundingBox
    {
        /// <summary>The overlap of two boxes; not valid when they do not overlap.</summary>
        public static BoundingBox Intersection(BoundingBox a, BoundingBox b)
        {
            if (!a.IsValid || !b.IsValid) return Empty;
            var r = new BoundingBox(Math.Max(a.Min.X, b.Min.X), Math.Max(a.Min.Y, b.Min.Y), Math.Max(a.Min.Z, b.Min.Z), Math.Min(a.Max.X, b.Max.X), Math.Min(a.Max.Y, b.Max.Y), Math.Min(a.Max.Z, b.Max.Z));
            return r.IsValid ? r : Empty;
        }
    }

    public partial struct Sphere
    {
        public Sphere(Point3d center, double radius) { Center = center; Radius = radius; }
        public Point3d Center { get; set; }
        public double Radius { get; set; }
    }

    public partial class Point : GeometryBase
    {
        public Point(Point3d location) { Location = location; }
        public Point3d Location { get; set; }
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Location, Location);
        public override bool Transform(Transform xf) { Location = xf * Location; return true; }
    }

    /// <summary>A degree-1 NURBS curve: straight spans between its control points.</summary>
    public partial class NurbsCurve : PolylineCurve
    {
        public NurbsCurve(IEnumerable<Point3d> points) : base(points) { }
        public NurbsCurve(NurbsCurve other) : base(other.Points) { }
        public override GeometryBase Duplicate() => new NurbsCurve(this);
        public override string ToString() => $"NURBS Curve ({Points.Count} points)";
    }

    public abstract partial class Curve
    {
        /// <summary>Where the point lies against this closed curve, both projected to the plane; Coincident within tolerance.</summary>
        public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance)
        {
            if (!IsClosed) return PointContainment.Unset;
            var uv = ControlPoints().Select(p => { plane.ClosestParameter(p, out var u, out var v); return (u, v); }).ToArray();
            plane.ClosestParameter(testPoint, out var x, out var y); bool inside = false;
            for (int i = 0, j = uv.Length - 1; i < uv.Length; j = i++)
            {
                var (xi, yi) = uv[i]; var (xj, yj) = uv[j];
                double dx = xj - xi, dy = yj - yi, l2 = dx * dx + dy * dy;
                double t = l2 > 0 ? Math.Max(0, Math.Min(1, ((x - xi) * dx + (y - yi) * dy) / l2)) : 0;
                if (Math.Sqrt(Math.Pow(xi + t * dx - x, 2) + Math.Pow(yi + t * dy - y, 2)) <= tolerance) return PointContainment.Coincident;
                if ((yi > y) != (yj > y) && x < xi + (y - yi) * dx / dy) inside = !inside;
            }
            return inside ? PointContainment.Inside : PointContainment.Outside;
        }

        /// <summary>The control points as a polyline, spans longer than maximumLength divided evenly.</summary>
        public PolylineCurve ToPolyline(double tolerance, double angleTolerance, double minimumLength, double maximumLength)
        {
            var p = ControlPoints(); var r = new List<Point3d> { p[0] };
            for (int i = 1; i < p.Length; i++)
            {
                int n = maximumLength > 0 ? Math.Max(1, (int)Math.Ceiling(p[i - 1].DistanceTo(p[i]) / maximumLength)) : 1;
                for (int k = 1; k <= n; k++) r.Add(p[i - 1] + (p[i] - p[i - 1]) * ((double)k / n));
            }
            return new PolylineCurve(r);
        }
    }

    public partial struct Vector3f
    {
        public bool Unitize() { var v = (Vector3d)this; if (!v.Unitize()) return false; this = (Vector3f)v; return true; }
    }

    public partial class Polyline
    {
        public BoundingBox BoundingBox => new BoundingBox(this);
        /// <summary>The index of the point nearest to testPoint.</summary>
        public int ClosestIndex(Point3d testPoint)
        {
            int best = 0;
            for (int i = 1; i < Count; i++) if (this[i].DistanceTo(testPoint) < this[best].DistanceTo(testPoint)) best = i;
            return best;
        }
    }

    public partial class PolylineCurve
    {
        public Polyline ToPolyline() => new Polyline(Points);
    }

    public partial class AreaMassProperties
    {
        public double Area { get; private set; }
        public Point3d Centroid { get; private set; }

        /// <summary>Area and centroid of the region a closed planar curve bounds; null for an open curve.</summary>
        public static AreaMassProperties Compute(Curve closedPlanarCurve)
        {
            if (closedPlanarCurve == null || !closedPlanarCurve.IsClosed) return null;
            var p = closedPlanarCurve.ControlPoints(); var n = new Vector3d();
            for (int i = 1; i + 1 < p.Length; i++) n += Vector3d.CrossProduct(p[i] - p[0], p[i + 1] - p[0]);
            n.Unitize(); double area = 0; var c = new Vector3d();
            for (int i = 1; i + 1 < p.Length; i++)
            {
                double a = Vector3d.CrossProduct(p[i] - p[0], p[i + 1] - p[0]) * n / 2;
                area += a; c += new Vector3d(p[0] + p[i] + p[i + 1]) * (a / 3);
            }
            return new AreaMassProperties { Area = Math.Abs(area), Centroid = area != 0 ? new Point3d(c / area) : p[0] };
        }
    }
}
