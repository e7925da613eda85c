/*
 * Builds a synthetic EPW weather file and checks that Weather reads its location and hourly
 * columns, derives the humidity ratio and sun angles, and rejects a missing or truncated file.
 * Each column is a simple function of the row index i, so every expected value can be computed
 * directly in the tests.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using MetaFOAM;
using Xunit;

namespace Tests
{
    /// <summary>Writes a small EPW year: eight header lines and 8760 rows whose columns follow the hour.</summary>
    static class Epw
    {
        /// <summary>
        /// The helpers give the expected column values. Dbt peaks at 20 at hour 6 and bottoms at 0
        /// at hour 18. Rh runs from 40 to 89. Wind runs from 0 to 4.5 in steps of 0.5. Dir steps by
        /// 7 degrees.
        /// </summary>
        public static double Dbt(int i) => 10 + 10 * Math.Sin(2 * Math.PI * (i % 24) / 24);
        public static double Rh(int i) => 40 + i % 50;
        public static double Wind(int i) => (i % 10) / 2.0;
        public static int Dir(int i) => i * 7 % 360;

        public static string Write(string dir = null, string city = "Zurich", double lat = 47.4, double lon = 8.5, double zone = 1)
        {
            dir ??= Path.Combine(Path.GetTempPath(), "epw_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var inv = CultureInfo.InvariantCulture;
            var lines = new[]
            {
                string.Format(inv, "LOCATION,{0},-,CHE,Test,066600,{1},{2},{3},556.0", city, lat, lon, zone),
                "DESIGN CONDITIONS,0", "TYPICAL/EXTREME PERIODS,0", "GROUND TEMPERATURES,0",
                "HOLIDAYS/DAYLIGHT SAVINGS,No,0,0,0", "COMMENTS 1,made for a test", "COMMENTS 2,", "DATA PERIODS,1,1,Data,Sunday, 1/ 1,12/31",
            }.Concat(Enumerable.Range(0, 8760).Select(i =>
            {
                // Integer division i/24 advances one day every 24 rows. The 8760 rows fill exactly
                // 365 days.
                var day = new DateTime(2001, 1, 1).AddDays(i / 24);
                // The hour field is 1 to 24. Dbt and dew point are written with one decimal, so
                // the reader sees Dbt rounded. Pressure is a fixed 96000. Columns {6} to {8} are
                // i%24 times 10, 6 and 3, {11} is i%11 and {12} is integer i%11/2.
                return string.Format(inv, "2001,{0},{1},{2},60,A7,{3:0.0},{4:0.0},{5},96000,0,1415,300,{6},{7},{8},0,0,0,0,{9},{10:0.0},{11},{12},9.9,77777,9,999999999,0,0.1,0,88,0.2,0,1",
                    day.Month, day.Day, i % 24 + 1, Dbt(i), Dbt(i) - 5, Rh(i), i % 24 * 10, i % 24 * 6, i % 24 * 3, Dir(i), Wind(i), i % 11, i % 11 / 2);
            }));
            var path = Path.Combine(dir, "test.epw");
            File.WriteAllLines(path, lines);
            return path;
        }
    }

    public class WeatherTests
    {
        [Fact]
        public void ReadsTheLocationAndTheHourlyColumns()
        {
            var w = new Weather(Epw.Write());
            Assert.Equal("Zurich, CHE", w.Location);
            Assert.Equal(8760, w.DryBulbTemp.Length);
            Assert.Equal(Enumerable.Range(0, 8760).Select(i => Math.Round(Epw.Dbt(i), 1)), w.DryBulbTemp);
            Assert.Equal(Enumerable.Range(0, 8760).Select(i => (double)Epw.Rh(i)), w.RelativeHumidity);
            Assert.Equal(Enumerable.Range(0, 8760).Select(Epw.Wind), w.WindSpeed);
            Assert.Equal(Enumerable.Range(0, 8760).Select(Epw.Dir), w.WindDirection);
            Assert.Equal(96000, w.Pressure[5]);
            // Row 13 has direct normal radiation 13·6 = 78, and row 10 has total sky cover 10 % 11
            // = 10.
            Assert.Equal(78, w.DirectNormalRadiation[13]);
            Assert.Equal(10, w.TotalSkyCover[10]);
        }

        [Fact]
        public void ComputesHumidityRatioAndTheSunFromTheLocationAndHour()
        {
            var w = new Weather(Epw.Write());
            // 21 June (day 172), the hour ending 13:00 local (UTC+1) at 47.4 N 8.5 E: the sun stands
            // near its highest, about 66 degrees, a little east of south.
            int noon = 171 * 24 + 12;
            Assert.InRange(w.SolarElevation[noon], 62, 67);
            Assert.InRange(w.SolarAzi[noon], 160, 185);
            // Row 171·24+1 is the hour ending 02:00, when the sun is below the horizon. Row
            // 171·24+6 is early morning, with the sun in the east.
            Assert.True(w.SolarElevation[171 * 24 + 1] < 0);
            Assert.InRange(w.SolarAzi[171 * 24 + 6], 60, 100);
            // The humidity ratio gives back the row's relative humidity.
            double pSat = 610.94 * Math.Exp(17.625 * w.DryBulbTemp[7] / (w.DryBulbTemp[7] + 243.04));
            Assert.Equal(w.RelativeHumidity[7], w.AbsoluteHumidity[7] * 96000 / (0.622 + w.AbsoluteHumidity[7]) / pSat * 100, 6);
        }

        [Fact]
        public void AMissingOrShortFileThrowsWithAMessage()
        {
            var missing = Path.Combine(Path.GetTempPath(), "no_such_" + Guid.NewGuid().ToString("N") + ".epw");
            Assert.Contains("no_such_", Assert.ThrowsAny<IOException>(() => new Weather(missing)).Message);
            var path = Epw.Write();
            File.WriteAllLines(path, File.ReadAllLines(path).Take(100));
            // Keeping 100 lines leaves 8 header lines and 92 rows, and the error message states
            // that count.
            Assert.Contains("92 hourly rows", Assert.Throws<InvalidDataException>(() => new Weather(path)).Message);
        }
    }
}
