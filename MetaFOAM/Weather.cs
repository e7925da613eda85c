using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MetaFOAM
{
    /// <summary>
    /// The hourly weather of a year, read from an EPW file: its location header and its 8760
    /// hourly rows. Series an EPW row holds are taken from it; absolute humidity and the sun's
    /// position are computed from the row, the location and the hour.
    /// </summary>
    public class Weather
    {
        const int Hours = 8760;

        public Weather(string epwPath)
        {
            var lines = File.ReadAllLines(epwPath);
            var location = lines.FirstOrDefault(l => l.StartsWith("LOCATION", StringComparison.OrdinalIgnoreCase))?.Split(',');
            if (location == null || location.Length < 10)
            {
                throw new InvalidDataException($"{epwPath} has no EPW LOCATION header.");
            }
            Location = string.Join(", ", new[] { location[1], location[3] }.Select(s => s.Trim()).Where(s => s.Length > 0 && s != "-"));
            double lat = Number(location[6], "latitude"), lon = Number(location[7], "longitude"), zone = Number(location[8], "time zone");

            // An EPW has eight header lines before its hourly rows.
            var rows = lines.Skip(8).Where(l => l.Trim().Length > 0).Select(l => l.Split(',')).ToList();
            if (rows.Count < Hours || rows.Take(Hours).Any(r => r.Length < 24))
            {
                throw new InvalidDataException($"{epwPath} holds {rows.Count} hourly rows; an EPW year needs {Hours} rows of at least 24 fields.");
            }

            DryBulbTemp = Column(rows, 6); DewPointTemp = Column(rows, 7); RelativeHumidity = Column(rows, 8); Pressure = Column(rows, 9);
            HorRadiation = Column(rows, 10); NormalRadiation = Column(rows, 11); SkyRadiation = Column(rows, 12); GHorRadiation = Column(rows, 13);
            DirectNormalRadiation = Column(rows, 14); DiffuseHorizontalRadiation = Column(rows, 15);
            WindDirection = Column(rows, 20).Select(d => (int)Math.Round(d)).ToArray(); WindSpeed = Column(rows, 21);
            TotalSkyCover = Column(rows, 22); OpaqSkyCover = Column(rows, 23);

            AbsoluteHumidity = new double[Hours]; SolarElevation = new double[Hours]; SolarAzi = new double[Hours];
            for (int i = 0; i < Hours; i++)
            {
                // Humidity ratio (kg/kg): vapour pressure from RH and the Magnus saturation pressure.
                double pv = RelativeHumidity[i] / 100.0 * 610.94 * Math.Exp(17.625 * DryBulbTemp[i] / (DryBulbTemp[i] + 243.04));
                AbsoluteHumidity[i] = 0.622 * pv / (Pressure[i] - pv);
                // Row i covers the hour ending at (i % 24) + 1 local standard time: its midpoint is taken.
                (SolarElevation[i], SolarAzi[i]) = SunPosition(lat, lon, zone, i / 24 + 1, i % 24 + 0.5);
            }
        }

        public string Location { get; }

        public double[] DryBulbTemp { get; }
        public double[] DewPointTemp { get; }
        public double[] RelativeHumidity { get; }
        public double[] AbsoluteHumidity { get; }
        public double[] Pressure { get; }
        public double[] WindSpeed { get; }
        public int[] WindDirection { get; }
        public double[] DirectNormalRadiation { get; }
        public double[] DiffuseHorizontalRadiation { get; }
        public double[] HorRadiation { get; }
        public double[] NormalRadiation { get; }
        public double[] SkyRadiation { get; }
        public double[] GHorRadiation { get; }
        public double[] TotalSkyCover { get; }
        public double[] OpaqSkyCover { get; }
        public double[] SolarElevation { get; }
        public double[] SolarAzi { get; }

        static double[] Column(System.Collections.Generic.List<string[]> rows, int field)
        {
            var values = new double[Hours];
            for (int i = 0; i < Hours; i++) values[i] = Number(rows[i][field], $"field {field + 1} of hourly row {i + 1}");
            return values;
        }

        static double Number(string text, string what)
        {
            if (double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var v)) return v;
            throw new InvalidDataException($"EPW {what} is not a number: '{text}'.");
        }

        /// <summary>
        /// Solar elevation and azimuth (degrees, azimuth clockwise from north) at a local standard
        /// hour of a day of the year, from the fractional-year approximations of declination and
        /// the equation of time.
        /// </summary>
        static (double Elevation, double Azimuth) SunPosition(double lat, double lon, double zone, int day, double hour)
        {
            double g = 2 * Math.PI / 365 * (day - 1 + (hour - 12) / 24);
            double eqTime = 229.18 * (0.000075 + 0.001868 * Math.Cos(g) - 0.032077 * Math.Sin(g) - 0.014615 * Math.Cos(2 * g) - 0.040849 * Math.Sin(2 * g));
            double decl = 0.006918 - 0.399912 * Math.Cos(g) + 0.070257 * Math.Sin(g) - 0.006758 * Math.Cos(2 * g) + 0.000907 * Math.Sin(2 * g)
                - 0.002697 * Math.Cos(3 * g) + 0.00148 * Math.Sin(3 * g);
            double solarMinutes = hour * 60 + eqTime + 4 * lon - 60 * zone;
            double ha = (solarMinutes / 4 - 180) * Math.PI / 180, phi = lat * Math.PI / 180;
            double sinEl = Math.Sin(phi) * Math.Sin(decl) + Math.Cos(phi) * Math.Cos(decl) * Math.Cos(ha);
            double elevation = Math.Asin(Math.Max(-1, Math.Min(1, sinEl))) * 180 / Math.PI;
            double azimuth = Math.Atan2(Math.Sin(ha), Math.Cos(ha) * Math.Sin(phi) - Math.Tan(decl) * Math.Cos(phi)) * 180 / Math.PI + 180;
            return (elevation, azimuth % 360);
        }
    }
}
