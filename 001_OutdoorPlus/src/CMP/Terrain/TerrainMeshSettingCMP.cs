/*
 * Turns a layer count and an expansion ratio for each of the two terrain layers into four entries
 * under system/terrain: extrudeMeshDict_terrain_layer1 for the surface and
 * extrudeMeshDict_terrain_layer2 for the soil. Those suffixes are the layer names used by the
 * surface and soil material components. SolveInstance gathers the inputs and the static
 * BuildSetting builds the Setting. TerrainRegionCMP.BuildRegion can merge that Setting into a
 * region through its mesh settings input.
 */
using Grasshopper.Kernel;
using MetaFOAM;
using System;

namespace OutdoorPlus.CMP.Terrain
{
    /// <summary>
    /// Defines terrain extrude mesh settings.
    /// </summary>
    public class TerrainMeshSettingCMP : GH_Component
    {
        public TerrainMeshSettingCMP()
          : base("Terrain Mesh Settings", "TerrainMesh",
            "Configure mesh settings for terrain and underground regions.\nOutdoorPlus",
            "Eddy3D", "12 | Outdoor+ · Regions")
        {
        }

        protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(OutdoorPlus.Properties.Resources.terrainmeshsettings);

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        public override Guid ComponentGuid
        {
            get { return new Guid("{EF893385-9450-43D3-B86E-DD8ADE96D549}"); }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Both layers default to 4 layers with ratio 1.2, and all four inputs are optional, so
            // an unwired component still emits all four entries.
            pManager.AddIntegerParameter("Surface Layer Count", "SrfLC", "Number of layers in the terrain surface. Optional; default is 4.", GH_ParamAccess.item, 4);
            pManager.AddNumberParameter("Surface Expansion Ratio", "SrfER", "Expansion ratio of terrain surface. Optional; default is 1.2.", GH_ParamAccess.item, 1.2);
            pManager.AddIntegerParameter("Soil Layer Count", "SoLC", "Number of layers in the terrain soil. Optional; default is 4.", GH_ParamAccess.item, 4);
            pManager.AddNumberParameter("Soil Expansion Ratio", "SoER", "Expansion ratio of terrain soil. Optional; default is 1.2.", GH_ParamAccess.item, 1.2);

            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Terrain Mesh Settings", "Mesh", "Mesh settings for terrain and underground regions.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int srfLayerCount = 4;
            double srfExpansionRatio = 1.2;
            int soilLayerCount = 4;
            double soilExpansionRatio = 1.2;

            DA.GetData(0, ref srfLayerCount);
            DA.GetData(1, ref srfExpansionRatio);
            DA.GetData(2, ref soilLayerCount);
            DA.GetData(3, ref soilExpansionRatio);

            DA.SetData(0, BuildSetting(srfLayerCount, srfExpansionRatio, soilLayerCount, soilExpansionRatio));
        }

        public static Setting BuildSetting(
          int srfLayerCount,
          double srfExpansionRatio,
          int soilLayerCount,
          double soilExpansionRatio)
        {
            // One Setting collects all four entries. Layer counts are cast to double, so 4 is
            // stored as 4.0, the same value type as the ratios.
            var setting = new Setting();

            // 地面层设置
            setting.AddEntry(new Entry(
              new Address(TopFolder.system, "terrain", "extrudeMeshDict_terrain_layer1"),
              new EntryKey("nLayers"),
              (double)srfLayerCount, false));

            // Each dictionary receives exactly two keys, nLayers and expansionRatio. No value is
            // range-checked, so a count of 0 or a negative ratio is written as given.
            setting.AddEntry(new Entry(
              new Address(TopFolder.system, "terrain", "extrudeMeshDict_terrain_layer1"),
              new EntryKey("expansionRatio"),
              srfExpansionRatio, false));

            // 土壤层设置
            setting.AddEntry(new Entry(
              new Address(TopFolder.system, "terrain", "extrudeMeshDict_terrain_layer2"),
              new EntryKey("nLayers"),
              (double)soilLayerCount, false));

            // The soil ratio goes to the layer2 dictionary; swapping these addresses would apply
            // the soil inputs to the surface layer.
            setting.AddEntry(new Entry(
              new Address(TopFolder.system, "terrain", "extrudeMeshDict_terrain_layer2"),
              new EntryKey("expansionRatio"),
              soilExpansionRatio, false));

            return setting;
        }
    }
}
