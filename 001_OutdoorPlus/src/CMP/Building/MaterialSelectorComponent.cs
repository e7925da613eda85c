/*
 * Grasshopper component that picks one of sixteen named building materials from a dropdown. It
 * outputs a material setting built from that name plus optional overrides for rho, cap and both
 * lambdas. The static helpers let other code build the same setting from either a name or an index
 * into the fixed list.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using GUI;
using MetaFOAM;

namespace OutdoorPlus.CMP.Building;

public class MaterialSelectorComponent : GH_BeautifulComponent
{
    /// <summary>
    /// Order matters: ResolveMaterialName maps indices onto this list, so inserting or reordering
    /// entries changes which material an index selects.
    /// </summary>
    private static readonly List<string> materialNames = new()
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

    public MaterialSelectorComponent() : base(
        "Building Material",
        "Material",
        "Select a building material from the list and override its properties.",
        "Eddy3D", "12 | Outdoor+ · Regions")
    {
        UseParamUI();
    }

    public override GH_Exposure Exposure => GH_Exposure.quarternary;

    public override Guid ComponentGuid => new Guid("B4A6A832-FCB5-426D-8CF8-984CA8DFEDF1");

    protected override System.Drawing.Bitmap Icon => OutdoorPlus.Properties.Resources.buildingmaterial.FromResource();

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        // The dropdown starts on the first entry and shows the shortened labels from
        // displayOverride, and any unmapped name falls back to its full text.
        pManager.AddParameter(new GH_DropdownParam(
            materialNames,
            "Material",
            "Mat",
            "Select a material from the list.",
            this,
            optionSymbols: null,
            startingValue: materialNames[0],
            displayOverride: name => name switch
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
                _ => name
            }));
        // These inputs register no default value, so when they are unconnected the locals in Solve
        // keep 1600, 1000, 0.682 and 0.0.
        pManager.AddNumberParameter("Density (rho)", "Rho",
            "Material density (rho). Optional; default is 1600.", GH_ParamAccess.item);
        pManager.AddNumberParameter("Heat Capacity (cap)", "Cap",
            "Heat capacity (cap). Optional; default is 1000.", GH_ParamAccess.item);
        pManager.AddNumberParameter("Thermal Conductivity 1 (lambda1)", "Lam1",
            "Primary thermal conductivity (lambda1). Optional; default is 0.682.", GH_ParamAccess.item);
        pManager.AddNumberParameter("Thermal Conductivity 2 (lambda2)", "Lam2",
            "Secondary thermal conductivity (lambda2). Optional; default is 0.0.", GH_ParamAccess.item);
        pManager[1].Optional = true;
        pManager[2].Optional = true;
        pManager[3].Optional = true;
        pManager[4].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("Material Settings", "Mat",
            "Building material settings.", GH_ParamAccess.item);
    }

    protected override void Solve(IGH_DataAccess DA)
    {
        // Stays empty if the dropdown yields no value, and the empty name is passed on as is.
        string materialName = "";
        DA.GetData(0, ref materialName);

        double rho = 1600;
        double cap = 1000;
        double lambda1 = 0.682;
        double lambda2 = 0.0;

        DA.GetData(1, ref rho);
        DA.GetData(2, ref cap);
        DA.GetData(3, ref lambda1);
        DA.GetData(4, ref lambda2);

        DA.SetData(0, BuildSetting(materialName, rho, cap, lambda1, lambda2));
    }

    public static string ResolveMaterialName(int materialIndex)
    {
        // Out-of-range indices fall back to the first entry, so both -1 and 16 resolve to
        // "AsphaltConcrete".
        if (materialIndex < 0 || materialIndex >= materialNames.Count)
        {
            materialIndex = 0;
        }

        return materialNames[materialIndex];
    }

    public static Setting BuildSetting(int materialIndex, double rho, double cap, double lambda1, double lambda2)
        => BuildSetting(ResolveMaterialName(materialIndex), rho, cap, lambda1, lambda2);

    /// <summary>
    /// Builds the setting the same way as MaterialComponentBase.BuildSetting, with "buildings" in
    /// both string positions and the selected name as the material model.
    /// </summary>
    public static Setting BuildSetting(string materialName, double rho, double cap, double lambda1, double lambda2)
        => MaterialHelper.CreateMaterialSetting(
            "buildings",
            materialName,
            "buildings",
            rho,
            cap,
            lambda1,
            lambda2);
}
