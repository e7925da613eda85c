/*
 * Packs the four user inputs into one MrtSettings object and outputs it wrapped in a
 * GH_ObjectWrapper for the MRT component. That component casts the wire value to MrtSettings and
 * falls back to defaults if the cast fails. Before a run it sets UseDockerEngines on the received
 * object from its own Engine dropdown. Only the reflections flag enters the MRT input hash, so
 * changing wind scaling or the face cutoff does not by itself make it load different cached
 * results.
 */
using System;
using System.Drawing;
using System.IO;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Radiance.Engines;
namespace Radiance.CMP
{
    /// <summary>
    /// User-facing configuration for the comfort analysis — wind scaling, the small
    /// face cutoff, the Radiance reflections toggle and the EnergyPlus surface toggle.
    /// Output wire carries an MrtSettings for the MRT component.
    /// </summary>
    public class MrtSettingsCMP : GH_Component
    {
        public MrtSettingsCMP() : base("MRT Settings", "Settings",
            "Configuration for the MRT + UTCI analysis.", "Eddy3D", "07 | MRT") { }
        public override Guid ComponentGuid => new Guid("D8C3B4E2-5F60-4172-BC33-3E4F5A6B7C82");
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override Bitmap Icon
        {
            get
            {
                var bytes = Properties.Resources.Eddy_MRT_Sim_Settings;
                if (bytes == null) return null;
                using (var ms = new MemoryStream(bytes)) return new Bitmap(ms);
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Wind Scaling", "W",
                "Factor applied to weather wind speed when a probe has no CFD wind.",
                GH_ParamAccess.item, 1.0);
            // The cutoff is an area in m²; at the 0.1 default, a 0.05 m² face is ignored by the
            // thermal model.
            pManager.AddNumberParameter("Small Face Cutoff", "F",
                "Faces below this area (m²) are ignored by the thermal model.",
                GH_ParamAccess.item, 0.1);
            pManager.AddBooleanParameter("Radiance Reflections", "Rad",
                "High-fidelity shortwave via the Radiance DDS chain (true) vs the pure-C# raycast (false). Requires a Radiance install (or Use Docker).",
                GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("EnergyPlus Surfaces", "EP",
                "Surface temperatures from EnergyPlus (true) vs ambient (false). Requires an EnergyPlus install (or the Docker engine on the MRT component).",
                GH_ParamAccess.item, false);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Settings", "S", "MRT settings for the MRT component.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            // The local defaults match the registered input defaults, so each value stays the same
            // if GetData leaves it untouched.
            double wind = 1.0;  da.GetData(0, ref wind);
            double cutoff = 0.1; da.GetData(1, ref cutoff);
            bool rad = false;   da.GetData(2, ref rad);
            bool ep = false;    da.GetData(3, ref ep);
            // Values pass through unchanged, with no clamping, so any range rules belong to the
            // code that consumes MrtSettings.
            var s = new MrtSettings
            {
                ComputeReflectionsAndDiffuseRadiation = rad,
                ComputeSurfaceTemperatureEnergyPlus = ep,
                WindScalingFactor = wind,
                SmallFaceCutoff = cutoff
            };
            da.SetData(0, new GH_ObjectWrapper(s));
        }
    }
}
