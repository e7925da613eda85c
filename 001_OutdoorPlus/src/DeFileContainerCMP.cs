/*
 * Grasshopper component that splits a FileContainer into its address, file type, keys, values and
 * raw content, plus a printed form of its whole dictionary. Mesh containers take a separate path
 * and only yield their geometry as a Rhino mesh.
 */
using Grasshopper.Kernel;
using System;


using GUI;
using MetaFOAM;
using System.Text;



namespace OutdoorPlus
{
    public class DeFileContainerCMP : GH_Component
    {
        public DeFileContainerCMP() : base("Deconstruct FileContainer", "DeFileContainer",
            "Deconstructs a FileContainer instance.",
            "Eddy3D", "00 | Setup")
        {
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("2EEDA47C-A211-4BF5-9587-CA38037DB4B8");
        public override GH_Exposure Exposure => GH_Exposure.hidden;


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("File Container", "File",
                "FileContainer instance to deconstruct.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Address", "Address",
                "File container address.", GH_ParamAccess.item);
            pManager.AddTextParameter("File Type", "Type",
                "File container file type.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Keys", "Keys",
                "File container keys.", GH_ParamAccess.list);
            pManager.AddGenericParameter("Values", "Values",
                "File container values.", GH_ParamAccess.list);
            pManager.AddGenericParameter("Raw Content", "Raw",
                "Raw content of the file.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Total Raw Content", "RawAll",
            "Full raw content of the file.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            FileContainer fileContainer = null;
            // With no container on the input, the component outputs nothing.
            if (!DA.GetData(0, ref fileContainer)) return;

            DA.SetData(0, fileContainer.Address.ToString());
            DA.SetData(1, fileContainer.Type);

            // For mesh containers, Raw carries a Rhino mesh converted from the STL mesh, and the
            // method returns before Keys, Values and RawAll are filled, so those stay empty.
            if (fileContainer is MeshContainer mesh)
            {
                DA.SetData(4, UMFUtil.STLMeshToRhinoMesh(mesh.STLMesh));
                return;

            };
            // Keys and Values come from separate calls and are output as two lists.
            DA.SetDataList(2, fileContainer.GetKeys());
            DA.SetDataList(3, fileContainer.GetValues());
            DA.SetData(4, fileContainer.GetRawContent());

            StringBuilder str = new StringBuilder();
            // RawAll prints the container's dictionary with the same helper as Deconstruct Entry,
            // but with its third argument set to true instead of false.
            Util.PrintOFDictionaryNew(fileContainer.Foamonary, 0, true, ref str, true);
            DA.SetData(5, str.ToString());
        }
    }

}
