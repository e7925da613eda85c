using System;
using System.Collections.Generic;

namespace Radiance.Core
{
    /// <summary>
    /// Hourly effective sky temperature: the clear-sky emissivity of Clark and Allen from the dew
    /// point, raised for cloud with the cubic in the opaque sky cover (tenths) of Walton's model;
    /// T_sky = ε^¼ · T_dry-bulb. A missing dew point (EPW 99.9) is taken from dry bulb and relative
    /// humidity with the Magnus formula.
    /// </summary>
    public class SkyTemperatureModel
    {
        /// <summary>8760 hourly sky temperatures (°C).</summary>
        public double[] Temperature { get; }

        public SkyTemperatureModel(IReadOnlyList<double> dewPoint, IReadOnlyList<double> dryBulb,
            IReadOnlyList<double> opaqueSkyCover, IReadOnlyList<double> relativeHumidity)
        {
            Temperature = new double[dryBulb.Count];
            for (int t = 0; t < dryBulb.Count; t++)
            {
                double dp = dewPoint[t];
                if (dp >= 99.9 || double.IsNaN(dp)) dp = DewPointFromRh(dryBulb[t], relativeHumidity[t]);
                double n = Math.Max(0, Math.Min(10, opaqueSkyCover[t]));
                double clear = 0.787 + 0.764 * Math.Log((dp + 273.15) / 273.0);
                double eps = Math.Min(1.0, clear * (1 + 0.0224 * n - 0.0035 * n * n + 0.00028 * n * n * n));
                Temperature[t] = Math.Pow(eps, 0.25) * (dryBulb[t] + 273.15) - 273.15;
            }
        }

        private static double DewPointFromRh(double t, double rh)
        {
            const double a = 17.62, b = 243.12;
            double g = Math.Log(Math.Max(rh, 1) / 100.0) + a * t / (b + t);
            return b * g / (a - g);
        }
    }
}
