/*
 * Reads a cell size and five padding distances around the geometry's bounding box and emits them
 * as one list of doubles in a fixed order: cell size, front, back, side, top, refinement box. The
 * list carries no names, so whatever reads it must go by position, and any reordering here breaks
 * that reader. No validation happens, and values pass through unchanged.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;

namespace OutdoorPlus.CMP.Simulation
{
    /// <summary>
    /// Collects the domain cell size and extension paddings as a parameter list.
    /// </summary>
    public class BoxDomainCMP : GH_Component
    {
        public BoxDomainCMP()
          : base("Box Domain", "BoxDomain",
            "Define simulation domain extents and refinement padding.\nOutdoorPlus",
            "Eddy3D", "13 | Outdoor+ · Simulation")
        {
        }

        protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(OutdoorPlus.Properties.Resources.boxdomaindimensions);

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        public override Guid ComponentGuid
        {
            get { return new Guid("{F8BEA34A-3F9D-432B-8024-BCA38B637DA5}"); }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Cell Size is the only input with a registered default (20), so it always yields a
            // value. The five extensions have no default.
            pManager.AddIntegerParameter("Cell Size", "CS", "Base cell size for the domain (model units).", GH_ParamAccess.item, 20);
            pManager.AddNumberParameter("Front Extension", "Front", "Padding in front of the geometry bounding box (model units).", GH_ParamAccess.item);
            pManager.AddNumberParameter("Back Extension", "Back", "Padding behind the geometry bounding box (model units).", GH_ParamAccess.item);
            pManager.AddNumberParameter("Side Extension", "Side", "Padding on the side faces of the geometry bounding box (model units).", GH_ParamAccess.item);
            pManager.AddNumberParameter("Top Extension", "Top", "Padding above the geometry bounding box (model units).", GH_ParamAccess.item);
            pManager.AddNumberParameter("Refinement Box Extension", "Ref", "Padding applied to the refinement box around the geometry (model units).", GH_ParamAccess.item);

            // All six inputs are optional, so the component solves even with nothing wired.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Domain Parameters", "DP", "Domain and refinement box parameters as a list.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The -1 starting values matter. An unconnected extension input has no default, so
            // GetData returns false and leaves the local untouched, and -1 reaches the output in
            // that slot.
            int cellSize = -1;
            double frontExtension = -1.0;
            double backExtension = -1.0;
            double sideExtension = -1.0;
            double topExtension = -1.0;
            double refBoxExtension = -1.0;

            DA.GetData(0, ref cellSize);
            DA.GetData(1, ref frontExtension);
            DA.GetData(2, ref backExtension);
            DA.GetData(3, ref sideExtension);
            DA.GetData(4, ref topExtension);
            DA.GetData(5, ref refBoxExtension);

            // cellSize widens from int to double here. For example, CS 20 and Front 100 with the
            // rest unwired gives [20, 100, -1, -1, -1, -1].
            var parameters = new List<double> { cellSize, frontExtension, backExtension, sideExtension, topExtension, refBoxExtension };
            DA.SetDataList(0, parameters);
        }
    }
}
