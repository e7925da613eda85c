/*
 * Grasshopper component that merges one or more vegetation meshes into a single MetaFOAM
 * VegetationRegion, together with a leaf area density and combined settings. SolveInstance gathers
 * the inputs and passes them to the static BuildRegion. BuildRegion appends every mesh into one,
 * adds the meshing settings and then the vegetation properties to a fresh Setting, and converts
 * the merged mesh with UMFUtil.RhinoMeshToSTLMesh.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using MetaFOAM;
using Rhino.Geometry;
using OutdoorPlus.Settings;

namespace OutdoorPlus
{
    public class VegetationRegionCMP : GH_Component
    {
        public VegetationRegionCMP()
          : base("Vegetation Region", "VegRegion",
              "Create a vegetation region with properties and mesh settings.\nOutdoorPlus",
              "Eddy3D", "12 | Outdoor+ · Regions")
        {
        }

        protected override Bitmap Icon => IconHelper.FromResource(Properties.Resources.vegetationregion);

        public override Guid ComponentGuid => new Guid("67F527E1-A3BC-45FE-B04B-6127BCE3806C");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Vegetation Mesh", "Mesh", "Vegetation meshes for the region.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Leaf Area Density", "LAD", "Leaf area density for vegetation.", GH_ParamAccess.item, 1.0);
            pManager.AddGenericParameter("Vegetation Properties", "Props", "Optional vegetation property settings.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Mesh Settings", "MeshSet", "Optional meshing settings for vegetation.", GH_ParamAccess.item);
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Vegetation Region", "Vegetation", "Vegetation region object for the case.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Mesh> meshes = new List<Mesh>();
            double LAD = 1.0;
            // Optional inputs that are left unwired keep these empty Settings, just as LAD keeps
            // 1.0.
            Setting vegProps = new Setting();
            Setting meshingSett = new Setting();

            // If the mesh list cannot be read, the component returns before setting any output.
            if (!DA.GetDataList(0, meshes)) return;
            DA.GetData(1, ref LAD);
            DA.GetData(2, ref vegProps);
            DA.GetData(3, ref meshingSett);

            DA.SetData(0, BuildRegion(meshes, LAD, vegProps, meshingSett));
        }

        public static MetaFOAM.VegetationRegion BuildRegion(IEnumerable<Mesh> meshes, double LAD, Setting vegProps, Setting meshingSett)
        {
            Setting modelSetting = new Setting();
            Mesh combinedMesh = new Mesh();
            foreach (var mesh in meshes)
            {
                // A null entry aborts the whole region with an exception instead of being skipped.
                if (mesh is null) throw new Exception("No mesh given");
                combinedMesh.Append(mesh);
            }
            // Meshing settings are added first, followed by the vegetation properties.
            modelSetting.AddSetting(meshingSett);
            modelSetting.AddSetting(vegProps);
            return new MetaFOAM.VegetationRegion(modelSetting, UMFUtil.RhinoMeshToSTLMesh(combinedMesh), LAD);
        }
    }
}
