using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MetaFOAM;

namespace Radiance.Core
{
    /// <summary>
    /// Mean radiant temperature of a standing person (ISO 7726 / Fanger): the shortwave flux K
    /// absorbed with a_k = 0.7 and the longwave surroundings seen through the probe's view
    /// factors, T_mrt⁴ = Σ F_i T_i⁴ + a_k K / (ε_p σ), with ε_p = 0.97.
    /// </summary>
    public static class MrtSolver
    {
        public const double ShortwaveAbsorptivity = 0.7;
        public const double BodyEmissivity = 0.97;
        public const double Sigma = 5.670374419e-8;
        private const double Kelvin = 273.15;

        /// <summary>
        /// Projected-area factor of a standing person for a sun at elevation β (degrees): Fanger's
        /// curve in the fit fp = 0.308 cos(β (0.998 − β²/50000)).
        /// </summary>
        public static double ProjectedAreaFactor(double elevationDeg)
        {
            double b = Math.Max(0, elevationDeg);
            return 0.308 * Math.Cos(b * (0.998 - b * b / 50000) * Math.PI / 180);
        }

        /// <summary>
        /// Hourly shortwave on each probe: the direct beam fp·DNI when the probe sees the month's
        /// representative sun for that hour (tested through <paramref name="tester"/>), plus the
        /// diffuse sky F_sky·DHI through the probe's view factor to the sky.
        /// </summary>
        public static void ComputeDirectShortwave(IReadOnlyList<RadProbe> probes, Vec3[] sunVectors,
            IReadOnlyList<double> elevation, IReadOnlyList<double> dni, IReadOnlyList<double> dhi,
            IOcclusionTester tester)
        {
            int hours = Math.Min(SolarGeometry.HoursPerYear, elevation.Count);
            Parallel.For(0, probes.Count, i =>
            {
                var probe = probes[i];
                var lit = new bool[sunVectors.Length];
                for (int k = 0; k < sunVectors.Length; k++)
                {
                    Vec3 s = sunVectors[k];
                    if (s.Length == 0) continue;
                    // Start just off the probe so a probe on a surface does not shade itself.
                    lit[k] = !tester.HitsAlongRay(probe.Point + s * 1e-3, s);
                }
                double fSky = 0;
                probe.ViewFactorsByType?.TryGetValue(RadiationSurfaceType.SKY, out fSky);
                var sw = new float[SolarGeometry.HoursPerYear];
                for (int t = 0; t < hours; t++)
                {
                    double k = fSky * dhi[t];
                    if (elevation[t] > 0 && lit[SolarGeometry.MonthOf(t) * 24 + t % 24])
                        k += ProjectedAreaFactor(elevation[t]) * dni[t];
                    sw[t] = (float)k;
                }
                probe.Shortwave = sw;
            });
        }

        /// <summary>
        /// Hourly radiant temperature of each probe's longwave surroundings: every polygon it sees
        /// at its own temperature (the sky at the sky temperature, Fixed at its override, Simulated at
        /// its EnergyPlus temperature, otherwise the air), and the view not covered by any polygon
        /// at the air temperature.
        /// </summary>
        public static void ComputeLongWaveMrt(IReadOnlyList<RadProbe> probes, IReadOnlyList<RadPolygon> polys,
            IReadOnlyList<double> skyTemperature, IReadOnlyList<double> dryBulb)
        {
            int hours = Math.Min(SolarGeometry.HoursPerYear, dryBulb.Count);
            Parallel.For(0, probes.Count, i =>
            {
                var probe = probes[i];
                // View factors are gathered per temperature series, so the hourly sum runs over a
                // few series rather than over every polygon.
                double fAir = 1, fSky = 0;
                var series = new Dictionary<float[], double>();
                for (int j = 0; j < polys.Count; j++)
                {
                    double f = probe.ViewFactors[j];
                    if (f <= 0) continue;
                    fAir -= f;
                    var poly = polys[j];
                    float[] temps = poly.SimulationType == SimulationType.Fixed ? poly.TemperatureOverride
                                  : poly.SimulationType == SimulationType.Simulated ? poly.SimulatedTemperature
                                  : null;
                    if (poly.SimulationType == SimulationType.Irradiance) fSky += f;
                    else if (temps == null) fAir += f;
                    else { series.TryGetValue(temps, out double s); series[temps] = s + f; }
                }
                fAir = Math.Max(0, fAir);
                var lw = new float[SolarGeometry.HoursPerYear];
                for (int t = 0; t < hours; t++)
                {
                    double sum = fAir * Pow4(dryBulb[t] + Kelvin) + fSky * Pow4(skyTemperature[t] + Kelvin);
                    foreach (var kv in series) sum += kv.Value * Pow4(kv.Key[t] + Kelvin);
                    lw[t] = (float)(Math.Pow(sum, 0.25) - Kelvin);
                }
                probe.LongwaveMrt = lw;
            });
        }

        /// <summary>Combines each probe's longwave and shortwave into its hourly MRT (°C).</summary>
        public static void ComputeMrtTotal(IReadOnlyList<RadProbe> probes)
        {
            foreach (var probe in probes)
            {
                var mrt = new float[SolarGeometry.HoursPerYear];
                for (int t = 0; t < mrt.Length; t++)
                {
                    double k = probe.Shortwave?[t] ?? 0;
                    double t4 = Pow4(probe.LongwaveMrt[t] + Kelvin) + ShortwaveAbsorptivity * k / (BodyEmissivity * Sigma);
                    mrt[t] = (float)(Math.Pow(t4, 0.25) - Kelvin);
                }
                probe.Mrt = mrt;
            }
        }

        private static double Pow4(double x) => x * x * x * x;
    }
}
