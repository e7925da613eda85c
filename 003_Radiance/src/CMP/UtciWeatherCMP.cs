/*
 * Computes an hourly UTCI series and its stress classification by gathering air temperature,
 * relative humidity, wind speed and MRT for each index. Each value comes from a manual list or,
 * where that list is empty, from arrays read out of an EPW file. SolveInstance reads the inputs,
 * chooses between EPW mode and manual mode, and sizes the series to the longest input, which is at
 * least 8760 in EPW mode. It then loops once per index through Pick and Broadcast and hands the
 * four values to Utci for the index, the category and its name. Comfort totals are produced only
 * when the series length is exactly 8760.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using MetaFOAM;

namespace Radiance.CMP
{
    /// <summary>
    /// Computes the Universal Thermal Climate Index (UTCI) and its thermal-stress
    /// category. Works from an EPW weather file, or from manual inputs with no EPW
    /// at all. When an EPW is connected it supplies wind, relative humidity, and
    /// ambient temperature; unconnected manual inputs fall back to the EPW, and
    /// manual inputs override it.
    /// In EPW mode, MRT defaults to the ambient air temperature if not connected.
    /// </summary>
    public class UtciWeatherCMP : GH_Component
    {
        /// <summary>
        /// Length of a non-leap hourly year; sets the minimum series length in EPW mode and is the
        /// only length for which comfort hours and percentage are emitted.
        /// </summary>
        private const int HoursPerYear = 8760;

        public UtciWeatherCMP()
            : base("UTCI (Weather)", "UTCIwea",
                "Universal Thermal Climate Index from weather inputs. Connect an EPW " +
                "(supplies wind, RH, ambient temp) and/or override Ambient Temp, RH, Wind, " +
                "and MRT by hand. Item or list.",
                "Eddy3D", "07 | MRT") { }

        public override Guid ComponentGuid =>
            new Guid("C4E1B6A2-9D37-4F58-8B12-7A3E9C4D5F60");

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Returns no icon when the resource is absent instead of constructing a bitmap
                // from null.
                byte[] data = Properties.Resources.Eddy_calUTCI;
                if (data == null) return null;
                using (var ms = new System.IO.MemoryStream(data))
                    return new System.Drawing.Bitmap(ms);
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("EPW", "W",
                "Path to an EPW weather file (optional). When connected, supplies Wind, " +
                "Relative Humidity, and Ambient Temperature for any of those left unconnected. " +
                "Manual inputs override the EPW.",
                GH_ParamAccess.item);
            pManager.AddNumberParameter("MRT", "M",
                "Mean radiant temperature (°C), as a single value or an hourly list. " +
                "In EPW mode, MRT defaults to the ambient (dry-bulb) air temperature when not connected.",
                GH_ParamAccess.list);
            pManager.AddNumberParameter("Ambient Temp", "T",
                "Ambient (dry-bulb) air temperature (°C), value or list. Overrides the EPW; required in manual mode (no EPW).",
                GH_ParamAccess.list);
            pManager.AddNumberParameter("Relative Humidity", "RH",
                "Relative humidity (%), value or list. Overrides the EPW; required in manual mode.",
                GH_ParamAccess.list);
            pManager.AddNumberParameter("Wind Speed", "V",
                "Wind speed at the 10 m UTCI reference height (m/s), value or list. Overrides the EPW; required in manual mode.",
                GH_ParamAccess.list);
            // All inputs are optional so that either mode can run; the completeness check for
            // manual mode happens in SolveInstance instead.
            for (int i = 0; i < pManager.ParamCount; i++)
                pManager[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("UTCI", "U", "Universal Thermal Climate Index (°C equivalent).", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Stress", "S", "Thermal-stress category: 0 = no stress, negative = cold stress, positive = heat stress.", GH_ParamAccess.list);
            pManager.AddTextParameter("Category", "C", "Thermal-stress category name.", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Comfort Hours", "H", "No-thermal-stress hours (UTCI category 0). Emitted only when a full 8760-hour series is given.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Comfort %", "%", "Percentage of comfortable hours over the year. Emitted only when a full 8760-hour series is given.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string epwPath = null;
            DA.GetData(0, ref epwPath);

            var manMrt = new List<double>();
            var manTa = new List<double>();
            var manRh = new List<double>();
            var manV = new List<double>();
            DA.GetDataList(1, manMrt);
            DA.GetDataList(2, manTa);
            DA.GetDataList(3, manRh);
            DA.GetDataList(4, manV);

            // Manual inputs always win; EPW fills only the inputs left unconnected.
            bool haveEpw = !string.IsNullOrWhiteSpace(epwPath) && System.IO.File.Exists(epwPath);
            // These stay null in manual mode; the manual-mode check below ensures every manual
            // list is non-empty there, so Pick never reaches them.
            double[] epwV = null, epwRh = null, epwTa = null;
            if (haveEpw)
            {
                try
                {
                    // A path that is blank or names no existing file does not reach here and is
                    // treated as manual mode; a parse failure stops the solve with an error and no
                    // outputs.
                    var wea = new Weather(epwPath);
                    epwV = wea.WindSpeed;
                    epwRh = wea.RelativeHumidity;
                    epwTa = wea.DryBulbTemp;
                }
                catch (Exception ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to parse EPW: " + ex.Message);
                    return;
                }
            }
            else if (manTa.Count == 0 || manRh.Count == 0 || manV.Count == 0 || manMrt.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "Without an EPW, connect all four manual inputs: Ambient Temp, Relative Humidity, Wind Speed, and MRT.");
                return;
            }

            // n is the longest input list, at least 1, and EPW mode raises it to 8760; for
            // example, 24 manual values with an EPW still give 8760 results, with the manual list
            // held at its last value after index 23.
            int n = 1;
            n = Math.Max(n, Math.Max(Math.Max(manMrt.Count, manTa.Count),
                                     Math.Max(manRh.Count, manV.Count)));
            if (haveEpw) n = Math.Max(n, HoursPerYear);

            var utci = new List<double>(n);
            var cats = new List<int>(n);
            var names = new List<string>(n);
            int comfHrs = 0;

            for (int i = 0; i < n; i++)
            {
                double t  = Pick(manTa,  epwTa,  i);
                double rh = Pick(manRh,  epwRh,  i);
                double v  = Pick(manV,   epwV,   i);
                // Manual MRT is used whenever connected; otherwise MRT equals the air temperature
                // chosen for this index, which only arises in EPW mode.
                double mrt = manMrt.Count > 0 ? Broadcast(manMrt, i) : t; // EPW: MRT ≈ air temp
                double utciValue = Utci.CalcCorrectBounds(t, rh, v, mrt);
                utci.Add(utciValue);
                int cat = Utci.ThermalStressCategory(utciValue);
                cats.Add(cat);
                names.Add(Utci.CategoryName(cat));
                // Counts hours in category 0 for the comfort outputs.
                if (cat == 0) comfHrs++;
            }

            DA.SetDataList(0, utci);
            DA.SetDataList(1, cats);
            DA.SetDataList(2, names);

            // Manual mode with an 8760-long list also qualifies; an EPW series stretched beyond
            // 8760 by a longer manual list does not.
            if (n == HoursPerYear)
            {
                DA.SetData(3, comfHrs);
                // For example, 4380 comfortable hours give 4380 / 8760 * 100 = 50.0.
                DA.SetData(4, comfHrs / (double)HoursPerYear * 100.0);
                Message = $"{(comfHrs / (double)HoursPerYear * 100.0):F1}% comfortable";
            }
            else
            {
                // A single result is shown as its value with one decimal; other lengths report
                // only the count.
                Message = n == 1 ? $"{utci[0]:F1} °C" : $"{n} values";
            }
        }

        /// <summary>
        /// Chooses the source of one variable for one index: a non-empty manual list always wins,
        /// else the EPW array clamped to its last entry, else 0.
        /// </summary>
        private static double Pick(List<double> manual, double[] epw, int i)
        {
            if (manual.Count > 0) return Broadcast(manual, i);
            if (epw != null && epw.Length > 0) return epw[Math.Min(i, epw.Length - 1)];
            return 0;
        }

        /// <summary>
        /// Repeats the last element past the end of the list, so a single value broadcasts to every
        /// index and a 3-value list gives v[2] for i = 5.
        /// </summary>
        private static double Broadcast(List<double> v, int i)
            => v.Count == 1 ? v[0] : v[Math.Min(i, v.Count - 1)];
    }
}
