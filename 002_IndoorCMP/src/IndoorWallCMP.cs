using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.IO;

namespace Indoor.CMP
{
    /// <summary>
    /// Indoor wall (cabin-surface) temperature for the temperature-evolution case: takes the wall
    /// temperature in Celsius — the unit people read off a thermometer — and converts it to Kelvin
    /// for the downstream <c>Indoor Case</c> component's <c>Wall Temp</c> input.
    /// </summary>
    public class IndoorWallCMP : GH_Component
    {
        public IndoorWallCMP() : base("Indoor Wall", "Wall",
            "Set the indoor wall temperature (°C) for the transported temperature field.",
            "Eddy3D", "06 | Indoor")
        { }

        /// <summary>
        /// Saved definitions find this component by its GUID, so it must never change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("6E5F7081-92A3-44B5-C657-889AABBCCDEE");

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override Bitmap Icon
        {
            get
            {
                var bytes = Properties.Resources.indoor_wall;
                if (bytes == null) return null;
                return new Bitmap(new MemoryStream(bytes));
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Temperature", "T", "Wall temperature (°C).", GH_ParamAccess.item, 20.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Wall Temperature", "WT", "Wall temperature in Kelvin for the Indoor Case component's Wall Temp input.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            // Used if the input gives nothing back; keep it matching the registered default of 20
            // °C.
            double celsius = 20.0;
            da.GetData(0, ref celsius);
            // For example, 20 °C becomes 293.15 K. No lower bound is checked, so inputs below
            // −273.15 °C give a negative Kelvin value.
            da.SetData(0, celsius + 273.15); // engine works in Kelvin; the UI speaks Celsius
        }
    }
}
