/*
 * Builds a Grasshopper visualization mesh for one region of a case. It reads the case and the
 * region name, and rejects the region through MetaFOAM.Util.ValidateIdentifier before any other
 * input is read. It then loads the region's points and faces into a UMFMesh rooted at the case
 * directory. The loading runs on every solve, but the Rhino mesh is built only when Run is true.
 * Any exception raised during loading or building is reported as an error, and the outputs stay
 * unset.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;


namespace OutdoorPlus.CMP.Visualization
{
    public class CreateMeshCMP : GH_Component
    {

        public CreateMeshCMP()
          : base("Create Mesh", "CreateMesh",
              "Create a visualization mesh from polyMesh point/face data.\nOutdoorPlus",
              "Eddy3D", "14 | Post")
        {
        }

        protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(Properties.Resources.createmesh);

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        public override Guid ComponentGuid => new Guid("BC0843D4-CAB7-4691-A04C-72C6A33BE1E9");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Case", "Case", "UMF case used to locate the mesh data.", GH_ParamAccess.item);
            pManager.AddTextParameter("Region", "Region", "Region name to visualize.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Face Indices", "Faces", "Optional face indices to visualize.", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Run", "Run", "Generate the mesh when true.", GH_ParamAccess.item, true);

            // Face Indices is the only optional input. When nothing is connected, faceIndices
            // stays an empty list and is passed to CreateMesh unchanged.
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Unified Mesh", "Mesh", "Generated unified mesh.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Mesh Data", "Data", "Geometric and topological mesh data.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Number of Faces", "FaceCount", "Total face count in the polyMesh.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Number of Points", "PointCount", "Total point count in the polyMesh.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            OutdoorPlusCase case_ = null;
            string region = string.Empty;
            List<int> faceIndices = new List<int>();
            bool run = false;

            DA.GetData(0, ref case_);
            DA.GetData(1, ref region);

            // An empty region skips identifier validation here. It is still rejected further down
            // by the null/empty check, so validation only ever runs on a non-empty name.
            if (!string.IsNullOrEmpty(region))
            {
                try
                {
                    MetaFOAM.Util.ValidateIdentifier(region);
                }
                catch (System.Exception ex) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Security Error: {ex.Message}"); return; }
            }



            DA.GetDataList(2, faceIndices);
            DA.GetData(3, ref run);


            try
            {
                if (case_ == null || string.IsNullOrEmpty(region)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid Eddy3D Case or Region."); return; }

                // Points and faces are loaded before DefineCurrentRegion and CreateMesh, all on
                // this one instance. The Data and count outputs therefore come from the same
                // loaded state as the mesh.
                var UMFmesh = new UMFMesh("", case_.CaseDir);
                UMFmesh.LoadPointsData(region);
                UMFmesh.LoadFacesData(region);
                UMFmesh.DefineCurrentRegion(region);

                Rhino.Geometry.Mesh mesh = null;

                if (run)
                {
                    mesh = UMFmesh.CreateMesh(faceIndices);
                }

                // When Run is false, mesh stays null and the Mesh output receives null, while
                // Data, FaceCount and PointCount are still set.
                DA.SetData(0, mesh);
                DA.SetData(1, UMFmesh);
                // Both counts describe the whole loaded region, not the subset chosen by Face
                // Indices.
                DA.SetData(2, UMFmesh.FaceIndices.PathCount);
                DA.SetData(3, UMFmesh.Vertices.Count);

            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Mesh creation failed: {ex.Message}");
                return;
            }
        }
    }
}
