/*
 * Computes a heat index from air temperature in degrees Celsius and relative humidity in percent.
 * The inputs are checked, then the temperature is converted to Fahrenheit, since every formula and
 * threshold here works in Fahrenheit. A simple estimate is averaged with the temperature. If that
 * average reaches 80 °F, it is replaced by a polynomial regression plus at most one humidity
 * correction. The final Fahrenheit value picks a risk band, and everything is returned as one
 * result that carries the intermediate values.
 */
using System;
using System.Collections.Generic;
using Eto.Forms;
using Grasshopper.Kernel;

namespace OutdoorPlus.Metrics.HeatIndex_Noaa
{
    /// <summary>
    /// HeatIndexC and HeatIndexF hold the same final value in two units. Details uses fixed string
    /// keys, so renaming a key changes what callers find.
    /// </summary>
    public record HeatIndexResult(
        double HeatIndexC,
        double HeatIndexF,
        string HeatStressLevel,
        string Guidance,
        Dictionary<string, double> Details
    );

    public static class HeatIndexCalculator
    {
        /// <summary>
        /// Throws ArgumentOutOfRangeException for a NaN or infinite input, or for humidity outside
        /// 0 to 100. Any finite temperature is accepted.
        /// </summary>
        public static HeatIndexResult Calculate(
            double airTemperatureC,
            double relativeHumidityPercent)
        {
            if (double.IsNaN(airTemperatureC) || double.IsInfinity(airTemperatureC))
            {
                throw new ArgumentOutOfRangeException(
                    nameof(airTemperatureC),
                    "Air temperature must be a finite number.");
            }

            if (double.IsNaN(relativeHumidityPercent) || double.IsInfinity(relativeHumidityPercent))
            {
                throw new ArgumentOutOfRangeException(
                    nameof(relativeHumidityPercent),
                    "Relative humidity must be a finite number.");
            }

            if (relativeHumidityPercent < 0.0 || relativeHumidityPercent > 100.0)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(relativeHumidityPercent),
                    "Relative humidity must be between 0 and 100 percent.");
            }

            double temperatureF = CelsiusToFahrenheit(airTemperatureC);

            // Example: 30 °C gives 86 °F. At 50 % humidity this is 0.5 × (86 + 61 + 21.6 + 4.7) =
            // 86.65, so the average with the temperature is 86.325.
            double simpleHeatIndexF =
                0.5 * (
                    temperatureF +
                    61.0 +
                    ((temperatureF - 68.0) * 1.2) +
                    (relativeHumidityPercent * 0.094)
                );

            // It is this average, not simpleHeatIndexF, that is stored under the "Simple Heat
            // Index" key.
            double averageHiF = (simpleHeatIndexF + temperatureF) / 2.0;

            double heatIndexF = averageHiF;
            bool usedRothfusz = false;

            double lowHumidityAdjustment = 0.0;
            double highHumidityAdjustment = 0.0;

            // Below 80 °F the average is the final value and both adjustments stay 0. At or above
            // 80 °F the regression replaces it, so the 86.325 from the example takes this branch.
            if (averageHiF >= 80.0)
            {
                usedRothfusz = true;
                heatIndexF = RothfuszRegression(temperatureF, relativeHumidityPercent);

                // Bounding the temperature to 80–112 °F keeps |T − 95| at or below 17, so the
                // square root never gets a negative argument. Example: 10 % humidity at 95 °F
                // subtracts (3 / 4) × √1 = 0.75 °F.
                if (relativeHumidityPercent < 13.0 &&
                    temperatureF >= 80.0 &&
                    temperatureF <= 112.0)
                {
                    lowHumidityAdjustment =
                        ((13.0 - relativeHumidityPercent) / 4.0) *
                        Math.Sqrt((17.0 - Math.Abs(temperatureF - 95.0)) / 17.0);

                    heatIndexF -= lowHumidityAdjustment;
                }
                else if (relativeHumidityPercent > 85.0 &&
                         temperatureF >= 80.0 &&
                         temperatureF <= 87.0)
                {
                    // This is an else-if, so at most one adjustment applies. Example: 95 %
                    // humidity at 82 °F adds (10 / 10) × (5 / 5) = 1 °F.
                    highHumidityAdjustment =
                        ((relativeHumidityPercent - 85.0) / 10.0) *
                        ((87.0 - temperatureF) / 5.0);

                    heatIndexF += highHumidityAdjustment;
                }
            }

            // Classification uses the final, adjusted Fahrenheit value.
            var (level, guidance) = ClassifyHeatRisk(heatIndexF);

            var details = new Dictionary<string, double>
            {
                { "Air Temperature (deg C)", airTemperatureC },
                { "Air Temperature (deg F)", temperatureF },
                { "Relative Humidity (%)", relativeHumidityPercent },
                { "Simple Heat Index (deg F)", averageHiF },
                { "Heat Index (deg F)", heatIndexF },
                { "Heat Index (deg C)", FahrenheitToCelsius(heatIndexF) },
                { "Used Rothfusz Regression (1=yes, 0=no)", usedRothfusz ? 1.0 : 0.0 },
                { "Low Humidity Adjustment (deg F)", lowHumidityAdjustment },
                { "High Humidity Adjustment (deg F)", highHumidityAdjustment }
            };

            return new HeatIndexResult(
                HeatIndexC: FahrenheitToCelsius(heatIndexF),
                HeatIndexF: heatIndexF,
                HeatStressLevel: level,
                Guidance: guidance,
                Details: details
            );
        }

        /// <summary>
        /// Quadratic-in-each-variable polynomial, with cross terms, in temperature T (°F) and
        /// relative humidity R (%). The result is in °F.
        /// </summary>
        private static double RothfuszRegression(
            double temperatureF,
            double relativeHumidityPercent)
        {
            double T = temperatureF;
            double R = relativeHumidityPercent;

            return
                -42.379 +
                 2.04901523 * T +
                10.14333127 * R -
                 0.22475541 * T * R -
                 0.00683783 * T * T -
                 0.05481717 * R * R +
                 0.00122874 * T * T * R +
                 0.00085282 * T * R * R -
                 0.00000199 * T * T * R * R;
        }

        /// <summary>
        /// Each band's upper bound is exclusive, so exactly 90 °F is "Extreme Caution", not
        /// "Caution". Values of 125 °F and above fall through to "Extreme Danger".
        /// </summary>
        private static (string Level, string Guidance) ClassifyHeatRisk(double heatIndexF)
        {
            if (heatIndexF < 80.0)
            {
                return (
                    "Lower Risk",
                    "Fatigue is possible with prolonged exposure and physical activity."
                );
            }

            if (heatIndexF < 90.0)
            {
                return (
                    "Caution",
                    "Fatigue is possible. Continue hydration and limit prolonged exertion."
                );
            }

            if (heatIndexF < 103.0)
            {
                return (
                    "Extreme Caution",
                    "Heat cramps and heat exhaustion are possible."
                );
            }

            if (heatIndexF < 125.0)
            {
                return (
                    "Danger",
                    "Heat cramps and heat exhaustion are likely; heat stroke is possible."
                );
            }

            return (
                "Extreme Danger",
                "Heat stroke is highly likely with continued exposure."
            );
        }

        /// <summary>
        /// Example: 30 °C gives 30 × 9 / 5 + 32 = 86 °F.
        /// </summary>
        private static double CelsiusToFahrenheit(double celsius)
        {
            return (celsius * 9.0 / 5.0) + 32.0;
        }

        private static double FahrenheitToCelsius(double fahrenheit)
        {
            return (fahrenheit - 32.0) * 5.0 / 9.0;
        }
    }
}
