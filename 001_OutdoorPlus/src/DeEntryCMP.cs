/*
 * Grasshopper component that splits an Entry into its address and a text form of its content,
 * printing dictionary values in full and string values as a single key and value line.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;
using GUI;
using MetaFOAM;

namespace OutdoorPlus
{
    public class DeEntryCMP : GH_Component
    {
        public DeEntryCMP() : base("Deconstruct Entry", "DeEntry",
            "Deconstructs an Entry instance.",
            "Eddy3D", "00 | Setup")
        {
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("481DB934-A95A-4925-B46A-671A476A89CC");
        public override GH_Exposure Exposure => GH_Exposure.hidden;


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Entry", "Entry",
                "Entry to deconstruct.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Address", "Address",
                "Entry address.", GH_ParamAccess.item);
            pManager.AddTextParameter("Content", "Content",
                "Content of the entry as key/value pairs.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Entry entry = null;
            // With no entry on the input, the component outputs nothing.
            if (!DA.GetData(0, ref entry)) return;

            DA.SetData(0, entry.Address);
            string content = "";


            // A dictionary value is printed into a StringBuilder by Util.PrintOFDictionaryNew. A
            // string value becomes one line: key "nu" with value "1e-05" gives "nu : 1e-05". Any
            // other value type leaves Content empty.
            switch (entry.Value)
            {
                case Foamonary foamonary:
                    System.Text.StringBuilder str = new System.Text.StringBuilder();
                    Util.PrintOFDictionaryNew(foamonary, 0, false, ref str, true);
                    content = str.ToString();
                    break;
                case string s:
                    content = $"{entry.Key} : {s}";
                    break;
            }
            DA.SetData(1, content);
        }
    }

}
