/*
 * Builds a MetaFOAM Setting with a single entry, the simpleGrassCoeffs dictionary at
 * constant/air/grassProperties, from a list of boundary curves and eight grass coefficients. The
 * curves serve only as a count: one patch name per curve goes into a grassPatches list, and their
 * geometry is not read here. The coefficients are read with their registered defaults as fallbacks
 * and written as invariant-culture strings beside that list. Without curve data on the first
 * input, nothing is output.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Grasshopper.Kernel;
using MetaFOAM;
using Rhino.Geometry;

namespace OutdoorPlus.CMP.Terrain
{
    /// <summary>
    /// Defines simpleGrass settings for the air domain.
    /// </summary>
    public class GrassCMP : GH_Component
    {
        public GrassCMP()
          : base("Grass", "Grass",
            "Define grass patches and parameters for the terrain.\nOutdoorPlus",
            "Eddy3D", "12 | Outdoor+ · Regions")
        {
        }

        protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(OutdoorPlus.Properties.Resources.grass);

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public override Guid ComponentGuid
        {
            get { return new Guid("{7B3A61EB-7282-4AF9-B1E1-35A2B5A388F3}"); }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Boundary", "Boundary", "Closed curves for grass areas (projected onto the terrain mesh).", GH_ParamAccess.list);
            pManager.AddNumberParameter("Drag Coefficient (Cd)", "Cd", "Grass drag coefficient (Cd). Optional; default is 0.2.", GH_ParamAccess.item, 0.2);
            pManager.AddNumberParameter("Leaf Area Index (LAI)", "LAI", "Leaf area index (LAI). Optional; default is 2.", GH_ParamAccess.item, 2.0);
            pManager.AddNumberParameter("Leaf Area Density (LAD)", "LAD", "Leaf area density (LAD). Optional; default is 1.", GH_ParamAccess.item, 20.0);
            pManager.AddIntegerParameter("Evaporation Sides", "EvapSides", "Evaporation sides parameter (nEvapSides). Optional; default is 1.", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Beta", "Beta", "Beta parameter. Optional; default is 0.5.", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("Beta Longwave", "BetaLW", "Longwave beta parameter (betaLW). Optional; default is 1000.", GH_ParamAccess.item, 1000.0);
            pManager.AddNumberParameter("Soil Albedo", "Albedo", "Soil albedo (albedoSoil). Optional; default is 0.4.", GH_ParamAccess.item, 0.4);
            pManager.AddNumberParameter("Surface Resistance (rs)", "rs",
                "Grass surface resistance to evapotranspiration (rs) [s/m]. Optional; default is 250 (matches the OpenFOAM 12 urbanMicroclimateFoam tutorials).",
                GH_ParamAccess.item, 250.0);

            // Every input except Boundary is made optional. Index 8 (rs) is set first, and the
            // order of these lines has no effect.
            pManager[8].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Grass Settings", "Grass", "Grass settings for the case.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These locals repeat the registered defaults, so a value survives even if GetData
            // reports no data for an input.
            var curves = new List<Curve>();
            double cd = 0.2;
            double lai = 2.0;
            double lad = 20.0;
            // nEvapSides is held as a double although its input is an integer parameter. A whole
            // value is written without a fractional part, so 1 becomes "1".
            double nEvapSides = 1.0;
            double beta = 0.5;
            double betaLW = 1000.0;
            double albedoSoil = 0.4;
            double rs = 250.0;

            // Boundary is required. With no curves, GetDataList returns false and the method
            // returns before any Setting is built, leaving the output empty.
            if (!DA.GetDataList(0, curves))
            {
                return;
            }

            DA.GetData(1, ref cd);
            DA.GetData(2, ref lai);
            DA.GetData(3, ref lad);
            DA.GetData(4, ref nEvapSides);
            DA.GetData(5, ref beta);
            DA.GetData(6, ref betaLW);
            DA.GetData(7, ref albedoSoil);
            DA.GetData(8, ref rs);

            var setting = new Setting();
            var grassEntries = new Foamist();
            // Names follow the curve index, so three curves give grass_patch0, grass_patch1 and
            // grass_patch2.
            for (int i = 0; i < curves.Count; i++)
            {
                grassEntries.AddValue($"grass_patch{i}");
            }

            // grassPatches is nested as a list inside the same dictionary that receives the scalar
            // coefficients below.
            var foamonary = new Foamonary();
            foamonary.AddFoamanary("grassPatches", grassEntries);
            // Values are formatted with the invariant culture, so 0.2 is written as "0.2" on any
            // machine.
            foamonary.AddValue("Cd", Convert.ToString(cd, CultureInfo.InvariantCulture));
            foamonary.AddValue("LAI", Convert.ToString(lai, CultureInfo.InvariantCulture));
            foamonary.AddValue("LAD", Convert.ToString(lad, CultureInfo.InvariantCulture));
            foamonary.AddValue("nEvapSides", Convert.ToString(nEvapSides, CultureInfo.InvariantCulture));
            foamonary.AddValue("beta", Convert.ToString(beta, CultureInfo.InvariantCulture));
            foamonary.AddValue("betaLW", Convert.ToString(betaLW, CultureInfo.InvariantCulture));
            foamonary.AddValue("albedoSoil", Convert.ToString(albedoSoil, CultureInfo.InvariantCulture));
            foamonary.AddValue("rs", Convert.ToString(rs, CultureInfo.InvariantCulture));

            // The whole dictionary is stored under key simpleGrassCoeffs at the address constant,
            // air, grassProperties, as the only entry of the returned Setting.
            setting.AddEntry(new Entry(
              new Address(TopFolder.constant, "air", "grassProperties"),
              new EntryKey("simpleGrassCoeffs"),
              foamonary, false));

            DA.SetData(0, setting);
        }
    }
}
