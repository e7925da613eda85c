/*
 * Picks one of sixteen named terrain surface materials from a dropdown and pairs it with four
 * thermal overrides to build the surface layer's material Setting. The static materialNames list
 * feeds the dropdown and backs ResolveMaterialName, so the index-based BuildSetting overload and
 * the dropdown share one ordering. Both overloads end in the string overload, which calls
 * MaterialHelper with layer name terrain_layer1 and region terrain. Solve reads the chosen name as
 * a string and passes it straight on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using MetaFOAM;
using GUI;

namespace OutdoorPlus.CMP.Terrain
{
    /// <summary>
    /// Selects a terrain surface material and returns a MetaFOAM Setting.
    /// </summary>
    public class SurfaceMaterialCMP : GH_BeautifulComponent
    {
        /// <summary>
        /// Order is significant. Index 13 is Soil, which is passed to the dropdown below, and index
        /// 7 is HamstadConcrete, the fallback in ResolveMaterialName, so inserting or moving a name
        /// changes both.
        /// </summary>
        private static readonly List<string> materialNames = new List<string>
        {
            "AsphaltConcrete",
            "CalciumSilicate",
            "Hamstad5Brick",
            "Hamstad5Insulation",
            "Hamstad5Mortar",
            "HamstadBrick",
            "HamstadCase2",
            "HamstadConcrete",
            "HamstadPlaster",
            "Impermeable",
            "PorousAsphalt",
            "SabaBrick",
            "SabaBrickMod",
            "Soil",
            "VanGenuchten",
            "VanGenuchtenVapDiff"
        };

        public SurfaceMaterialCMP()
          : base("Terrain Surface Material", "Surface",
            "Select a terrain surface material from the list and override its properties.\nOutdoorPlus",
            "Eddy3D", "12 | Outdoor+ · Regions")
        {
            UseParamUI();
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The lambda maps each full name to a shorter label, and any name it does not list is
            // returned unchanged.
            pManager.AddParameter(new GH_DropdownParam(
              materialNames,
              "Material",
              "Mat",
              "Select a material from the list.",
              this,
              null,
              materialNames[13],
              null,
              false,
              null,
              s => s switch
              {
                  "AsphaltConcrete" => "Asphalt",
                  "CalciumSilicate" => "Cal-Sil",
                  "Hamstad5Brick" => "Ham5 Brick",
                  "Hamstad5Insulation" => "Ham5 Insul",
                  "Hamstad5Mortar" => "Ham5 Mortar",
                  "HamstadBrick" => "Ham Brick",
                  "HamstadCase2" => "Ham Case2",
                  "HamstadConcrete" => "Ham Conc",
                  "HamstadPlaster" => "Ham Plaster",
                  "Impermeable" => "Impermeable",
                  "PorousAsphalt" => "Porous Asphalt",
                  "SabaBrick" => "Saba Brick",
                  "SabaBrickMod" => "Saba Brick Mod",
                  "Soil" => "Soil",
                  "VanGenuchten" => "VanG",
                  "VanGenuchtenVapDiff" => "VanG Vap",
                  _ => s
              }, false, false,
              GH_ParamAccess.item, false, true, false));
            // These override values are the same whichever material is selected; the defaults do
            // not change with the dropdown.
            pManager.AddNumberParameter("Density (rho)", "Rho", "Material density (rho). Optional; default is 1980.", GH_ParamAccess.item, 1980.0);
            pManager.AddNumberParameter("Heat Capacity (cap)", "Cap", "Heat capacity (cap). Optional; default is 820.", GH_ParamAccess.item, 820.0);
            pManager.AddNumberParameter("Thermal Conductivity 1 (lambda1)", "Lam1", "Primary thermal conductivity (lambda1). Optional; default is 1.35.", GH_ParamAccess.item, 1.35);
            pManager.AddNumberParameter("Thermal Conductivity 2 (lambda2)", "Lam2", "Secondary thermal conductivity (lambda2). Optional; default is 0.0.", GH_ParamAccess.item, 0.0);

            // All five inputs are optional, including the dropdown.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Surface Material Settings", "Mat", "Terrain surface material settings.", GH_ParamAccess.item);
        }

        protected override void Solve(IGH_DataAccess DA)
        {
            double rho = 1980.0;
            double cap = 820.0;
            double lambda1 = 1.35;
            double lambda2 = 0.0;
            string materialName = "";

            DA.GetData(0, ref materialName);
            DA.GetData(1, ref rho);
            DA.GetData(2, ref cap);
            DA.GetData(3, ref lambda1);
            DA.GetData(4, ref lambda2);

            DA.SetData(0, BuildSetting(materialName, rho, cap, lambda1, lambda2));
        }

        /// <summary>
        /// Out-of-range indices fall back to 7, not to the dropdown's Soil. For example, -1 and 16
        /// both give HamstadConcrete, while 13 gives Soil.
        /// </summary>
        public static string ResolveMaterialName(int materialIndex)
        {
            if (materialIndex < 0 || materialIndex >= materialNames.Count)
                materialIndex = 7;
            return materialNames[materialIndex];
        }

        public static Setting BuildSetting(
          int materialIndex,
          double rho,
          double cap,
          double lambda1,
          double lambda2)
        {
            // Resolving first means index callers and Solve both go through the string overload,
            // so they build identical Settings for the same name.
            string materialName = ResolveMaterialName(materialIndex);
            return BuildSetting(materialName, rho, cap, lambda1, lambda2);
        }

        public static Setting BuildSetting(
          string materialName,
          double rho,
          double cap,
          double lambda1,
          double lambda2)
        {
            // terrain_layer1 matches the surface extrude dictionary in TerrainMeshSettingCMP. The
            // name is not checked against materialNames here, so any string passes through.
            return MaterialHelper.CreateMaterialSetting("terrain_layer1", materialName, "terrain", rho, cap, lambda1, lambda2);
        }

        protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(OutdoorPlus.Properties.Resources.terrainsurfacematerial);

        public override GH_Exposure Exposure => GH_Exposure.obscure;

        public override Guid ComponentGuid
        {
            get { return new Guid("{3F8BB1AF-E44D-4D69-9B88-45C79CC09A11}"); }
        }
    }
}
