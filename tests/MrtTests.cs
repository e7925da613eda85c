/*
 * Checks the radiant-exchange chain on simple geometry. Flat horizontal quads and upward-facing
 * unit probes go into ViewFactorSolver, and its view factors are compared with what the geometry
 * allows. The same factors then feed MrtSolver, whose steps run in a fixed order in one test: view
 * factors, grouping by type, direct shortwave, longwave, then the total. A nested occluder answers
 * each blocking query by intersecting the fan triangles of every polygon. The last test checks the
 * annual-illuminance reader on a missing file and on a file with a matrix header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MetaFOAM;
using Radiance;
using Radiance.Core;
using Xunit;

namespace Tests
{
    public class MrtTests
    {
        /// <summary>Blocks a segment or ray touching any of the polygons, its end points included.</summary>
        class PolygonOccluder : IOcclusionTester
        {
            readonly List<RadPolygon> _polys;
            public PolygonOccluder(List<RadPolygon> polys) => _polys = polys;
            /// <summary>
            /// The direction b - a is not normalized, so t = 1 lands exactly on b and the bound 1.0
            /// limits the test to the segment.
            /// </summary>
            public bool Occluded(Vec3 a, Vec3 b) => Hit(a, b - a, 1.0);
            /// <summary>
            /// Only t &gt;= 0 is required, so anything behind the origin is ignored and anything
            /// ahead at any distance counts.
            /// </summary>
            public bool HitsAlongRay(Vec3 o, Vec3 d) => Hit(o, d, double.MaxValue);

            /// <summary>
            /// Each polygon is split into a triangle fan around vertex 0, and each triangle gets
            /// the Möller–Trumbore ray/triangle test; one hit on any triangle of any polygon is
            /// enough.
            /// </summary>
            bool Hit(Vec3 o, Vec3 d, double maxT) => _polys.Any(poly =>
            {
                var v = poly.Vertices;
                // For a four-vertex quad, k takes the values 1 and 2, which gives the triangles
                // (0,1,2) and (0,2,3).
                for (int k = 1; k + 1 < v.Length; k++)
                {
                    Vec3 e1 = v[k] - v[0], e2 = v[k + 1] - v[0], p = Vec3.Cross(d, e2), s = o - v[0], q = Vec3.Cross(s, e1);
                    double det = Vec3.Dot(e1, p);
                    // A near-zero determinant means the ray runs parallel to the triangle's plane,
                    // so a segment lying in that plane is never reported as a hit.
                    if (Math.Abs(det) < 1e-12) continue;
                    // The values u and w are barycentric weights along e1 and e2, and t is the hit
                    // distance measured in lengths of d.
                    double u = Vec3.Dot(s, p) / det, w = Vec3.Dot(d, q) / det, t = Vec3.Dot(e2, q) / det;
                    // All bounds are inclusive, so touching an edge, a vertex, or t = 0 at the
                    // origin counts as blocked.
                    if (u >= 0 && w >= 0 && u + w <= 1 && t >= 0 && t <= maxT) return true;
                }
                return false;
            });
        }

        /// <summary>
        /// The normal is fixed at +z whatever the corner order, and Abs keeps the area positive
        /// even when the corners are swapped; for example (-1,-1,1,1,6) gives area 4 and centroid
        /// (0,0,6).
        /// </summary>
        static RadPolygon Quad(RadiationSurfaceType type, double x0, double y0, double x1, double y1, double z)
        {
            var v = new[] { new Vec3(x0, y0, z), new Vec3(x1, y0, z), new Vec3(x1, y1, z), new Vec3(x0, y1, z) };
            return new RadPolygon
            {
                Vertices = v, Centroid = new Vec3((x0 + x1) / 2, (y0 + y1) / 2, z), Normal = new Vec3(0, 0, 1),
                Area = Math.Abs((x1 - x0) * (y1 - y0)), Type = type, SimulationType = SimulationType.Ambient,
            };
        }

        /// <summary>
        /// The probe faces up and has unit area.
        /// </summary>
        static RadProbe Probe(double x, double y, double z) => new RadProbe { Point = new Vec3(x, y, z), Normal = new Vec3(0, 0, 1), Area = 1 };

        [Fact]
        public void ProbeAboveALargeGroundSeesHalfItsSphereAsGround()
        {
            // The ground is also the occluder: its own face at the segment's end must not block it.
            var ground = Quad(RadiationSurfaceType.Ground, -5000, -5000, 5000, 5000, 0);
            var polys = new List<RadPolygon> { ground };
            var probe = Probe(0, 0, 1.5);
            var vf = new ViewFactorSolver(new[] { probe }, polys);
            vf.BuildVFToProbes(new PolygonOccluder(polys));
            vf.BuildVFToProbesByMaterial();
            // Seen from 1.5 m, the ground's 5000 m half-width leaves an uncovered band near the
            // horizon only about 0.0003 rad tall, roughly 0.00015 of the sphere, so 0.5 still
            // holds to three decimals.
            Assert.Equal(0.5, probe.ViewFactors[0], 3);
            Assert.Equal(0.5, probe.ViewFactorsByType[RadiationSurfaceType.Ground], 3);
            // With a single probe, the ground's ViewFactorSum is expected to match that probe's
            // own factor.
            Assert.Equal(0.5, ground.ViewFactorSum, 3);
        }

        [Fact]
        public void ASurfaceHiddenBehindAnotherIsLeftOut()
        {
            // A canopy at z=3 hides a small roof patch at z=6 from the probe under it.
            var canopy = Quad(RadiationSurfaceType.Tree, -10, -10, 10, 10, 3);
            var hidden = Quad(RadiationSurfaceType.Building, -1, -1, 1, 1, 6);
            var polys = new List<RadPolygon> { canopy, hidden };
            var probe = Probe(0, 0, 1.5);
            var vf = new ViewFactorSolver(new[] { probe }, polys);
            vf.BuildVFToProbes(new PolygonOccluder(polys));
            vf.BuildVFToProbesByMaterial();
            // The canopy fills most of the probe's upper hemisphere, and the largest possible
            // value there is 0.5.
            Assert.True(probe.ViewFactors[0] > 0.4);
            // Every segment from the probe to the patch crosses z = 3 at one third of its rise,
            // which is within 0.33 m of the axis and therefore inside the canopy.
            Assert.Equal(0, probe.ViewFactors[1]);
            Assert.Equal(0, probe.ViewFactorsByType[RadiationSurfaceType.Building]);
        }

        [Fact]
        public void ASunlitProbesMrtIsAboveAShadedOnesAndAboveTheAir()
        {
            var ground = Quad(RadiationSurfaceType.Ground, -50, -50, 50, 50, 0);
            var roof = Quad(RadiationSurfaceType.Building, 10, -10, 30, 10, 4);
            // The sky quad at z = 200 is the third polygon; it is marked Irradiance, unlike the
            // two Ambient ones.
            var polys = new List<RadPolygon> { ground, roof, Quad(RadiationSurfaceType.SKY, -5000, -5000, 5000, 5000, 200) };
            polys[2].SimulationType = SimulationType.Irradiance;
            // Only the ground and the roof block rays, so the sky quad cannot shade the sun.
            var tester = new PolygonOccluder(polys.Take(2).ToList());
            // The shaded probe sits under the middle of the roof. A 60° sun ray rises 2.5 m in
            // 1.44 m of horizontal travel, so whatever the azimuth it meets z = 4 well inside the
            // roof's ±10 m.
            RadProbe open = Probe(-20, 0, 1.5), shaded = Probe(20, 0, 1.5);
            var probes = new[] { open, shaded };
            var vf = new ViewFactorSolver(probes, polys);
            vf.BuildVFToProbes(tester);
            vf.BuildVFToProbesByMaterial();

            // A sun 60° high in the south every hour, clear sky, air at 25 °C.
            double[] Fill(double v) => Enumerable.Repeat(v, 8760).ToArray();
            var elev = Fill(60);
            var suns = new SolarGeometry().GetMonthlyRepresentativeSunVectors(elev, Fill(180), 3.0);
            MrtSolver.ComputeDirectShortwave(probes, suns, elev, Fill(800), Fill(100), tester);
            var sky = new SkyTemperatureModel(Fill(15), Fill(25), Fill(0), Fill(50));
            MrtSolver.ComputeLongWaveMrt(probes, polys, sky.Temperature, Fill(25));
            MrtSolver.ComputeMrtTotal(probes);

            // Every hour is identical, so hour 12 stands for any hour.
            Assert.Equal(8760, open.Mrt.Length);
            Assert.True(open.Mrt[12] > shaded.Mrt[12] + 5, $"{open.Mrt[12]} vs {shaded.Mrt[12]}");
            Assert.True(open.Mrt[12] > 25);
        }

        [Fact]
        public void IllReaderGivesNoRowsForAMissingFileAndSkipsTheMatrixHeader()
        {
            // A directory named from a fresh Guid keeps parallel runs from sharing the file.
            string dir = Path.Combine(Path.GetTempPath(), "mrt_ill_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "annual_total.ill");
            // A path that does not exist yet must give an empty result rather than throw.
            Assert.Empty(DdsIllReader.Read(path));

            // The Radiance header runs up to the first blank line, and only the two tab-separated
            // rows after it are data.
            File.WriteAllText(path, "#?RADIANCE\nrmtxop -fa -\nNROWS=2\nNCOLS=3\nNCOMP=1\nFORMAT=ascii\n\n1\t2\t3\n4.5\t0\t6\n");
            var rows = DdsIllReader.Read(path);
            Assert.Equal(2, rows.Length);
            Assert.Equal(new[] { 4.5f, 0f, 6f }, rows[1]);
            // This cleanup runs only when every assertion above has passed, because a failed
            // assertion throws before it.
            Directory.Delete(dir, true);
        }
    }
}
