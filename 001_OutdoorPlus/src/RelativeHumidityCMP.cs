/*
 * Converts a humidity ratio and a temperature at a given pressure into relative humidity in
 * percent through ComputeRelativeHumidity, which other code can also call directly.
 */
using System;
using Grasshopper.Kernel;

namespace OutdoorPlus
{
    public class RelativeHumidityCMP : GH_Component
    {
        public RelativeHumidityCMP()
          : base("Relative Humidity", "RH",
              "Convert specific humidity (w) and temperature (T) to relative humidity (%).\nOutdoorPlus",
              "Eddy3D", "13 | Outdoor+ · Simulation")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        public override Guid ComponentGuid => new Guid("A7E3C1D4-8F2B-4E6A-9D5C-3B1F7A2E8C4D");

        protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(OutdoorPlus.Properties.Resources.relative_humidity);

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Specific Humidity", "w", "Specific humidity in kg/kg (from OpenFOAM field 'w').", GH_ParamAccess.item);
            pManager.AddNumberParameter("Temperature", "T", "Air temperature in Kelvin (from OpenFOAM field 'T').", GH_ParamAccess.item);
            // When Pressure is unconnected, the 101325 Pa default is used.
            pManager.AddNumberParameter("Pressure", "P", "Atmospheric pressure in Pa. Optional; default is 101325 Pa.", GH_ParamAccess.item, 101325.0);
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Relative Humidity", "RH", "Relative humidity in percent (0–100%).", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double w = 0, T = 0, P = 101325;
            if (!DA.GetData(0, ref w)) return;
            if (!DA.GetData(1, ref T)) return;
            DA.GetData(2, ref P);

            // NaN on either main input yields NaN instead of a clamped number.
            if (double.IsNaN(w) || double.IsNaN(T))
            {
                DA.SetData(0, double.NaN);
                return;
            }

            double rh = ComputeRelativeHumidity(w, T, P);
            DA.SetData(0, rh);
        }

        /// <summary>
        /// Divides vapour pressure w·P/(0.622 + w) by a Magnus-form saturation pressure. Example: T
        /// = 293.15 K gives tC = 20 and pSat of about 2333 Pa; with w = 0.01 and P = 101325, vapour
        /// pressure is about 1603 Pa, so RH comes out near 68.7 %.
        /// </summary>
        public static double ComputeRelativeHumidity(double w, double tKelvin, double pressure)
        {
            double tC = tKelvin - 273.15;
            double pSat = 610.94 * Math.Exp(17.625 * tC / (tC + 243.04));
            double rh = (w * pressure / (0.622 + w)) / pSat * 100.0;
            // Clamped to 0–100, so inputs that would give a supersaturated or negative value read
            // as 100 or 0.
            return Math.Max(0.0, Math.Min(100.0, rh));
        }
    }
}
