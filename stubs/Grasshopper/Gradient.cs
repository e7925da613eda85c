// Stand-in for Grasshopper's colour gradient (Grasshopper.GUI.Gradient.GH_Gradient): its stops
// (parameters and colours) and whether it blends linearly.
using System.Collections.Generic;
using System.Drawing;

namespace Grasshopper.GUI.Gradient
{
    public class GH_Gradient
    {
        public GH_Gradient(IEnumerable<double> parameters, IEnumerable<Color> colours)
        {
            Parameters = new List<double>(parameters);
            Colours = new List<Color>(colours);
        }

        public List<double> Parameters { get; }
        public List<Color> Colours { get; }
        public bool Linear { get; set; }
    }
}
