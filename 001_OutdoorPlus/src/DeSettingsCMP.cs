/*
 * Grasshopper component that outputs the entries of a Setting as a list, which Deconstruct Entry
 * can then take apart one by one.
 */
using System;

using Grasshopper.Kernel;
using GUI;
using MetaFOAM;

namespace OutdoorPlus
{
    public class DeSettingsCMP : GH_Component
    {
        public DeSettingsCMP() : base("Deconstruct Setting", "DeSetting",
            "Deconstruct a Setting instance into its entries.",
            "Eddy3D", "00 | Setup")
        {
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("1431FF19-7475-4928-9C97-99257D8140C9");
        public override GH_Exposure Exposure => GH_Exposure.hidden;


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Setting", "Setting",
                "Setting to deconstruct.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Entries", "Entries",
                "Entries contained in the setting.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Setting setting = null;
            // With no setting on the input, the component outputs nothing and Entries stays empty.
            if (!DA.GetData(0, ref setting)) return;

            DA.SetDataList(0, setting.Entries);
        }
    }

}
