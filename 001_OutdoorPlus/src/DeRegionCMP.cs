/*
 * Grasshopper component that splits a Region into its name, type, file containers and setting. It
 * passes the region's own objects on, so Deconstruct File Container and Deconstruct Setting can
 * take them apart further.
 */
using Grasshopper.Kernel;
using System;



using GUI;
using MetaFOAM;

namespace OutdoorPlus
{
    public class DeRegionCMP : GH_Component
    {
        public DeRegionCMP() : base("Deconstruct Region", "DeRegion",
            "Deconstruct a MetaFOAM Region instance.",
            "Eddy3D", "14 | Post")
        {
        }

        protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(Properties.Resources.deconstructregion);
        public override Guid ComponentGuid => new Guid("37EC6F58-2BBF-4547-854A-14C7DAFCF963");
        public override GH_Exposure Exposure => GH_Exposure.secondary;


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Region", "Region",
                "Region to deconstruct.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "Name",
                "Region name.", GH_ParamAccess.item);
            pManager.AddTextParameter("Type", "Type",
                "Region type.", GH_ParamAccess.item);
            pManager.AddGenericParameter("File Containers", "Files",
                "File containers in the region.", GH_ParamAccess.list);
            pManager.AddGenericParameter("Setting", "Setting",
                "Region setting (if available).", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Region region = null;
            // With no region on the input, the component outputs nothing.
            if (!DA.GetData(0, ref region)) return;
            DA.SetData(0, region.Name);
            DA.SetData(1, region.RegionType);


            // Files is a list output holding each of the region's file containers, while Setting
            // is output as a single item.
            DA.SetDataList(2, region.FileContainers);
            DA.SetData(3, region.Setting);
        }
    }

}
