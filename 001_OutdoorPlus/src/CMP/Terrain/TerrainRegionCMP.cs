/*
 * Assembles a TerrainRegion from a surface material Setting, a soil material Setting, two layer
 * depths, an initial temperature and optional mesh settings. BuildRegion merges both material
 * Settings into one and adds three initial temperature entries for the Ts field in 0/terrain. It
 * then merges the mesh settings last. The depths are not written into the Setting; they go to the
 * TerrainRegion constructor alongside it.
 */
using Grasshopper.Kernel;
using MetaFOAM;
using System;

namespace OutdoorPlus.CMP.Terrain
{
    /// <summary>
    /// Defines a terrain region and its layered materials.
    /// </summary>
    public class TerrainRegionCMP : GH_Component
    {
        public TerrainRegionCMP()
          : base("Terrain Region", "Terrain",
            "Create a terrain region with materials and depth settings.\nOutdoorPlus",
            "Eddy3D", "12 | Outdoor+ · Regions")
        {
        }

        protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(OutdoorPlus.Properties.Resources.terrainregion);

        public override Guid ComponentGuid
        {
            get { return new Guid("{DA897114-BA88-4B2D-84F0-E5F3012222CC}"); }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Both material inputs are required, since neither is marked optional below.
            pManager.AddGenericParameter("Surface Material", "SurfMat", "Material settings for the surface layer.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Soil Material", "SoilMat", "Material settings for the soil layer.", GH_ParamAccess.item);
            // Depth and temperature inputs have no registered default. When they are unwired,
            // GetData returns false and the SolveInstance locals 0.1, 1.9 and 25 stay in effect.
            pManager.AddNumberParameter("Surface Depth", "SurfDepth", "Surface layer depth. Optional; default is 0.1.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Soil Depth", "SoilDepth", "Soil layer depth. Optional; default is 1.9.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Terrain Temperature", "Temp", "Initial terrain temperature (deg C). Optional; default is 25.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Mesh Settings", "MeshSet", "Optional meshing settings for the terrain region.", GH_ParamAccess.item);

            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Terrain Region", "Terrain", "Terrain region object for the case.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These Setting objects are replaced when GetData succeeds. meshSet keeps its fresh,
            // unfilled Setting when Mesh Settings is unwired, and that is what BuildRegion then
            // merges.
            Setting surfMat = new Setting();
            Setting soilMat = new Setting();
            double surfDepth = 0.1;
            double soilDepth = 1.9;
            double temp = 25.0;
            Setting meshSet = new Setting();

            // A missing surface or soil material ends the solve with no region output.
            if (!DA.GetData(0, ref surfMat))
            {
                return;
            }

            if (!DA.GetData(1, ref soilMat))
            {
                return;
            }

            DA.GetData(2, ref surfDepth);
            DA.GetData(3, ref soilDepth);
            DA.GetData(4, ref temp);
            DA.GetData(5, ref meshSet);

            DA.SetData(0, BuildRegion(surfMat, soilMat, surfDepth, soilDepth, temp, meshSet));
        }

        public static TerrainRegion BuildRegion(
          Setting surfMat,
          Setting soilMat,
          double srfDepth,
          double soilDepth,
          double temp,
          Setting meshingSetts)
        {
            var terrainSetting = new Setting();
            terrainSetting.AddSetting(surfMat);
            terrainSetting.AddSetting(soilMat);
            // Temperature is converted once, and the same Kelvin string is used for the internal
            // field and both boundary values, so the terrain starts at one uniform temperature.
            string tempKelvin = MaterialHelper.CelsiusToKelvinString(temp);
            terrainSetting.AddEntry(new Entry(
              new Address(TopFolder.zero, "terrain", "Ts"),
              new EntryKey("internalField"),
              "uniform " + tempKelvin, false));

            // The three-part key nests value under boundaryField and the terrain_to_air patch; the
            // next entry does the same for the bottom patch.
            terrainSetting.AddEntry(new Entry(
              new Address(TopFolder.zero, "terrain", "Ts"),
              new EntryKey("boundaryField", "terrain_to_air", "value"),
              "uniform " + tempKelvin, false));

            terrainSetting.AddEntry(new Entry(
              new Address(TopFolder.zero, "terrain", "Ts"),
              new EntryKey("boundaryField", "bottom", "value"),
              "uniform " + tempKelvin, false));
            terrainSetting.AddSetting(meshingSetts);

            // Depths are passed as plain numbers to the region, for example 0.1 and 1.9 when those
            // inputs are unwired.
            return new TerrainRegion(terrainSetting, srfDepth, soilDepth);
        }
    }
}
