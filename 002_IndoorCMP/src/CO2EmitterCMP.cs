using Grasshopper.Kernel;
using MetaFOAM;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.IO;

namespace Indoor.CMP
{
    /// <summary>
    /// CO2 passive-scalar source box for the CO2-evolution case — the CO2 analogue of
    /// <see cref="ViralEmitterCMP"/>. Takes a Z box (the occupied cabin space) and an injection rate
    /// and emits an <see cref="IndoorScalarSource"/> the Indoor Case component wires in as a
    /// <c>CO2</c> scalar. Zones are box-only.
    /// </summary>
    public class CO2EmitterCMP : GH_Component
    {
        public CO2EmitterCMP() : base("CO2 Emitter", "CO2",
            "A CO2 passive-scalar source box for an indoor ventilation case.",
            "Eddy3D", "06 | Indoor")
        { }

        /// <summary>
        /// The GUID identifies this component in saved definitions, so it must stay fixed and must
        /// not be shared with another component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("4C3D5E6F-7081-4293-A435-6677889AABCC");

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override Bitmap Icon
        {
            get
            {
                var bytes = Properties.Resources.Eddy_Indoor__Indoor_CO2Emitter;
                // A missing resource yields no icon rather than an exception.
                if (bytes == null) return null;
                return new Bitmap(new MemoryStream(bytes));
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBoxParameter("Zone", "Z", "Box zone occupied by the CO2 source.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Injection Rate", "IR", "CO2 injection rate (specific).", GH_ParamAccess.item, 0.0001076);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Source", "S", "CO2 source for the Indoor Case component.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            Box zone = Box.Unset;
            // An unset or degenerate box stops the solve here, leaving the output empty instead of
            // passing on a zero-sized source.
            if (!da.GetData(0, ref zone) || !zone.IsValid) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "A valid Zone box is required."); return; }
            double rate = 0.0001076;
            // The return value is ignored, so with no input the local default is used; keep it
            // equal to the registered default.
            da.GetData(1, ref rate);

            // "CO2" is the scalar field name the case wires in, so it must match what that
            // component expects; the rate is passed unchecked, so zero or negative values go
            // through as given.
            var src = new IndoorScalarSource(IndoorSourceUtil.ToAabb(zone), "CO2", rate);
            da.SetData(0, new Grasshopper.Kernel.Types.GH_ObjectWrapper(src));
        }
    }
}
