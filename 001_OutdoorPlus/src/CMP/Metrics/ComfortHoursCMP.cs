using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using GUI;
using MetaFOAM;
using Radiance;

namespace OutdoorPlus.CMP.Metrics
{
    /// <summary>
    /// Comfort-hours component. Bins an hourly per-point series (e.g. UTCI, 8760 values
    /// per branch) against optional analysis periods (hour-of-year lists, one branch per
    /// period) and reports hours and percent either in a custom band [Low, High) or per
    /// UTCI thermal-stress category. With Analysis Periods unwired the whole series is
    /// evaluated as one implicit "Annual" period.
    ///
    /// Binning itself lives in MetaFOAM's helpers (<see cref="ComfortBinning"/>,
    /// <see cref="ComfortBand"/>); this component wraps them for Grasshopper trees.
    /// </summary>
    public class ComfortHoursCMP : GH_BeautifulComponent
    {
        private const string ModeCustomRange = "Custom Range";
        private const string ModeUtciCategories = "UTCI Categories";

        public ComfortHoursCMP()
          : base("Comfort Hours", "Hours",
              "Bin an hourly per-point series (e.g. UTCI) into a comfort range or the " +
              "UTCI thermal-stress categories, per analysis period, and report " +
              "hours/percent in each band. Feed it a per-point DataTree (e.g. the UTCI " +
              "component's output) and, optionally, one Analysis Period per branch (see " +
              "the Analysis Period / Analysis Period To Hours components); an unwired " +
              "period covers the whole series as one implicit Annual period.",
              "Eddy3D", "07 | MRT")
        {
        }

        public override Guid ComponentGuid => new Guid("B64BEFAC-F483-4CEE-A2FE-FF1193715D40");
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(Properties.Resources.comforthours);

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Values", "Values",
                "Hourly per-point series to bin (DataTree, one branch per point, e.g. UTCI 8760h).",
                GH_ParamAccess.tree);

            // Optional: an unwired period covers the whole series as one "Annual" period.
            pManager.AddIntegerParameter("Analysis Periods", "Periods",
                "Hour-of-year lists (DataTree, one branch per period, 1-based hours). " +
                "Unwired = one Annual period covering the whole series.",
                GH_ParamAccess.tree);
            pManager[1].Optional = true;

            // Optional: names are cosmetic -- an unwired or short list falls back to
            // "Period N" in order.
            pManager.AddTextParameter("Period Names", "Names",
                "Optional label per analysis-period branch, in branch order. Defaults to " +
                "\"Period N\" (or \"Annual\" when Analysis Periods is unwired).",
                GH_ParamAccess.list);
            pManager[2].Optional = true;

            // Dropdown: Custom Range bins Low-High; UTCI Categories bins into the UTCI
            // thermal-stress categories (Radiance.Utci) and ignores Low/High.
            // Default = Custom Range.
            pManager.AddParameter(new GH_DropdownParam(new[] { ModeCustomRange, ModeUtciCategories },
                      "Mode", "Mode",
                      "Custom Range bins Low-High; UTCI Categories bins into the 11 " +
                      "UTCI thermal-stress categories instead (Low/High are ignored).",
                      this, null, ModeCustomRange, null, false, null, null, false, false,
                      GH_ParamAccess.item, false, true, false));

