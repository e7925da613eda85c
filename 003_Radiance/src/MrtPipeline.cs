/*
 * Computes mean radiant temperature (MRT) at probe points from grouped surfaces and weather data.
 * MrtAnalysis.Run merges every surface's polygons and occlusion mesh, adds sky dome polygons, and
 * computes probe view factors with ray occlusion. It then fills shortwave either from an annual
 * Radiance DDS run or from direct sun vectors, optionally maps EnergyPlus outside-face
 * temperatures onto the polygons, and finishes with longwave and total MRT. The solver steps
 * receive the probe and polygon lists instead of returning values, and Run returns only the sky
 * hull mesh. EnergyPlus runs before the longwave step, which gets the same polygon list the
 * temperatures were mapped onto.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Rhino;
using Rhino.Geometry;
using MetaFOAM;
using Radiance;
using Radiance.Core;

namespace Radiance
{
    /// <summary>
    /// A surface grouping ready for MRT analysis.
    /// </summary>
    public class MrtSurface
    {
        public List<RadPolygon> Polys { get; }
        public Mesh OcclusionMesh { get; }
        public RadiationSurfaceType Type { get; }
        /// <summary>
        /// Material is the only settable member; the polygons, occlusion mesh and type are fixed at
        /// construction.
        /// </summary>
        public RadMaterial Material { get; set; }

        /// <summary>
        /// The list is stored by reference, so Run's reset of SimulatedTemperature acts on the
        /// caller's own polygon objects.
        /// </summary>
        public MrtSurface(List<RadPolygon> polys, Mesh occlusionMesh, RadiationSurfaceType type)
        {
            Polys = polys;
            OcclusionMesh = occlusionMesh;
            Type = type;
        }
    }

    /// <summary>
    /// End-to-end MRT analysis pipeline.
    /// </summary>
    public static class MrtAnalysis
    {
        /// <summary>
        /// Run the full MRT pipeline: sky dome → view factors → solar → SW/LW → MRT.
        /// </summary>
        public static Mesh Run(
            IReadOnlyList<MrtSurface> surfaces,
            IReadOnlyList<RadProbe> probes,
            Weather weather,
            MrtSettings settings,
            string? workDir = null,
            string? epwPath = null)
        {
            // Step 1: Collect all surfaces + build sky dome
            var allOcclusion = new Mesh();
            // One list, surface polygons followed by sky dome polygons, is shared by the view
            // factor, EnergyPlus and longwave steps.
            var allPolys = new List<RadPolygon>();

            foreach (var surf in surfaces)
            {
                // Simulated surface temperatures come only from this run's EnergyPlus model.
                foreach (var poly in surf.Polys) poly.SimulatedTemperature = null;
                allPolys.AddRange(surf.Polys);
                // A surface with no occlusion mesh still contributes polygons but blocks no rays.
                if (surf.OcclusionMesh != null)
                    allOcclusion.Append(surf.OcclusionMesh);
            }

            Console.WriteLine("Building sky dome...");
            // The dome is sized from the combined occlusion mesh, and its polygons join allPolys
            // so the view factors include the sky; the hull mesh becomes Run's return value.
            var (skyPolys, skyHullMesh) = RadIngest.BuildSkyDome(allOcclusion);
            allPolys.AddRange(skyPolys);
            // The "{%} N" lines print progress at fixed steps: 10, 40, 70, 80, 85 and 100.
            Console.WriteLine("{%} 10");

            // Step 2: Occlusion tester
            var occlusionTester = new RhinoOcclusionTester(allOcclusion);

            // Step 3: View factors
            Console.WriteLine("Computing view factors...");
            var vfSolver = new ViewFactorSolver(probes, allPolys);
            vfSolver.BuildVFToProbes(occlusionTester);
            // The per-material grouping runs on the same solver after the base probe view factors
            // are built.
            vfSolver.BuildVFToProbesByMaterial();
            Console.WriteLine("{%} 40");

            Console.WriteLine("Computing shortwave radiation...");
            // With reflections and diffuse enabled, shortwave comes from Radiance; otherwise only
            // a direct-sun calculation runs, using DNI, diffuse horizontal radiation and the
            // occlusion tester.
            if (settings.ComputeReflectionsAndDiffuseRadiation)
            {
                RunRadianceDdsShortwave(surfaces, probes, weather, workDir, epwPath, settings.UseDockerEngines);
            }
            else
            {
                // Monthly representative sun vectors come from the weather's solar elevation and
                // azimuth, and 3.0 is passed as given.
                var sunVectors = new SolarGeometry().GetMonthlyRepresentativeSunVectors(
                    weather.SolarElevation,
                    weather.SolarAzi,
                    3.0);
                MrtSolver.ComputeDirectShortwave(probes,
                    sunVectors,
                    weather.SolarElevation,
                    weather.DirectNormalRadiation,
                    weather.DiffuseHorizontalRadiation,
                    occlusionTester);
            }
            Console.WriteLine("{%} 70");

            // Step 5: EnergyPlus thermal model (optional — needs workDir + epwPath)
            if (settings.ComputeSurfaceTemperatureEnergyPlus && !string.IsNullOrWhiteSpace(workDir) && !string.IsNullOrWhiteSpace(epwPath))
            {
                RunEnergyPlusThermal(surfaces, allPolys, settings, workDir, epwPath);
            }
            Console.WriteLine("{%} 80");

            // Step 6: Longwave MRT
            Console.WriteLine("Computing longwave MRT...");
            // The sky temperature comes from dew point, dry bulb, opaque sky cover and relative
            // humidity, and is passed to the longwave solve along with the dry-bulb air
            // temperature.
            var skyModel = new SkyTemperatureModel(weather.DewPointTemp, weather.DryBulbTemp,
                weather.OpaqSkyCover, weather.RelativeHumidity);
            MrtSolver.ComputeLongWaveMrt(probes, allPolys,
                skyModel.Temperature, weather.DryBulbTemp);
            Console.WriteLine("{%} 85");

            // Step 7: Total MRT
            Console.WriteLine("Computing total MRT...");
            // The total is computed last because it follows the shortwave and longwave steps on
            // the same probes.
            MrtSolver.ComputeMrtTotal(probes);
            Console.WriteLine("{%} 100");

            return skyHullMesh;
        }

        /// <summary>
        /// Radiance DDS shortwave: writes the scene + sensor points, runs the
        /// annual daylight-coefficient solve (Docker or native),
        /// then maps the illuminance matrices onto the probes.
        /// </summary>
        private static void RunRadianceDdsShortwave(
            IReadOnlyList<MrtSurface> surfaces,
            IReadOnlyList<RadProbe> probes,
            Weather weather,
            string? workDir,
            string? epwPath,
            bool useDocker)
        {
            // Unlike the EnergyPlus step, missing inputs here throw, and Run does not catch them,
            // so the whole analysis stops. The EPW must also exist on disk, not just be named.
            if (string.IsNullOrWhiteSpace(workDir))
                throw new InvalidOperationException("Radiance reflections/diffuse radiation is enabled but no work folder was supplied.");
            if (string.IsNullOrWhiteSpace(epwPath) || !File.Exists(epwPath))
                throw new InvalidOperationException("Radiance reflections/diffuse radiation is enabled but the EPW was not found: " + epwPath);

            // Scene files and sensors.pts go in workDir/mrt/Rad, the engine is given workDir/mrt,
            // and the results are read back from mrt/Rad/output.
            string mrtDir = Path.Combine(workDir, "mrt");
            string radDir = Path.Combine(mrtDir, "Rad");
            RadIngest.WriteSceneFiles(surfaces, radDir);
            RadIngest.WriteSensorsPts(probes, Path.Combine(radDir, "sensors.pts"));

            if (useDocker)
            {
                var dockerEngine = new RadiationDockerEngine();
                if (!dockerEngine.IsAvailable(out string dockerMessage))
                    throw new InvalidOperationException("Docker engine selected for Radiance but Docker is not available: " + dockerMessage);
                // An unavailable Docker or native engine throws here instead of falling back to
                // the direct-sun path.
                dockerEngine.RunDdsDocker(mrtDir, epwPath, probes.Count, 0, 30);
            }
            else
            {
                var engine = new RadianceEngine();
                if (!engine.IsAvailable(out string msg))
                    throw new InvalidOperationException("Radiance reflections/diffuse radiation is enabled but Radiance is not available: " + msg);
                engine.RunDdsNative(mrtDir, epwPath, probes.Count, 0, 30);
            }

            float[][] annualTotal = DdsIllReader.Read(Path.Combine(mrtDir, "Rad/output/annual_total.ill"));
            float[][] annualDirect = DdsIllReader.Read(Path.Combine(mrtDir, "Rad/output/annual_dir.ill"));
            // Either illuminance matrix coming back empty counts as a failed run.
            if (annualTotal.Length == 0 || annualDirect.Length == 0)
                throw new InvalidOperationException("Radiance DDS produced no illuminance matrices; check the Radiance log.");

            // The total and direct annual illuminance are mapped onto the probes together with the
            // solar elevation.
            DdsResultMapper.Map(probes, annualTotal, annualDirect, weather.SolarElevation);
        }

        /// <summary>
        /// Run EnergyPlus thermal model, extract surface temperatures, and set on polys.
        /// </summary>
        private static void RunEnergyPlusThermal(
            IReadOnlyList<MrtSurface> surfaces,
            List<RadPolygon> polys,
            MrtSettings settings,
            string workDir,
            string epwPath)
        {
            Console.WriteLine("Building EnergyPlus thermal model...");

            // Build shading polygons for EP
            var shadingPolygons = BuildShadingPolygons(surfaces, settings.SmallFaceCutoff);

            // The percentile is turned into a fraction, so 95 becomes 0.95. The same
            // SmallFaceCutoff also filters the shading mesh.
            var buildResult = EpJsonBuilder.Build(
                polys,
                settings.CumulativeViewFactorCutoffPercentile / 100.0,
                settings.SmallFaceCutoff,
                shadingPolygons);

            // With no qualifying surfaces nothing is written or run, and the polygon temperatures
            // stay null.
            if (buildResult.SurfaceCount == 0)
            {
                Console.WriteLine("[EP] No qualifying surfaces for thermal model — skipping EnergyPlus.");
                return;
            }

            string epDir = Path.Combine(workDir, "Ep");
            // The epJSON goes to workDir/Ep under the run name EddySim.
            string epJsonPath = EpJsonBuilder.WriteEpJsonFile(buildResult, epDir, "EddySim");

            Console.WriteLine($"[EP] Running EnergyPlus on {buildResult.SurfaceCount} surfaces ({(settings.UseDockerEngines ? "Docker" : "native")})...");

            string esoPath;
            // Docker gets workDir and only the file name, so its ESO path is rebuilt here as
            // Ep/EddySimout.eso, while the native run returns its own ESO path. In both branches
            // an unavailable engine is logged and the method returns without throwing.
            if (settings.UseDockerEngines)
            {
                var dockerEngine = new RadiationDockerEngine();
                if (!dockerEngine.IsAvailable(out string dockerMessage))
                {
                    Console.WriteLine("[EP] Docker not available (" + dockerMessage + ") — using ambient temperatures.");
                    return;
                }
                dockerEngine.RunEnergyPlusDocker(workDir, Path.GetFileName(epJsonPath), epwPath, "EddySim", 30);
                esoPath = Path.Combine(epDir, "EddySimout.eso");
            }
            else
            {
                var epEngine = new EnergyPlusEngine();
                if (!epEngine.IsAvailable(out string msg))
                {
                    Console.WriteLine($"[EP] EnergyPlus not available ({msg}) — using ambient temperatures.");
                    return;
                }
                esoPath = epEngine.RunNative(workDir, epJsonPath, epwPath, "EddySim", 30);
            }

            var results = EsoReader.LoadEsoFile(esoPath);

            // A null or empty ESO result leaves every polygon temperature null.
            if (results == null || results.Count == 0)
            {
                Console.WriteLine("[EP] No ESO results — using ambient temperatures.");
                return;
            }

            // Only the "Surface Outside Face Temperature" series is mapped. The count may be below
            // SurfaceCount, for example "Mapped 40/42".
            int mapped = EsoResultMapper.Map(polys, results, "Surface Outside Face Temperature");
            Console.WriteLine($"[EP] Mapped surface temperatures to {mapped}/{buildResult.SurfaceCount} polygons.");
        }

        /// <summary>
        /// Convert MrtSurface meshes to triangle/quad Vec3 arrays for EP shading.
        /// </summary>
        private static List<Vec3[]> BuildShadingPolygons(
            IReadOnlyList<MrtSurface> surfaces,
            double smallFaceCutoff)
        {
            // Shading comes from the occlusion meshes of non-Sensor surfaces; with no faces the
            // method returns null, and that null is passed on to EpJsonBuilder.Build.
            var shadingMesh = new Mesh();
            foreach (var surf in surfaces)
            {
                if (surf.Type != RadiationSurfaceType.Sensor && surf.OcclusionMesh != null)
                    shadingMesh.Append(surf.OcclusionMesh);
            }

            if (shadingMesh.Faces.Count == 0) return null;

            // Only non-planar quads are split, so the output mixes 3- and 4-point arrays. Faces
            // are then collapsed by area, using smallFaceCutoff and 10000.0 as the bounds.
            shadingMesh.Faces.ConvertNonPlanarQuadsToTriangles(0, RhinoMath.UnsetValue, 0);
            shadingMesh.CollapseFacesByArea(smallFaceCutoff, 10000.0);

            var tris = new List<Vec3[]>();
            for (int i = 0; i < shadingMesh.Faces.Count; i++)
            {
                var face = shadingMesh.Faces[i];
                Vec3[] pts;
                // A triangle's D index repeats C in Rhino meshes, so triangles take only A, B and
                // C to avoid a duplicate vertex.
                if (face.IsQuad)
                {
                    pts = new[]
                    {
                        RadIngest.V(shadingMesh.Vertices[face.A]),
                        RadIngest.V(shadingMesh.Vertices[face.B]),
                        RadIngest.V(shadingMesh.Vertices[face.C]),
                        RadIngest.V(shadingMesh.Vertices[face.D]),
                    };
                }
                else
                {
                    pts = new[]
                    {
                        RadIngest.V(shadingMesh.Vertices[face.A]),
                        RadIngest.V(shadingMesh.Vertices[face.B]),
                        RadIngest.V(shadingMesh.Vertices[face.C]),
                    };
                }
                tris.Add(pts);
            }
            return tris;
        }
    }
}
