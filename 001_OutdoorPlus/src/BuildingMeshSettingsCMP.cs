/*
 * Produces snappyHexMesh refinement settings for the building geometry: the feature-edge level,
 * the surface refinement range and the prism layer count. SolveInstance reads four optional
 * integers, with defaults 4, 3, 3 and 2. It rejects a minimum surface level above the maximum,
 * then calls the static BuildSetting. BuildSetting builds each dictionary as a Foamonary and adds
 * it through MeshDictHelper.Add to the folders in MeshDictHelper.AirVeg. All of these dictionaries
 * use the fixed name "buildings".
 */
using System;
using Grasshopper.Kernel;
using MetaFOAM;

namespace OutdoorPlus
{
    public class BuildingMeshSettingsCMP : GH_Component
    {
        public BuildingMeshSettingsCMP()
            : base("Building Mesh Settings", "BldgMesh", "Configure mesh refinement for building regions.", "Eddy3D", "12 | Outdoor+ · Regions")
        {
        }
        protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(OutdoorPlus.Properties.Resources.solidmeshparameters);
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        public override Guid ComponentGuid => new Guid("9355C5F6-9E07-4B6D-984B-FB0EC2658FE0");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Feature Refinement", "FeatLvl", "Feature refinement level for extracted edges. Optional; default is 4.", GH_ParamAccess.item, 4);
            pManager.AddIntegerParameter("Surface Level Min", "SurfMin", "Minimum surface refinement level. Optional; default is 3.", GH_ParamAccess.item, 3);
            pManager.AddIntegerParameter("Surface Level Max", "SurfMax", "Maximum surface refinement level. Optional; default is 3.", GH_ParamAccess.item, 3);
            pManager.AddIntegerParameter("Layer Count", "Layers", "Number of prism layers to add. Optional; default is 2.", GH_ParamAccess.item, 2);
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Building Mesh Settings", "Mesh", "Building mesh settings for snappyHexMesh.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int featureLevel = 4;
            int minSrfRefine = 3;
            int maxSrfRefine = 3;
            int nLayers = 2;

            DA.GetData(0, ref featureLevel);
            DA.GetData(1, ref minSrfRefine);
            DA.GetData(2, ref maxSrfRefine);
            DA.GetData(3, ref nLayers);

            // Equal levels pass the check. Min 3 with max 5 is accepted, while min 5 with max 3
            // throws before any output is set.
            if (minSrfRefine > maxSrfRefine)
                throw new Exception("lowerSrfRefLevel is should be smaller upperSrfRefLevel");

            DA.SetData(0, BuildSetting(featureLevel, minSrfRefine, maxSrfRefine, nLayers));
        }

        public static Setting BuildSetting(int featureLevel, int minSrfRefine, int maxSrfRefine, int nLayers)
        {
            // The check is repeated so that direct callers of this static method are held to the
            // same rule.
            if (minSrfRefine > maxSrfRefine)
                throw new Exception("lowerSrfRefLevel is should be smaller upperSrfRefLevel");

            Setting setting = new Setting();
            string[] folders = MeshDictHelper.AirVeg;

            // Edge refinement for extracted buildings mesh
            string name = "buildings";
            Foamonary featureIn = new Foamonary();
            // The file name is wrapped in quotes, giving the value "buildings.eMesh". This ties
            // the feature level to the edge mesh named after the buildings.
            featureIn.AddValue("file", "\"" + name + ".eMesh\"");
            featureIn.AddValue("level", featureLevel.ToString());
            MeshDictHelper.Add(
                setting,
                new EntryKey("castellatedMeshControls", "features"), featureIn, true, folders);

            // Surface refinement for extracted buildings mesh
            Foamonary refinementSurfaceIn = new Foamonary();
            // Both levels go into one parenthesized pair, so min 3 and max 5 give "(3 5)".
            refinementSurfaceIn.AddValue("level", $"({minSrfRefine} {maxSrfRefine})");
            // Marks the refined building surface as a wall patch.
            refinementSurfaceIn.AddValue("patchInfo", "{ type wall; }");
            MeshDictHelper.Add(
                setting,
                new EntryKey("castellatedMeshControls", "refinementSurfaces", name), refinementSurfaceIn, false, folders);

            // number of prism layers (if specified)
            if (nLayers >= 0)
            {
                // With the default of 2 this holds nSurfaceLayers 2. A count of zero still writes
                // an entry; only a negative count skips this block.
                Foamonary layerValues = new Foamonary();
                layerValues.AddValue("nSurfaceLayers", $"{nLayers}");

                Foamonary addLayersControlsIn = new Foamonary();
                // Nests the layer values under the "buildings" name, so they end up at
                // addLayersControls, layers, buildings.
                addLayersControlsIn.AddFoamanary(name, layerValues);

                MeshDictHelper.Add(
                    setting,
                    new EntryKey("addLayersControls", "layers"), addLayersControlsIn, false, folders);
            }

            return setting;
        }
    }
}
