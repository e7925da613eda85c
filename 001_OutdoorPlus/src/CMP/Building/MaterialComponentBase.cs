/*
 * Base for Grasshopper components that output one building material setting. A subclass fixes the
 * material model name and the default rho, cap and two lambda values. This class registers four
 * optional number inputs seeded with those defaults and passes the resulting values to
 * MaterialHelper.CreateMaterialSetting.
 */
using System.Drawing;
using Grasshopper.Kernel;
using MetaFOAM;

namespace OutdoorPlus.CMP.Building;

public abstract class MaterialComponentBase : GH_Component
{
    /// <summary>
    /// Stored once by the constructor and passed unchanged as the material name on every solve.
    /// </summary>
    private readonly string _materialModelName;
    private readonly double _defaultRho;
    private readonly double _defaultCap;
    private readonly double _defaultLambda1;
    private readonly double _defaultLambda2;

    public override GH_Exposure Exposure => GH_Exposure.quinary;

    protected MaterialComponentBase(
        string name,
        string nickname,
        string description,
        string materialModelName,
        double defaultRho,
        double defaultCap,
        double defaultLambda1,
        double defaultLambda2)
        : base(name, nickname, description, "Eddy3D", "12 | Outdoor+ · Regions")
    {
        _materialModelName = materialModelName;
        _defaultRho = defaultRho;
        _defaultCap = defaultCap;
        _defaultLambda1 = defaultLambda1;
        _defaultLambda2 = defaultLambda2;
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddNumberParameter("Density (rho)", "Rho", "Material density (rho). Optional; default is 1600.", GH_ParamAccess.item, _defaultRho);
        pManager.AddNumberParameter("Heat Capacity (cap)", "Cap", "Heat capacity (cap). Optional; default is 1000.", GH_ParamAccess.item, _defaultCap);
        pManager.AddNumberParameter("Thermal Conductivity 1 (lambda1)", "Lam1", "Primary thermal conductivity (lambda1). Optional; default is 0.682.", GH_ParamAccess.item, _defaultLambda1);
        pManager.AddNumberParameter("Thermal Conductivity 2 (lambda2)", "Lam2", "Secondary thermal conductivity (lambda2). Optional; default is 0.0.", GH_ParamAccess.item, _defaultLambda2);

        // Because all four inputs are optional, the component solves with nothing connected, using
        // the subclass defaults.
        pManager[0].Optional = true;
        pManager[1].Optional = true;
        pManager[2].Optional = true;
        pManager[3].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("Material Settings", "Mat", "Building material settings.", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        // The locals start at the subclass defaults; GetData overwrites each one only when its
        // input supplies a value.
        double rho = _defaultRho;
        double cap = _defaultCap;
        double lambda1 = _defaultLambda1;
        double lambda2 = _defaultLambda2;

        DA.GetData(0, ref rho);
        DA.GetData(1, ref cap);
        DA.GetData(2, ref lambda1);
        DA.GetData(3, ref lambda2);

        DA.SetData(0, BuildSetting(_materialModelName, rho, cap, lambda1, lambda2));
    }

    /// <summary>
    /// Public and static, so a setting can be built without a component instance; "buildings" fills
    /// both string positions around the material name.
    /// </summary>
    public static Setting BuildSetting(string materialModelName, double rho, double cap, double lambda1, double lambda2)
        => MaterialHelper.CreateMaterialSetting(
            "buildings",
            materialModelName,
            "buildings",
            rho,
            cap,
            lambda1,
            lambda2);

    protected override Bitmap Icon => OutdoorPlus.Properties.Resources.buildingmaterial.FromResource();
}
