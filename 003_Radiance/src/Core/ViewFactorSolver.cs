using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MetaFOAM;

namespace Radiance.Core
{
    /// <summary>
    /// View factors from each probe, taken as a small sphere, to each polygon: the polygon's solid
    /// angle seen from the probe over 4π. A polygon whose centre the probe cannot see is left out.
    /// </summary>
    public class ViewFactorSolver
    {
        private readonly IReadOnlyList<RadProbe> _probes;
        private readonly IReadOnlyList<RadPolygon> _polys;

        public ViewFactorSolver(IReadOnlyList<RadProbe> probes, IReadOnlyList<RadPolygon> polys)
        {
            _probes = probes;
            _polys = polys;
        }

        /// <summary>
        /// Fills each probe's <see cref="RadProbe.ViewFactors"/> (one per polygon) and each polygon's
        /// <see cref="RadPolygon.ViewFactorSum"/>. Where the factors add up to more than 1 (coarse
        /// patches overlapping in view) they are scaled back to 1.
        /// </summary>
        public void BuildVFToProbes(IOcclusionTester tester)
        {
            Parallel.For(0, _probes.Count, i =>
            {
                var p = _probes[i].Point;
                var vf = new double[_polys.Count];
                double sum = 0;
                for (int j = 0; j < _polys.Count; j++)
                {
                    double f = SolidAngle(p, _polys[j].Vertices) / (4 * Math.PI);
                    if (f <= 0 || !Visible(tester, p, _polys[j].Centroid)) continue;
                    vf[j] = f;
                    sum += f;
                }
                if (sum > 1)
                    for (int j = 0; j < vf.Length; j++) vf[j] /= sum;
                _probes[i].ViewFactors = vf;
            });
            for (int j = 0; j < _polys.Count; j++)
            {
                double s = 0;
                foreach (var probe in _probes) s += probe.ViewFactors[j];
                _polys[j].ViewFactorSum = s;
            }
        }

        /// <summary>Sums each probe's view factors by surface type.</summary>
        public void BuildVFToProbesByMaterial()
        {
            foreach (var probe in _probes)
            {
                var byType = new Dictionary<RadiationSurfaceType, double>();
                for (int j = 0; j < _polys.Count; j++)
                {
                    byType.TryGetValue(_polys[j].Type, out double s);
                    byType[_polys[j].Type] = s + probe.ViewFactors[j];
                }
                probe.ViewFactorsByType = byType;
            }
        }

        /// <summary>
        /// The tester counts a hit at a segment's ends and every target lies in the obstacle mesh,
        /// so the segment is stopped a little short of both the probe and the polygon.
        /// </summary>
        private static bool Visible(IOcclusionTester tester, Vec3 from, Vec3 to)
        {
            Vec3 d = to - from;
            double len = d.Length;
            if (len <= 0) return true;
            Vec3 margin = d * (1e-3 + 1e-4 / len);
            return !tester.Occluded(from + margin, to - margin);
        }

        /// <summary>Solid angle of a planar polygon seen from p, summed over a fan of triangles.</summary>
        internal static double SolidAngle(Vec3 p, Vec3[] v)
        {
            double omega = 0;
            for (int k = 1; k + 1 < v.Length; k++)
                omega += TriangleSolidAngle(v[0] - p, v[k] - p, v[k + 1] - p);
            return Math.Abs(omega);
        }

        /// <summary>Van Oosterom and Strackee's closed form for a triangle seen from the origin.</summary>
        private static double TriangleSolidAngle(Vec3 a, Vec3 b, Vec3 c)
        {
            double la = a.Length, lb = b.Length, lc = c.Length;
            double num = Vec3.Dot(a, Vec3.Cross(b, c));
            double den = la * lb * lc + Vec3.Dot(a, b) * lc + Vec3.Dot(a, c) * lb + Vec3.Dot(b, c) * la;
            return 2 * Math.Atan2(num, den);
        }
    }
}
