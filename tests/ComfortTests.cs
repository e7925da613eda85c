/*
 * Exercises the thermal comfort components by solving small text definitions through Host.Solve
 * and reading their named outputs, and calls ComfortBinning directly for the hour counting. Each
 * definition declares components with "name = Type" lines and sets inputs with "name.Input =
 * value" lines, so one call creates and solves everything before any assertion reads Output or
 * Outputs. Several checks compare two components with each other instead of against fixed numbers,
 * such as CalcPET against Thermal Comfort's PET, or a manual UTCI against one hour of an EPW year.
 * One test writes a component to a GH_LooseChunk and reads it back.
 */
using System;
using System.Linq;
using GH_IO.Serialization;
using MetaFOAM;
using Xunit;

namespace Tests
{
    public class ComfortTests
    {
        [Fact]
        public void ThermalComfortComputesHeatIndexUtciAndPet()
        {
            // h switches its metric to Heat Index, u gives no Metric line and is checked as the
            // UTCI case, and p switches to PET, all in one definition.
            var def = Host.Solve("h = Thermal Comfort\nh.Metric = Heat Index\nh.Ta = 30\nh.RH = 70\n" +
                "u = Thermal Comfort\nu.Wind Speed = 0.5\nu.MRT = 20\np = Thermal Comfort\np.Metric = PET");
            // Precision 0 rounds both sides to whole numbers, so any heat index that rounds to 35
            // passes for 30 °C at 70% RH.
            Assert.Equal(35.0, (double)def.Output("h", "Value"), 0);
            Assert.Equal(20.0, (double)def.Output("u", "Value"), 0);
            Assert.Equal("No thermal stress", def.Output("u", "Stress"));
            Assert.InRange((double)def.Output("p", "Value"), 10, 25);
            Assert.Contains("stress (", (string)def.Output("p", "Stress"));
            // The input list follows the metric: PET adds personal inputs such as Age, while Heat
            // Index has no MRT input.
            Assert.Contains("Age", def.Components["p"].Params.Input.Select(i => i.Name));
            Assert.DoesNotContain("MRT", def.Components["h"].Params.Input.Select(i => i.Name));
        }

        [Fact]
        public void HeatIndexOutsideTheHumidityRangeReportsTheErrorAndNoValue()
        {
            // RH 150 is outside the range the heat index accepts, so Value stays null and the
            // report carries an error line prefixed with the component name.
            var def = Host.Solve("h = Thermal Comfort\nh.Metric = Heat Index\nh.Ta = 30\nh.RH = 150");
            Assert.Null(def.Output("h", "Value"));
            Assert.Contains(def.Report(), l => l.StartsWith("h: Error: Heat Index calculation failed: "));
        }

        [Fact]
        public void CalcPetGivesThermalComfortsPetForTheSameInputs()
        {
            var def = Host.Solve("p = Thermal Comfort\np.Metric = PET\nc = CalcPET\nc.WS = 0.5");
            // Only WS is set on c, so this relies on CalcPET's other defaults matching p's; the
            // two PET values must agree to nine decimal places.
            Assert.Equal((double)def.Output("p", "Value"), (double)def.Output("c", "PET"), 9);
            Assert.Equal("Not Comfortable", def.Output("c", "Comfort"));
        }

        [Fact]
        public void PetStressFollowsTheTemperateOrHumidTableAndParsesEveryNamedOption()
        {
            // t and h differ only in Climate, so the same PET gets a different label from the
            // Temperate and Humid tables; a only checks that the named Sex and Pos options parse
            // without an error.
            var def = Host.Solve("t = CalcPET\nt.WS = 0.5\nh = CalcPET\nh.WS = 0.5\nh.Climate = Humid\na = CalcPET\na.Sex = Average\na.Pos = Crouching");
            Assert.Equal("Slight cold stress", def.Output("t", "Thermal Stress"));  // PET near 18 in the Temperate table
            Assert.Equal("Strong cold stress", def.Output("h", "Thermal Stress"));
            Assert.NotNull(def.Output("a", "PET"));
            Assert.DoesNotContain(def.Report(), l => l.Contains("Error"));
        }

        [Fact]
        public void PetWhoseBodyBalanceDoesNotConvergeReportsSolverFailed()
        {
            // A height of zero keeps the body heat balance from converging, which the component
            // reports as a value and a label, not as an error.
            var def = Host.Solve("c = CalcPET\nc.Ht = 0");
            // Assert.Equal treats NaN as equal to NaN, so this checks that the value is NaN
            // itself.
            Assert.Equal(double.NaN, (double)def.Output("c", "PET"));
            Assert.Equal("Solver Failed", def.Output("c", "Thermal Stress"));
            Assert.DoesNotContain(def.Report(), l => l.Contains("Error"));
        }

        [Fact]
        public void ThermalComfortKeepsItsMetricThroughWriteAndRead()
        {
            var def = Host.Solve("p = Thermal Comfort\np.Metric = PET");
            // The active metric is saved under the key ActiveMetric; reading the chunk into a
            // component of a new Definition must restore PET's inputs, such as Climate, before any
            // solve.
            var chunk = new GH_LooseChunk("component");
            def.Components["p"].Write(chunk);
            Assert.Equal("PET", chunk.GetString("ActiveMetric"));
            var reread = new Example.Definition();
            reread.Add("p", "Thermal Comfort").Read(chunk);
            Assert.Contains("Climate", reread.Components["p"].Params.Input.Select(i => i.Name));
            reread.Solve();
            Assert.Contains("Core Temperature", (string)reread.Output("p", "Details"));
        }

