using System;
using System.Collections.Generic;

namespace MetaFOAM
{
    /// <summary>A named comfort band, the half-open interval [Low, High).</summary>
    public class ComfortBand
    {
        public ComfortBand(string label, double low, double high)
        {
            Label = label;
            Low = low;
            High = high;
        }

        public string Label { get; }
        public double Low { get; }
        public double High { get; }

        public bool Contains(double value) => value >= Low && value < High;
    }

    /// <summary>Hours of a period that fell in a band, out of the hours evaluated.</summary>
    public class BandResult
    {
        public string Label { get; set; }
        public int HoursInBand { get; set; }
        public int HoursEvaluated { get; set; }

        /// <summary>0 to 100; 0 when no hour was evaluated.</summary>
        public double PercentInBand => HoursEvaluated > 0 ? 100.0 * HoursInBand / HoursEvaluated : 0;
    }

    /// <summary>Hours of a period per category of a classifier, out of the hours evaluated.</summary>
    public class ClassifierBinResult
    {
        public Dictionary<int, int> HoursByCategory { get; } = new Dictionary<int, int>();
        public int HoursEvaluated { get; set; }
    }

    /// <summary>
    /// Bins an hourly series over a period: a null period is the whole series, otherwise a list of
    /// 1-based hours of the year. Hours outside the series and NaN samples are not evaluated.
    /// </summary>
    public static class ComfortBinning
    {
        public static BandResult BinByPeriod(IReadOnlyList<double> series, IReadOnlyList<int> hours, ComfortBand band)
        {
            var result = new BandResult { Label = band.Label };
            foreach (var v in Samples(series, hours))
            {
                result.HoursEvaluated++;
                if (band.Contains(v)) result.HoursInBand++;
            }
            return result;
        }

        public static ClassifierBinResult CountByClassifier(IReadOnlyList<double> series, IReadOnlyList<int> hours, Func<double, int> classify)
        {
            var result = new ClassifierBinResult();
            foreach (var v in Samples(series, hours))
            {
                result.HoursEvaluated++;
                int category = classify(v);
                result.HoursByCategory[category] = result.HoursByCategory.TryGetValue(category, out var n) ? n + 1 : 1;
            }
            return result;
        }

        static IEnumerable<double> Samples(IReadOnlyList<double> series, IReadOnlyList<int> hours)
        {
            if (hours == null)
            {
                foreach (var v in series) if (!double.IsNaN(v)) yield return v;
                yield break;
            }
            foreach (var h in hours)
                if (h >= 1 && h <= series.Count && !double.IsNaN(series[h - 1])) yield return series[h - 1];
        }
    }
}
