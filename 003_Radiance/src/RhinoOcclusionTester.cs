/*
 * Answers line-of-sight queries against one obstacle mesh using Rhino's intersection routines.
 * With a null or faceless mesh, every query reports no hit.
 */
using Vec3 = MetaFOAM.Vec3;
using Rhino.Geometry;

namespace Radiance
{
    /// <summary>
    /// Rhino.Geometry-backed line-of-sight tester.
    /// </summary>
    public sealed class RhinoOcclusionTester : IOcclusionTester
    {
        private readonly Mesh _obstacle;
        private readonly bool _hasGeometry;

        public RhinoOcclusionTester(Mesh obstacle)
        {
            _obstacle    = obstacle;
            // The flag is checked once here, so faces added to the mesh later do not change it.
            _hasGeometry = obstacle != null && obstacle.Faces.Count > 0;
        }

        public bool Occluded(Vec3 from, Vec3 to)
        {
            if (!_hasGeometry) return false;
            Line seg = new Line(
                new Rhino.Geometry.Point3d(from.X, from.Y, from.Z),
                new Rhino.Geometry.Point3d(to.X,   to.Y,   to.Z));
            Rhino.Geometry.Point3d[] hits = Rhino.Geometry.Intersect.Intersection.MeshLine(
                _obstacle, seg, out int[] _);
            // Any intersection point along the finite segment counts as occlusion.
            return hits != null && hits.Length > 0;
        }

        public bool HitsAlongRay(Vec3 origin, Vec3 direction)
        {
            if (!_hasGeometry) return false;
            Rhino.Geometry.Ray3d ray = new Rhino.Geometry.Ray3d(
                new Rhino.Geometry.Point3d(origin.X, origin.Y, origin.Z),
                new Rhino.Geometry.Vector3d(direction.X, direction.Y, direction.Z));
            double t = Rhino.Geometry.Intersect.Intersection.MeshRay(_obstacle, ray);
            // MeshRay returns a negative parameter when the ray misses, so any non-negative value
            // counts as a hit.
            return t >= 0.0;
        }
    }
}
