/*
 * For a named region of a case, reads the cell-to-face connectivity and the cell zones, and
 * outputs them as Grasshopper data. The region name is validated first. Then a new UMFMesh built
 * on the case's CaseDir loads cell data in chunks set by Chunk Size and Chunk Offset, and loads
 * the cell zones. Each cell becomes one tree branch holding its face indices. Any exception during
 * loading is reported as an error, and no outputs are set.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using System.Drawing;
using OutdoorPlus.CMP.Visualization;
using OutdoorPlus.Properties;
using MetaFOAM;
using Grasshopper;

namespace OutdoorPlus.CMP.Visualization
{
    /// <summary>
    /// Read cell zones from a UMFMesh.
    /// </summary>
    public class ReadCellZonesCMP : GH_Component
    {
        public ReadCellZonesCMP()
          : base("Read Cells", "Cells",
              "Read cell connectivity and cell zones for a region.\n" +
              "OutdoorPlus", "Eddy3D", "14 | Post")
        {
        }

        public override Guid ComponentGuid
        {
            // The GUID must stay fixed so that saved definitions reload this component.
            get { return new Guid("3569503F-A905-4ACD-94D0-4C509E7D45BE"); }
        }

      protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(Resources.readcells);
      public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Case", "Case", "UMF case containing the region data.", GH_ParamAccess.item);
            pManager.AddTextParameter("Region", "Region", "Region name to read.", GH_ParamAccess.item);
            // Chunk Size and Chunk Offset are passed unchanged to LoadCellsData, and their
            // defaults match the local values in SolveInstance.
            pManager.AddIntegerParameter("Chunk Size", "Chunk", "Chunk size for reading owner/neighbour files. Optional; default is 500.", GH_ParamAccess.item, 500);
            pManager.AddIntegerParameter("Chunk Offset", "Offset", "Chunk offset for reading owner/neighbour files. Optional; default is 0.", GH_ParamAccess.item, 0);
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Cells by Face Indices", "Cells", "Tree of cells containing face indices.", GH_ParamAccess.tree);
            pManager.AddTextParameter("Cell Zone Names", "Zones", "Cell zone names.", GH_ParamAccess.list);
            pManager.AddGenericParameter("Cell Zone Indices", "ZoneIndices", "Indices for each cell zone.", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            OutdoorPlusCase ouCase = null;
            string regionName = string.Empty;
            // These start values match the registered defaults, and GetData leaves them unchanged
            // when it gets no value.
            int chunkSize = 500;
            int chunkOffset = 0;
            // Case and Region are both required. Without either, the component returns with empty
            // outputs.
            if (!DA.GetData(0, ref ouCase))
                return;
            if (!DA.GetData(1, ref regionName))
                return;

            try
            {
                // Validation runs before the name reaches any loading call. An exception of any
                // type is reported as a Security Error and stops the solve.
                Util.ValidateIdentifier(regionName);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Security Error: {ex.Message}");
                return;
            }

            DA.GetData(2, ref chunkSize);
            DA.GetData(3, ref chunkOffset);

            try
            {
                // The component builds its own UMFMesh from the case directory alone, with an
                // empty first argument, instead of taking mesh data as input.
                var meshData = new UMFMesh("", ouCase.CaseDir);
                // LoadCellsData fills meshData.CellIndices, which is read below. Only Item2 of the
                // zone result is used, and the zone names come from meshData.CellZonesNames.
                meshData.LoadCellsData(regionName, chunkSize, chunkOffset);
                var result = meshData.LoadCellZones(regionName);
                var cellZones = result.Item2;

                var cellsTree = new DataTree<GH_Integer>();
                foreach (var kvp in meshData.CellIndices)
                {
                    // The cell key becomes a one-level path. For example, cell 12 with faces 3, 8,
                    // 40 and 41 becomes branch {12} holding four integers.
                    var path = new GH_Path(kvp.Key);
                    var items = new List<GH_Integer>(kvp.Value.Count);
                    foreach (int value in kvp.Value)
                        items.Add(new GH_Integer(value));
                    // The list is created at its final size, and the whole branch is added in one
                    // call.
                    cellsTree.AddRange(items, path);
                }

                // The outputs are set in the order they were registered: cell tree, zone names,
                // zone indices.
                DA.SetDataTree(0, cellsTree);
                DA.SetDataList(1, meshData.CellZonesNames);
                DA.SetDataList(2, cellZones);
            }
            catch (Exception ex)
            {
                // Output parameters are left empty after a failure, and the exception text is
                // shown on the component.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                return;
            }
        }
    }
}
