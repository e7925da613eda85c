/*
 * Reports a case's name, kind, display mesh, domain box, folders, sub-result labels and regions,
 * drawing on whichever of ICaseInfo and IProbeTarget the input implements. A wrapped input is
 * unwrapped first. Each interface fills only its own outputs, so a value implementing just one of
 * them leaves the other outputs empty. The component message repeats the kind, using a type-name
 * fallback when no ICaseInfo supplies one.
 */
using System;
using System.Drawing;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GUI;
using MetaFOAM;
using OutdoorPlus.Properties;
using Rhino.Geometry;

// Inspect a universal Eddy3D case
namespace OutdoorPlus
{
    // A single generic component for *any* case produced by the Eddy3D ecosystem:
    // an Outdoor wind study, an Indoor case, or an OutdoorPlus (UMF) case.
    public class DeconstructCaseCMP : GH_Component
    {
        public DeconstructCaseCMP() : base(
            "Deconstruct Case", "DeCase",
            "Inspect any Eddy3D case: Outdoor wind study, Indoor case, or OutdoorPlus (UMF) case.",
            "Eddy3D",
            "14 | Post")
        {
        }

        public override Guid ComponentGuid => new Guid("D1E2F3A4-5B6C-4D7E-8F9A-0B1C2D3E4F50");

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override Bitmap Icon => IconHelper.FromResource(Resources.deconstructcase);

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Case", "C", "Any Eddy3D case: an Outdoor wind study, an Indoor case, or an OutdoorPlus (UMF) case.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Case name.", GH_ParamAccess.item);
            pManager.AddTextParameter("Type", "T", "Which plugin produced it (Outdoor / Indoor / OutdoorPlus).", GH_ParamAccess.item);
            pManager.AddMeshParameter("Geometry", "G", "Representative geometry (buildings / room / total mesh).", GH_ParamAccess.item);
            pManager.AddBoxParameter("Domain", "D", "Simulation domain (wind tunnel box / indoor zone).", GH_ParamAccess.item);
            pManager.AddTextParameter("Case Folders", "F", "Case directories on disk (one per sub-result).", GH_ParamAccess.list);
            pManager.AddTextParameter("Sub-Results", "S", "Sub-result labels (wind directions for Outdoor; the case name otherwise).", GH_ParamAccess.list);
            pManager.AddTextParameter("Regions", "R", "Regions available to probe (air, buildings, … for UMF; a single empty entry otherwise).", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            object raw = null;
            if (!DA.GetData(0, ref raw) || raw == null)
            {
                return;
            }

            // Sockets sometimes hand the caller a GH_ObjectWrapper rather than the
            // payload itself — unwrap before matching the case types.
            if (raw is GH_ObjectWrapper wrap)
            {
                raw = wrap.Value;
            }

            // The two casts are independent; either may succeed alone, and the input is rejected
            // only when both fail.
            var info = raw as ICaseInfo;
            var target = raw as IProbeTarget;
            if (info == null && target == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"Input is not a recognized Eddy3D case (got {raw.GetType().Name}). " +
                    "Connect an Outdoor, Indoor, or OutdoorPlus case.");
                return;
            }

            // Name becomes an empty string, not null, when only IProbeTarget is implemented.
            DA.SetData(0, info?.CaseName ?? "");
            // Kind falls back to the runtime type name when ICaseInfo is absent or its CaseKind is
            // null.
            DA.SetData(1, info?.CaseKind ?? FriendlyKind(raw));

            // A mesh with no faces is withheld, leaving the Geometry output empty.
            if (info?.DisplayMesh is Mesh mesh && mesh.Faces.Count > 0)
            {
                DA.SetData(2, mesh);
            }

            // An invalid domain box is not emitted, so Domain stays empty instead of carrying a
            // meaningless box.
            if (info != null && info.DomainBox.IsValid)
            {
                DA.SetData(3, info.DomainBox);
            }

            // Folders, sub-result labels and regions come only from IProbeTarget.
            if (target != null)
            {
                DA.SetDataList(4, target.CaseDirs);
                DA.SetDataList(5, target.SubResultLabels);
                DA.SetDataList(6, target.AvailableRegions);
            }

            Message = info?.CaseKind ?? FriendlyKind(raw);
        }

        // Fallback when a case does not advertise CaseKind.
        private static string FriendlyKind(object raw)
        {
            var name = raw.GetType().Name;
            // Only one type name gets a friendlier label; every other type is reported by its
            // class name.
            return name == "OutdoorCaseRef" ? "Outdoor (reference)" : name;
        }
    }
}
