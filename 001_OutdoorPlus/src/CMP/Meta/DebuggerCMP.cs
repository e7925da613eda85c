using System;
using System.Drawing;
using Grasshopper.Kernel;
using MetaFOAM;

namespace OutdoorPlus.CMP.Meta
{
    /// <summary>
    /// Internal diagnostic tool — hidden from the ribbon (Exposure.hidden) and listed under
    /// "Eddy3D 00 | Setup" category for development use only. Reads an OpenFOAM dictionary
    /// and outputs the startFace value of the buildings patch.
    /// </summary>
    public class DebuggerCMP : GH_Component
    {
        public DebuggerCMP() : base("Debugger", "Debugger", "Internal debugging helper (not for general use).", "Eddy3D", "00 | Setup") { }

        protected override Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("54F2CA29-DFB0-45ad-85D4-721B26D5A8EC");
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        //define input params
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("File Path", "Path", "Path to an OpenFOAM dictionary file.", GH_ParamAccess.item);
            pManager.AddTextParameter("Aux Path", "Aux", "Optional secondary path (unused).", GH_ParamAccess.item); pManager[1].Optional = true;
        }

        //output params
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Start Face", "StartFace", "Parsed startFace value.", GH_ParamAccess.item);
            pManager.AddTextParameter("Debug", "Debug", "Reserved debug output.", GH_ParamAccess.item); 
        }

        //define solveinstance
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //define vars and inPath
            string inPath = "";
            string auxPath = "";
            // Nothing is done until a path is supplied.
            if (!DA.GetData(0, ref inPath)) return;
            DA.GetData(1, ref auxPath);

            // A missing or unreadable file throws here, and the component shows the error.
            string[] lines = System.IO.File.ReadAllLines(inPath);
            Foamonary fom = Util.ParseOFDictionaryNew(lines);

            // The path assumes the parsed dictionary has an entry "7" holding a "buildings" entry;
            // other layouts are not handled here.
            Foamonary buildingsSet = fom.GetFoamonary("7").GetFoamonary("buildings");
            string startFaceValue = buildingsSet.GetValue("startFace");

            //print out OF dictionary
            System.Text.StringBuilder debug = new System.Text.StringBuilder();
            string temp = buildingsSet.GetValue("startFace");
            // The dump goes into a local builder that is never sent to the Debug output, so that
            // output stays empty.
            Util.PrintOFDictionaryNew(buildingsSet, 0, false, ref debug, true);

            // temp is read the same way as startFaceValue, so either gives the same text.
            DA.SetData(0, temp);
        }
    }
}
