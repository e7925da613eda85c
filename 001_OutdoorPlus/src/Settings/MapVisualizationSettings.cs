/*
 * Holds the value range, legend and colour options for a map visualization. The constructor
 * assigns a default gradient, so Gradient is non-null unless a caller sets it to null.
 */
using Grasshopper.GUI.Gradient;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Drawing;

namespace OutdoorPlus.Settings
{
    public class MapVisualizationSettings
    {
        public MapVisualizationSettings()
        {
            this.Gradient = DefaultGradient();
        }

        /// <summary>
        /// The default is int.MaxValue widened to a double, 2147483647, while MinValue defaults to
        /// 0.
        /// </summary>
        public double MaxValue { get; set; } = int.MaxValue;

        public int LegendCount { get; set; } = 5;

        public GH_Gradient Gradient { get; set; }

        public double MinValue { get; set; }

        public Curve LegendBound { get; set; }

        public bool LabelValues { get; set; }

        public string LegendTitle { get; set; } = "Legend";

        public double TitleFontScale { get; set; } = 1;

        public Interval LineWidthRange { get; set; } = new Interval(1, 10);
        /// <summary>
        /// Returns a new linear two-stop gradient on every call. Both stops use the same colour,
        /// with alpha 70 at 0.0 and 255 at 1.0, so only opacity changes across the range.
        /// </summary>
        public static GH_Gradient DefaultGradient()
        {
            Color color = Color.FromArgb(0xEA, 0x26, 0x00);

            var gradient = new GH_Gradient(
                new List<double> { 0.0, 1.0 },
                new List<Color> { Color.FromArgb(70, color), Color.FromArgb(255, color) }
            );

            gradient.Linear = true;

            return gradient;
        }
    }
}
