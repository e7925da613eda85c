using Grasshopper.Kernel;
using MetaFOAM;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.IO;

namespace Indoor.CMP
{
    /// <summary>
    /// Airborne-pathogen (viral) passive-scalar source box — the viral analogue of <see cref="CO2EmitterCMP"/>.
    /// Takes a Z box (the occupied cabin space) and an injection rate and emits an <see cref="IndoorScalarSource"/>
    /// the Indoor Case component wires in as a <c>viral</c> scalar. Zones are box-only.
    /// </summary>
    public class ViralEmitterCMP : GH_Component
    {
        public ViralEmitterCMP() : base("Viral Emitter", "Viral",
            "An airborne-pathogen passive-scalar source box for an indoor ventilation case.",
            "Eddy3D", "06 | Indoor")
        { }

        /// <summary>
        /// This GUID must stay fixed across builds and differ from the CO2 emitter's, or saved
        /// definitions will load the wrong component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("5D4E6F70-8192-43A4-B546-77889AABBCDD");

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override Bitmap Icon
        {
            get
            {
                var bytes = Properties.Resources.Eddy_Indoor__Indoor_ViralEmitter;
                if (bytes == null) return null;
                return new Bitmap(new MemoryStream(bytes));
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBoxParameter("Zone", "Z", "Box zone occupied by the viral source.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Injection Rate", "IR", "Viral tracer injection rate (specific).", GH_ParamAccess.item, 0.0001076);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Source", "S", "Viral source for the Indoor Case component.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            Box zone = Box.Unset;
            // Without a valid box there is no source; the error stops the solve before any output
            // is set.
            if (!da.GetData(0, ref zone) || !zone.IsValid) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "A valid Zone box is required."); return; }
            double rate = 0.0001076;
            // The result is ignored, so an empty input falls back to the same default as the
            // registered parameter; change both together.
            da.GetData(1, ref rate);

            // The lowercase "viral" is the scalar field name downstream, so its spelling and case
            // must match what the Indoor Case component reads.
            var src = new IndoorScalarSource(IndoorSourceUtil.ToAabb(zone), "viral", rate);
            da.SetData(0, new Grasshopper.Kernel.Types.GH_ObjectWrapper(src));
        }
    }
}
