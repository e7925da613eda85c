/*
 * Exercises the weather components through Host.Solve scripts, using the synthetic EPW year from
 * Epw. The Weather component reads the file. Deconstruct Weather and Timing Parameters take its
 * output over a wire and turn it into hourly columns or OpenFOAM entries. The tests also cover a
 * missing file, a zero duration and the relative-humidity helper.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using MetaFOAM;
using Xunit;

namespace Tests
{
    public class WeatherComponentTests
    {
        static string Read(string path) => $"w = Weather\nw.Path = {path}\n";

        [Fact]
        public void WeatherShowsTheLocation()
        {
            var def = Host.Solve(Read(Epw.Write()));
            // The component message shows the city and the country code from the EPW LOCATION
            // line.
            Assert.Equal("Zurich, CHE", def.Components["w"].Message);
            Assert.IsType<Weather>(def.Output("w", "Weather"));
        }

        [Fact]
        public void AMissingFileIsReportedAndGivesNoOutput()
        {
            // dw is given the path as text instead of a wired Weather. It warns and outputs
            // nothing, while w reports an error and outputs null.
            var def = Host.Solve(Read("/no/such/weather.epw") + "dw = Deconstruct Weather\ndw.Weather = /no/such/weather.epw\n");
            Assert.Contains(def.Report(), l => l.StartsWith("w: Error:") && l.Contains("/no/such/weather.epw"));
            Assert.Null(def.Output("w", "Weather"));
            Assert.Contains("dw: Warning: EPW file not found: /no/such/weather.epw", def.Report());
            Assert.Empty(def.Outputs("dw", "Dry Bulb Temperature"));
        }

        [Fact]
        public void DeconstructWeatherGivesTheFileColumnsAndTickingAFieldAddsItsOutput()
        {
            var def = Host.Solve(Read(Epw.Write()) + "dw = Deconstruct Weather\ndw.Weather <- w.Weather\ndw.Fields = Pressure\n");
            var hours = Enumerable.Range(0, 8760).ToList();
            Assert.Equal(hours.Select(i => (object)Math.Round(Epw.Dbt(i), 1)), def.Outputs("dw", "Dry Bulb Temperature"));
            Assert.Equal(hours.Select(i => (object)(double)Epw.Rh(i)), def.Outputs("dw", "Relative Humidity"));
            Assert.Equal(hours.Select(i => (object)Epw.Wind(i)), def.Outputs("dw", "Wind Speed"));
            Assert.Equal(hours.Select(i => (object)Epw.Dir(i)), def.Outputs("dw", "Wind Direction"));
            // The four default columns are always present. Ticking Pressure inserts its output
            // between Relative Humidity and Wind Speed, which is where the column sits in the EPW
            // row.
            Assert.Equal(new[] { "Dry Bulb Temperature", "Relative Humidity", "Pressure", "Wind Speed", "Wind Direction" },
                def.Components["dw"].Params.Output.Select(p => p.Name));
            Assert.All(def.Outputs("dw", "Pressure"), p => Assert.Equal(96000.0, p));
        }

        [Fact]
        public void TimingParametersWritesEndTimeAndTheHourlyRowsFromTheStartHour()
        {
            // A comma-decimal culture must not reach the OpenFOAM text.
            var culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE, 293.15 would format as "293,15". The assertions use invariant strings,
            // so any culture-dependent formatting fails them.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var def = Host.Solve(Read(Epw.Write()) + "t = Timing Parameters\nt.Weather <- w.Weather\nt.Start Day = 10\nt.Start Hour = 6\nt.Duration (Hours) = 3\n");
                var entries = Assert.IsType<Setting>(def.Output("t", "Timing Settings")).Entries.ToList();
                var end = entries.Single(e => e.Address.ToString() == "system/controlDict");
                Assert.Equal(("endTime", 10800.0), (end.Key.ToString(), end.Value));
                string[] Rows(string file) => entries.Where(e => e.Address.ToString() == file).Select(e => (string)e.Value).ToArray();
                // Start Day 10 and Start Hour 6 select row 246. Its Dbt is 10 + 10·sin(π/2) = 20,
                // so the first Tambient row is "(0 293.15)". endTime is 3 h × 3600 = 10800.
                int start = 10 * 24 + 6;
                Assert.Equal(Enumerable.Range(0, 3).Select(i => FormattableString.Invariant($"({i * 3600} {Math.Round(Epw.Dbt(start + i), 1) + 273.15})")), Rows("0/air/Tambient"));
                // The IDN and Idif rows come from the i%24·6 and i%24·3 columns. At hours 6, 7 and
                // 8 these give 36/42/48 and 18/21/24.
                Assert.Equal(new[] { "(0 36)", "(3600 42)", "(7200 48)" }, Rows("constant/IDN"));
                Assert.Equal(new[] { "(0 18)", "(3600 21)", "(7200 24)" }, Rows("constant/Idif"));
                // Sky cover at row 246 is 246 % 11 = 4, written as the fraction 0.4.
                Assert.Equal(FormattableString.Invariant($"(0 {(start % 11) / 10.0})"), Rows("0/air/cloudCover")[0]);
                Assert.Equal(3, Rows("0/air/wambient").Length);
                var w = (Weather)def.Output("w", "Weather");
                double el = w.SolarElevation[start] * Math.PI / 180, az = w.SolarAzi[start] * Math.PI / 180;
                // The sun vector is built from elevation and azimuth: (cos el·sin az, cos el·cos
                // az, sin el).
                Assert.Equal(FormattableString.Invariant($"(0 ({Math.Cos(el) * Math.Sin(az)} {Math.Cos(el) * Math.Cos(az)} {Math.Sin(el)}))"), Rows("constant/sunPosVector")[0]);
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void TimingParametersReportsAZeroDuration()
        {
            var def = Host.Solve("t = Timing Parameters\nt.Duration (Hours) = 0\n");
            // A duration of 0 fails with this message and gives no Timing Settings output.
            Assert.Contains(def.Report(), l => l.StartsWith("t: Error:") && l.Contains("Duration cannot be smaller than 1"));
            Assert.Null(def.Output("t", "Timing Settings"));
        }

        [Fact]
        public void RelativeHumidityOfTenGramsAt25DegreesIsAboutHalf()
        {
            // At 25 °C the saturation pressure is about 3.17 kPa. A humidity ratio of 0.01 kg/kg
            // gives a vapour pressure near 1.6 kPa, so the result is about half.
            var rh = (double)Host.Solve("rh = Relative Humidity\nrh.w = 0.01\nrh.T = 298.15\n").Output("rh", "Relative Humidity");
            Assert.InRange(rh, 49, 52);
        }
    }
}
