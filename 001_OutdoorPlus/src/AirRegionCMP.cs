/*
 * Wraps optional ABL settings into an AirRegion object for the case. SolveInstance copies whatever
 * Setting arrives on the ABL input into a fresh Setting, and the static BuildRegion builds the
 * region from it.
 */
using System;
using Grasshopper.Kernel;
using MetaFOAM;

namespace OutdoorPlus
{
    public class AirRegionCMP : GH_Component
    {
        public AirRegionCMP()
            : base("Air Region", "Air", "Create an air region for the UMF case.\nOutdoorPlus", "Eddy3D", "12 | Outdoor+ · Regions")
        {
        }
        protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(OutdoorPlus.Properties.Resources.airregion);
        public override Guid ComponentGuid => new Guid("079CB8B5-5D70-4354-BF12-93D54F2872AF");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("ABL Settings", "ABL", "Optional atmospheric boundary layer settings for the air region.", GH_ParamAccess.item);
            pManager[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Air Region", "Air", "Air region object for the case.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Setting source = new Setting();
            // Starting from an empty Setting means an air region is still produced when no ABL
            // Setting is received. AddSetting merges the received entries into it.
            Setting setting = new Setting();
            if (DA.GetData(0, ref source))
            {
                setting.AddSetting(source);
            }
            DA.SetData(0, BuildRegion(setting));
        }

        /// <summary>
        /// This method is static, so other code can build an air region without going through the
        /// component.
        /// </summary>
        public static AirRegion BuildRegion(Setting setting)
        {
            return new AirRegion(setting);
        }
    }
}