            // Half-open band [Low, High), defaults 9..26.
            pManager.AddNumberParameter("Low", "Low",
                "Band lower bound, inclusive. Ignored in UTCI Categories mode.",
                GH_ParamAccess.item, 9.0);
            pManager[4].Optional = true;
            pManager.AddNumberParameter("High", "High",
                "Band upper bound, exclusive. Ignored in UTCI Categories mode.",
                GH_ParamAccess.item, 26.0);
            pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Point", "Point",
                "Index of the point/probe (0-based, branch order of Values).", GH_ParamAccess.list);
            pManager.AddTextParameter("Period", "Period",
                "Analysis-period name this row was evaluated over.", GH_ParamAccess.list);
            pManager.AddNumberParameter("% In Band", "Pct",
                "Percent of evaluated hours falling in the band/category.", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Hours In Band", "InBand",
                "Count of evaluated hours falling in the band/category.", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Hours Evaluated", "Evaluated",
                "Count of hours evaluated for this point/period (present, non-NaN samples).", GH_ParamAccess.list);
            pManager.AddTextParameter("Label", "Label",
                "Band label (Custom Range) or UTCI category name (UTCI Categories).", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // ---- Inputs ------------------------------------------------------
            GH_Structure<GH_Number>? valuesTree;
            if (!DA.GetDataTree(0, out valuesTree) || valuesTree is null || valuesTree.PathCount == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Connect an hourly per-point Values tree.");
                return;
            }

            GH_Structure<GH_Integer> periodsTree;
            DA.GetDataTree(1, out periodsTree);
            // An unwired optional tree may come back null. Replacing it with an empty structure
            // lets BuildPeriods treat both cases as "no periods" and fall back to the single
            // Annual period.
            if (periodsTree is null) periodsTree = new GH_Structure<GH_Integer>();

            var names = new List<string>();
            DA.GetDataList(2, names);

            var mode = ModeCustomRange;
            // The mode is compared against the dropdown strings by exact match. Any other text
            // therefore falls through to Custom Range in the computation, while also skipping the
            // Low/High check.
            DA.GetData(3, ref mode);

            // Low/High are only validated in Custom Range mode; UTCI Categories mode
            // ignores them.
            double low = 9.0, high = 26.0;
            DA.GetData(4, ref low);
            DA.GetData(5, ref high);
            // Equal bounds are rejected as well, because the half-open band [Low, Low) can never
            // contain a value. In UTCI Categories mode the bounds are read but never checked or
            // used.
            if (mode == ModeCustomRange && high <= low)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "High must be greater than Low.");
                return;
            }

            // ---- Build flat period list ---------------------------------------
            // One entry per Analysis Periods branch (or one implicit Annual period).
            var periods = BuildPeriods(periodsTree, names);

            // ---- Compute -----------------------------------------------------
            var outPoint = new List<int>();
            var outPeriod = new List<string>();
            var outPct = new List<double>();
            var outInBand = new List<int>();
            var outEvaluated = new List<int>();
            var outLabel = new List<string>();
            var perPointHeadline = new List<double>();

            for (int pi = 0; pi < valuesTree.PathCount; pi++)
            {
                // Null items become NaN rather than being dropped, so each value keeps its
                // position in the branch. That matters because hour-of-year lists index into the
                // series by position. The Evaluated output describes NaN samples as not counted.
                IReadOnlyList<double> series = valuesTree.Branches[pi]
                    .Select(v => v?.Value ?? double.NaN)
                    .ToList();
                // Each point is evaluated against every period, so rows come out point-major. For
                // example, 3 points and 2 periods give 6 Custom Range rows in the order (p0,P1),
                // (p0,P2), (p1,P1), and so on.
                foreach (var (periodName, hoursOfYear) in periods)
                {
                    // Custom Range adds one row per period; UTCI Categories adds one row
                    // per category present in that period.
                    double headline = mode == ModeUtciCategories
                        ? AddUtciCategoryRows(series, hoursOfYear, pi, periodName,
                              outPoint, outPeriod, outPct, outInBand, outEvaluated, outLabel)
                        : AddCustomRangeRow(series, hoursOfYear, low, high,
                              pi, periodName, outPoint, outPeriod, outPct, outInBand, outEvaluated, outLabel);
                    // One headline value is recorded per point and period pair, regardless of how
                    // many rows that pair produced or how many hours it evaluated.
                    perPointHeadline.Add(headline);
                }
            }

            DA.SetDataList(0, outPoint);
            DA.SetDataList(1, outPeriod);
            DA.SetDataList(2, outPct);
            DA.SetDataList(3, outInBand);
            DA.SetDataList(4, outEvaluated);
            DA.SetDataList(5, outLabel);

            // The plain average weights every point and period pair equally. For example, a pair
            // at 100% over 10 hours and a pair at 0% over 8760 hours average to 50%. An empty list
            // gives 0, not NaN.
            double total = perPointHeadline.Count > 0 ? perPointHeadline.Average() : 0;
            // The component's single headline number: the average over all points and
            // periods, on a 0-100 scale.
            Message = $"{total:F0}% comfortable";
        }

        /// <summary>
        /// Custom Range mode: one row per period for the half-open band [Low, High).
        /// Returns % In Band (used for the Message headline's average).
        /// </summary>
        private static double AddCustomRangeRow(
            IReadOnlyList<double> series, IReadOnlyList<int> hoursOfYear,
            double low, double high,
            int point, string periodName,
            List<int> points, List<string> periodOut, List<double> percents,
            List<int> hoursInBand, List<int> hoursEvaluated, List<string> labels)
        {
            // The label uses up to one decimal place, so the defaults 9 and 26 render as "[9,
            // 26)", and a Low of 9.25 would render as "9.3".
            var band = new ComfortBand($"[{low:0.#}, {high:0.#})", low, high);
            BandResult r = ComfortBinning.BinByPeriod(series, hoursOfYear, band);

            points.Add(point);
            periodOut.Add(periodName);
            percents.Add(r.PercentInBand);
            hoursInBand.Add(r.HoursInBand);
            hoursEvaluated.Add(r.HoursEvaluated);
            labels.Add(r.Label);

            return r.PercentInBand;
        }

        /// <summary>
        /// UTCI Categories mode (MetaFOAM.ComfortBinning.CountByClassifier + Radiance.Utci):
        /// one row per period per category present in that period's data (categories
        /// with 0 hours are skipped). Labels come from Radiance.Utci.CategoryName.
        ///
        /// Returns the percent of evaluated hours in category 0 for the Message headline.
        /// </summary>
        private static double AddUtciCategoryRows(
            IReadOnlyList<double> series, IReadOnlyList<int> hoursOfYear,
            int point, string periodName,
            List<int> points, List<string> periodOut, List<double> percents,
            List<int> hoursInBand, List<int> hoursEvaluated, List<string> labels)
        {
            ClassifierBinResult r = ComfortBinning.CountByClassifier(series, hoursOfYear, Radiance.Utci.ThermalStressCategory);

            // Iterate in category id order, skipping zero-count categories --
            // dictionary iteration order is otherwise unspecified.
            foreach (int categoryId in r.HoursByCategory.Keys.OrderBy(c => c))
            {
                int hoursInCategory = r.HoursByCategory[categoryId];
                if (hoursInCategory == 0) continue;
                points.Add(point);
                periodOut.Add(periodName);
                // The percent is taken relative to the evaluated hours of this period, not the
                // length of the period's hour list. For example, 438 hours in a category out of
                // 8760 evaluated gives 5.0.
                percents.Add((double)hoursInCategory / r.HoursEvaluated * 100.0);
                hoursInBand.Add(hoursInCategory);
                // The evaluated count is repeated on every category row of the same point and
                // period, so summing this output over categories overcounts.
                hoursEvaluated.Add(r.HoursEvaluated);
                labels.Add(Radiance.Utci.CategoryName(categoryId));
            }

            // Headline number = category 0's percent, 0 when no hours were evaluated.
            int outOfRangeHours = r.HoursByCategory.TryGetValue(0, out int ooh) ? ooh : 0;
            return r.HoursEvaluated > 0 ? ((double)outOfRangeHours / r.HoursEvaluated * 100.0) : 0;
        }

        /// <summary>
        /// Builds one flat (periodName, hour-of-year list) entry per Analysis Periods
        /// branch, in branch order. Each entry is named from Period Names at the same
        /// index, falling back to "Period N" when that name is missing or blank.
        ///
        /// Empty tree = one implicit "Annual" period covering the whole series.
        /// </summary>
        private static List<(string periodName, IReadOnlyList<int> hoursOfYear)> BuildPeriods(
            GH_Structure<GH_Integer> periodsTree, IReadOnlyList<string> periodNames)
        {
            if (periodsTree.PathCount == 0)
            {
                // The null hour list is passed straight to the binning helpers, which are relied
                // on to read it as the whole series. Every consumer of these entries must accept
                // null.
                return new List<(string, IReadOnlyList<int>)>
                {
                    ("Annual", null!),  // null = whole series
                };
            }

            // Entries keep branch order, which is also the order of names and of output rows.
            var result = new List<(string, IReadOnlyList<int>)>(periodsTree.PathCount);
            for (int bi = 0; bi < periodsTree.PathCount; bi++)
            {
                // A name is taken only when it exists at the same index and is not blank. Extra
                // names beyond the branch count are ignored, and the fallback number is 1-based.
                // For example, branch 2 without a name becomes "Period 3".
                var periodName = (bi < periodNames.Count && !string.IsNullOrWhiteSpace(periodNames[bi]))
                    ? periodNames[bi]
                    : $"Period {bi + 1}";

                // The hour values are copied as given, with no range check or de-duplication here.
                // Their interpretation, including the 1-based convention stated on the input, is
                // left to the binning helpers.
                var hours = periodsTree.Branches[bi].Select(v => v.Value).ToList();

                result.Add((periodName, hours!));
            }
            return result;
        }
    }
}