        [Fact]
        public void ComfortHoursCountsTheBandAndTheUtciCategories()
        {
            // The default band of r holds 10 and 20 but not 5 or 30, giving 2 of 4 hours, or 50%.
            // The values of k straddle 9 and 26: 8.99 is slight cold stress, 9 and 25.99 are no
            // thermal stress and 26 is slight heat stress, so the comfortable category includes 9
            // and excludes 26.
            var def = Host.Solve("r = Comfort Hours\nr.Values = 5 ; 10 ; 20 ; 30\n" +
                "k = Comfort Hours\nk.Mode = UTCI Categories\nk.Values = 8.99 ; 9 ; 25.99 ; 26");
            Assert.Equal(50.0, def.Output("r", "% In Band"));
            Assert.Equal(2, def.Output("r", "Hours In Band"));
            Assert.Equal(4, def.Output("r", "Hours Evaluated"));
            Assert.Equal(new object[] { "Slight cold stress", "No thermal stress", "Slight heat stress" }, def.Outputs("k", "Label"));
            // There is one count per category present, in the same order as the labels.
            Assert.Equal(new object[] { 1, 2, 1 }, def.Outputs("k", "Hours In Band"));
        }

        [Fact]
        public void ComfortBinningTakesANullPeriodAsTheSeriesAndHoursAsOneBasedSkippingNaN()
        {
            // The NaN at index 2 is skipped, so with no period four of five hours are evaluated,
            // and 10 and 20 fall in the 9 to 26 band.
            var series = new[] { 5.0, 10, double.NaN, 20, 30 };
            var band = new ComfortBand("b", 9, 26);
            var all = ComfortBinning.BinByPeriod(series, null, band);
            Assert.Equal((2, 4, 50.0), (all.HoursInBand, all.HoursEvaluated, all.PercentInBand));
            // Period hours are one-based: 1, 2 and 3 select 5, 10 and NaN, so two hours are
            // evaluated and only 10 is in the band.
            var some = ComfortBinning.BinByPeriod(series, new[] { 1, 2, 3 }, band);
            Assert.Equal((1, 2), (some.HoursInBand, some.HoursEvaluated));
            // Hours 4 and 5 hold 20 and 30, which the classifier puts in categories 0 and 1, one
            // hour each.
            var cats = ComfortBinning.CountByClassifier(series, new[] { 4, 5 }, v => v < 26 ? 0 : 1);
            Assert.Equal(2, cats.HoursEvaluated);
            Assert.Equal(new[] { 0, 1 }, cats.HoursByCategory.Keys.OrderBy(k => k));
        }

        [Fact]
        public void UtciWeatherReadsAnEpwYearOrOneManualValue()
        {
            var epw = Epw.Write();
            double ta = Math.Round(Epw.Dbt(107), 1);  // hour 107 by hand: MRT is the air temperature in EPW mode
            // Invariant formatting keeps decimal points in the values written into the definition
            // text; m gives T and MRT the same rounded air temperature to match EPW mode.
            var def = Host.Solve(FormattableString.Invariant($"w = UTCI (Weather)\nw.EPW = {epw}\nm = UTCI (Weather)\nm.MRT = {ta}\nm.T = {ta}\nm.RH = {Epw.Rh(107)}\nm.V = {Epw.Wind(107)}"));
            var utci = def.Outputs("w", "UTCI").Cast<double>().ToList();
            Assert.Equal(8760, utci.Count);
            Assert.Equal(8760, def.Outputs("w", "Category").Count);
            Assert.Equal((double)def.Output("m", "UTCI"), utci[107], 9);
            // Stress code 0 counts as comfortable; dividing by 87.6 turns a count out of 8760
            // hours into a percentage.
            int comfortable = def.Outputs("w", "Stress").Count(s => (int)s == 0);
            Assert.Equal(comfortable, def.Output("w", "Comfort Hours"));
            Assert.Equal(comfortable / 87.6, (double)def.Output("w", "Comfort %"), 9);
            Assert.Single(def.Outputs("m", "UTCI"));
        }

        [Fact]
        public void UtciSimulationGivesAYearPerProbeAndItsComfortHours()
        {
            // Formats 8760 values with invariant culture and joins them with " ; ", the separator
            // the definition text uses for list inputs.
            string List(Func<int, double> f) => string.Join(" ; ", Enumerable.Range(0, 8760).Select(i => f(i).ToString(System.Globalization.CultureInfo.InvariantCulture)));
            // MRT alternates 20 and 60 at a constant 20 °C and 50% RH, so only the even hours,
            // 4380 of 8760, are comfortable, which is 50%.
            var def = Host.Solve($"s = UTCI (Simulation)\ns.MRT = {List(i => i % 2 == 0 ? 20 : 60)}\ns.T = {List(i => 20)}\ns.RH = {List(i => 50)}");
            Assert.Equal(8760, def.Outputs("s", "UTCI").Count);
            Assert.Equal(4380, def.Output("s", "Comfort Hours"));
            Assert.Equal(50.0, def.Output("s", "Comfort %"));
        }
    }
}
