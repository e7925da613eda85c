/*
 * Produces the soil layer's material Setting from four thermal inputs. It hands them to
 * MaterialHelper with a fixed layer name terrain_layer2, material name Soil and region terrain.
 * SolveInstance only gathers inputs, while the public static BuildSetting does the work, so the
 * same Setting can be built without the component. TerrainRegionCMP takes a Setting like this
 * through its Soil Material input and merges it into the region.
 */
using Grasshopper.Kernel;
using MetaFOAM;
using System;

namespace OutdoorPlus.CMP.Terrain
{
    /// <summary>
    /// Defines soil material properties and returns a MetaFOAM Setting.
    /// </summary>
    public class SoilMaterialCMP : GH_Component
    {
        public SoilMaterialCMP()
          : base("Soil Material", "Soil",
            "Define soil material properties for terrain layers.\nOutdoorPlus",
            "Eddy3D", "12 | Outdoor+ · Regions")
        {
        }

        protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(OutdoorPlus.Properties.Resources.soil);

        public override GH_Exposure Exposure => GH_Exposure.obscure;

        public override Guid ComponentGuid
        {
            get { return new Guid("{251DB803-180B-4F2F-9E75-DD3A2F513457}"); }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Density (rho)", "Rho", "Material density (rho) [kg/m³].", GH_ParamAccess.item, 1150.0);
            pManager.AddNumberParameter("Heat Capacity (cap)", "Cap", "Specific heat capacity (cap) [J/kgK].", GH_ParamAccess.item, 650.0);
            pManager.AddNumberParameter("Thermal Conductivity 1 (lambda1)", "Lam1", "First coefficient of thermal conductivity (lambda1) [W/mK]. Used in the formula: lambda = lambda1 + lambda2 * ws (where ws is moisture content).", GH_ParamAccess.item, 1.5);
            pManager.AddNumberParameter("Thermal Conductivity 2 (lambda2)", "Lam2", "Second coefficient of thermal conductivity (lambda2) [W/mK]. Used in the formula: lambda = lambda1 + lambda2 * ws (where ws is moisture content).", GH_ParamAccess.item, 0.0);

            // All four inputs have registered defaults and are optional, so an unwired component
            // still outputs a complete Setting.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Soil Material Settings", "Mat", "Soil material settings for terrain layers.", GH_ParamAccess.item);
        }

        /// <summary>
        /// Executes the calculations for the component.
        /// </summary>
        /// <param name="DA">The DataAccess "pointer", which is used to retrieve all the inputs and store all the outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Fallbacks equal the registered defaults, so the result is the same whether a value
            // comes from the input or from here.
            double rho = 1150.0;
            double cap = 650.0;
            double lambda1 = 1.5;
            double lambda2 = 0.0;

            DA.GetData(0, ref rho);
            DA.GetData(1, ref cap);
            DA.GetData(2, ref lambda1);
            DA.GetData(3, ref lambda2);

            // The Setting is rebuilt from the four values on every solve, and no state is kept
            // between solves.
            DA.SetData(0, BuildSetting(rho, cap, lambda1, lambda2));
        }

        public static Setting BuildSetting(
          double rho,
          double cap,
          double lambda1,
          double lambda2)
        {
            // terrain_layer2 is the same layer name that TerrainMeshSettingCMP uses for the soil
            // extrude dictionary. Unlike in SurfaceMaterialCMP, the material name here is fixed to
            // Soil rather than chosen.
            return MaterialHelper.CreateMaterialSetting("terrain_layer2", "Soil", "terrain", rho, cap, lambda1, lambda2);
        }
    }
}
