using System;
using System.Collections.Generic;
using MetaFOAM;

namespace Radiance.Core
{
    /// <summary>Sun directions for shading tests, from the weather's hourly solar position.</summary>
    public class SolarGeometry
    {
        public const int HoursPerYear = 8760;
        private static readonly int[] DaysInMonth = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };

        /// <summary>Month (0-11) of an hour of a 365-day year.</summary>
        public static int MonthOf(int hourOfYear)
        {
            int day = hourOfYear / 24, m = 0;
            while (m < 11 && day >= DaysInMonth[m]) day -= DaysInMonth[m++];
            return m;
        }

        /// <summary>
        /// Unit vector toward the sun from its elevation and its azimuth clockwise from north
        /// (degrees); +Y is north and +X east.
        /// </summary>
        public static Vec3 SunVector(double elevationDeg, double azimuthDeg)
        {
            double e = elevationDeg * Math.PI / 180, a = azimuthDeg * Math.PI / 180;
            return new Vec3(Math.Cos(e) * Math.Sin(a), Math.Cos(e) * Math.Cos(a), Math.Sin(e));
        }

        /// <summary>
        /// One representative sun direction per month and hour of day (index month·24 + hour): the
        /// mean of that month's directions at that hour over the days the sun is up. Where that mean
        /// sun stands lower than <paramref name="minElevationDeg"/> the entry is the zero vector.
        /// </summary>
        public Vec3[] GetMonthlyRepresentativeSunVectors(IReadOnlyList<double> elevation,
            IReadOnlyList<double> azimuth, double minElevationDeg)
        {
            var sum = new Vec3[12 * 24];
            int n = Math.Min(HoursPerYear, Math.Min(elevation.Count, azimuth.Count));
            for (int t = 0; t < n; t++)
            {
                if (elevation[t] <= 0) continue;
                int k = MonthOf(t) * 24 + t % 24;
                sum[k] = sum[k] + SunVector(elevation[t], azimuth[t]);
            }
            double minZ = Math.Sin(minElevationDeg * Math.PI / 180);
            for (int k = 0; k < sum.Length; k++)
            {
                var s = sum[k].Normalized();
                sum[k] = s.Z >= minZ && s.Length > 0 ? s : new Vec3(0, 0, 0);
            }
            return sum;
        }
    }
}
