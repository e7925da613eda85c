using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Radiance.Core;

namespace Radiance
{
    /// <summary>
    /// Reads an annual .ill matrix: one row per sensor, one value per hour; an optional Radiance
    /// header (from "#?RADIANCE" to the first blank line) is skipped.
    /// </summary>
    public static class DdsIllReader
    {
        /// <summary>The rows of the file; empty when it does not exist.</summary>
        public static float[][] Read(string path)
        {
            if (!File.Exists(path)) return new float[0][];
            var rows = new List<float[]>();
            bool header = false, first = true;
            foreach (string line in File.ReadLines(path))
            {
                if (first) { header = line.StartsWith("#?RADIANCE"); first = false; }
                if (header) { header = line.Trim().Length > 0; continue; }
                string[] items = line.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (items.Length > 0)
                    rows.Add(items.Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray());
            }
            return rows.ToArray();
        }
    }

    /// <summary>Turns the sensors' DDS irradiance into the probes' hourly shortwave on the body.</summary>
    public static class DdsResultMapper
    {
        /// <summary>
        /// The sensors face up, so the direct irradiance E_dir is the beam times sin β: the body gets
        /// fp·E_dir/sin β of it. The rest of the total, diffuse sky and reflections received over the
        /// upper hemisphere, reaches a sphere at half the plane's value.
        /// </summary>
        public static void Map(IReadOnlyList<RadProbe> probes, float[][] total, float[][] direct, IReadOnlyList<double> elevation)
        {
            int n = Math.Min(probes.Count, Math.Min(total.Length, direct.Length));
            for (int i = 0; i < n; i++)
            {
                var sw = new float[SolarGeometry.HoursPerYear];
                int hours = Math.Min(sw.Length, Math.Min(elevation.Count, Math.Min(total[i].Length, direct[i].Length)));
                for (int t = 0; t < hours; t++)
                {
                    double sinB = Math.Sin(elevation[t] * Math.PI / 180);
                    double beam = sinB > 0.05 ? direct[i][t] / sinB : 0;
                    sw[t] = (float)(MrtSolver.ProjectedAreaFactor(elevation[t]) * beam
                                    + 0.5 * Math.Max(0, total[i][t] - direct[i][t]));
                }
                probes[i].Shortwave = sw;
            }
        }
    }
}
