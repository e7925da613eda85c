/*
 * Computes hourly UTCI for each probe from a simulation MRT data tree, an optional annual wind
 * field and annual air temperature and relative humidity lists, then counts the hours that fall in
 * the no-thermal-stress category. SolveInstance validates the inputs, limits the run to the hours
 * shared by the weather lists, and processes probes in parallel. Each parallel iteration writes
 * only its own slot of utciResults and comfortHours, so no locking is needed. A sequential pass
 * then builds the output tree on path {i}, the counts and the percentages, and sets the component
 * message to the mean percentage.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using MetaFOAM;

namespace Radiance.CMP
{
    /// <summary>
    /// Hourly simulation UTCI — UTCI driven by the per-probe outputs of a Grasshopper simulation: MRT and wind-speed data trees,
    /// plus air temperature and relative humidity. Counts comfortable hours per probe.
    /// </summary>
    public class UtciCMP : GH_Component
    {
        private const int HoursPerYear = 365 * 24;

        public UtciCMP() : base(
            "UTCI (Simulation)",
            "UTCIsim",
            "Compute annual per-probe UTCI from simulation outputs: MRT and wind-speed data trees, plus air temperature and relative humidity. For a weather-only calculator, use \"UTCI (Weather)\".",
            "Eddy3D",
            "07 | MRT")
        { }

        public override Guid ComponentGuid => new Guid("A7B3D4E5-8F91-4C62-BD73-5E6F7A8B9C01");
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override Bitmap Icon
        {
            get
            {
                var bytes = Properties.Resources.Eddy_calUTCI;
                if (bytes == null) return null;
                return new Bitmap(new System.IO.MemoryStream(bytes));
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("MRT", "M", "DataTree of annual MRT values {probe}(8760). Each branch = one probe.", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Wind Speed", "V",
                "Annual per-probe wind field from the Wind Factors component (its Wind Speed output). Pedestrian-height speeds are lifted to the 10 m UTCI reference. Defaults to calm (0.5 m/s) when not connected.",
                GH_ParamAccess.item);
            pManager[1].Optional = true;
            pManager.AddNumberParameter("Air Temperature", "T", "Annual hourly ambient air temperature (8760 values, °C).", GH_ParamAccess.list);
            pManager.AddNumberParameter("Relative Humidity", "RH", "Annual hourly relative humidity (8760 values, %).", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("UTCI", "U", "DataTree {probe}(8760 hourly UTCI values).", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Comfort Hours", "H", "No-thermal-stress hours per probe.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Comfort %", "%", "Comfort percentage per probe.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Simulation MRT (Tmrt) data tree: one branch per probe, one value per hour.
            if (!DA.GetDataTree<GH_Number>(0, out GH_Structure<GH_Number> mrtTree)) return;

            // Annual per-probe wind field (optional) from the Wind Factors component — Wind Speed output (V).
            object windInput = null;
            DA.GetData(1, ref windInput);
            // Unwrapping happens before the null test below, so windInput stays null only when
            // nothing arrived on the input.
            if (windInput is GH_ObjectWrapper wrapper) windInput = wrapper.Value;
            var windField = windInput as AnnualWindField;

            var airTemp = new List<double>();
            var relHumidity = new List<double>();
            if (!DA.GetDataList(2, airTemp) || airTemp.Count == 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Connect annual hourly Air Temperature (°C)."); return; }
            if (!DA.GetDataList(3, relHumidity) || relHumidity.Count == 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Connect annual hourly Relative Humidity (%)."); return; }

            // For example, 8760 temperatures and 8000 humidities give 8000 computed hours, along
            // with this remark.
            int weatherHours = Math.Min(airTemp.Count, relHumidity.Count);
            if (weatherHours < HoursPerYear)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"Air Temperature / Relative Humidity have {weatherHours} hours (< {HoursPerYear}); computing the overlapping hours.");

            // Each branch counts as one probe in branch order, and the wind field is matched by
            // that position rather than by path.
            int probeCount = mrtTree.PathCount;
            if (probeCount == 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No MRT data."); return; }

            // No wind → calm 0.5 m/s fallback for every probe. Wired but didn't arrive → explain.
            bool hasWind = windField != null && windField.ProbeCount > 0;
            // With nothing connected, only a remark is shown; a connected object that is not a
            // usable AnnualWindField raises a warning instead.
            if (windInput == null)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "No wind field connected — UTCI is using a calm 0.5 m/s for every probe. Connect the Wind Speed (V) output of the Wind Factors component to include your CFD wind.");
            else if (!hasWind)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The Wind Speed (V) input was not recognized as a wind field (expected the Wind Speed output of the Wind Factors component); UTCI is falling back to a calm 0.5 m/s. Check the wiring.");

            // V is modeled at pedestrian height. UTCI's wind reference is 10 m, so lift it with a
            // constant log-profile factor.
            double windProfileMultiplier = Math.Log(1000.0) / Math.Log(180.0);

            // The multiplier above is ln 1000 / ln 180 ≈ 1.33, so a simulated 2 m/s becomes about
            // 2.66 m/s; the 0.5 m/s fallback is used as it is, without this lift.
            var utciResults = new float[probeCount][];
            var comfortHours = new int[probeCount];
            Parallel.For(0, probeCount, i =>
            {
                var branch = mrtTree.Branches[i];
                // A branch shorter than the weather lists cuts this probe's hours, so output
                // branches can differ in length.
                int validHours = Math.Min(branch.Count, weatherHours);
                utciResults[i] = new float[validHours];

                // No velocity data → calm (0.5 m/s) fallback. Otherwise the per-probe 8760 wind in branch position i.
                bool hasProbeWind = hasWind && i < windField.ProbeCount && windField.Speeds[i] != null && windField.Speeds[i].Length >= validHours;

                // A probe whose index lies beyond the field, or whose speed array is shorter than
                // validHours, alone falls back to 0.5 m/s, and no message reports it.
                for (int t = 0; t < validHours; t++)
                {
                    double tmrt = branch[t].Value;
                    double windSpeed = hasProbeWind ? windField.Speeds[i][t] * windProfileMultiplier : 0.5;
                    double utci = Utci.CalcCorrectBounds(airTemp[t], relHumidity[t], windSpeed, tmrt);
                    // Only category 0 counts as comfortable.
                    if (Utci.ThermalStressCategory(utci) == 0) comfortHours[i]++;
                    utciResults[i][t] = (float)utci;
                }
            });

            // Assemble outputs
            var utciTree = new Grasshopper.DataTree<GH_Number>();
            var comfortCounts = new int[probeCount];
            var comfortPerc = new double[probeCount];

            for (int i = 0; i < probeCount; i++)
            {
                var path = new GH_Path(i);
                // Values were stored as float, so the output tree carries float precision.
                foreach (var v in utciResults[i]) utciTree.Add(new GH_Number(v), path);
                comfortCounts[i] = comfortHours[i];
                // The divisor is always 8760, not validHours, so 4380 comfortable hours out of
                // 5000 computed hours reports 50%, not 87.6%.
                comfortPerc[i] = comfortHours[i] / (double)HoursPerYear * 100.0;
            }

            DA.SetDataTree(0, utciTree);
            DA.SetDataList(1, comfortCounts);
            DA.SetDataList(2, comfortPerc);

            // probeCount is above zero here because of the earlier return, so this is the plain
            // mean of the per-probe percentages.
            double avgPerc = probeCount > 0 ? comfortPerc.Sum() / probeCount : 0;
            Message = $"{avgPerc:F1}% comfortable";
        }
    }
}
