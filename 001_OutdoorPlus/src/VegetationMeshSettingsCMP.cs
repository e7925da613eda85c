/*
 * Turns three refinement levels into a Setting with two entries for snappyHexMeshDict.veg under
 * global settings. The first points castellatedMeshControls/features at vegetation.eMesh with the
 * feature level. The second gives the vegetation surface under refinementSurfaces its min/max
 * level pair and a wall patch type. The min-not-above-max check runs both in SolveInstance and in
 * the public static BuildSetting, so direct callers of BuildSetting are checked too.
 */
using System;

using Grasshopper.Kernel;

using MetaFOAM;
using OutdoorPlus.Properties;

namespace OutdoorPlus
{
    /// <summary>
    /// Build refinement settings for vegetation regions.
    /// </summary>
    public class VegetationMeshSettingsCMP : GH_Component
    {
        public VegetationMeshSettingsCMP()
            : base("Vegetation Mesh Settings", "VegMesh",
                  "Configure mesh refinement for vegetation regions.\nOutdoorPlus", "Eddy3D", "12 | Outdoor+ · Regions")
        {
        }

        protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(Resources.vegetationmeshsettings);
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        public override Guid ComponentGuid => new Guid("AA0363EA-D896-4D73-B0C5-58D97186BEC7");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The default of 2 here matches the local default in SolveInstance.
            pManager.AddIntegerParameter("Feature Refinement", "FR",
                "Feature refinement level. Optional; default is 2.",
                GH_ParamAccess.item, 2);
            pManager.AddIntegerParameter("Minimum Surface Refinement", "MnSR",
                "Minimum refinement on surfaces. Optional; default is 4.",
                GH_ParamAccess.item, 4);
            pManager.AddIntegerParameter("Maximum Surface Refinement", "MxSR",
                "Maximum refinement on surfaces. Optional; default is 5.",
                GH_ParamAccess.item, 5);

            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Vegetation Mesh Settings", "Mesh",
                "Mesh refinement settings for vegetation regions.",
                GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These local values match the registered defaults.
            int featureLevel = 2;
            int minSrfRefine = 4;
            int maxSrfRefine = 5;

            DA.GetData(0, ref featureLevel);
            DA.GetData(1, ref minSrfRefine);
            DA.GetData(2, ref maxSrfRefine);

            // Equal levels are accepted; for example 4 and 5 pass, while 6 and 5 throw, and
            // Grasshopper shows the exception as an error on the component.
            if (minSrfRefine > maxSrfRefine)
                throw new Exception("lowerSrfRefLevel is larger than upperSrfRefLevel");

            DA.SetData(0, BuildSetting(featureLevel, minSrfRefine, maxSrfRefine));
        }

        /// <summary>Build the per-region Setting from the mesh refinement values.</summary>
        public static Setting BuildSetting(int featureLevel, int minSrfRefine, int maxSrfRefine)
        {
            // Repeated here so callers that use BuildSetting without the component get the same
            // check.
            if (minSrfRefine > maxSrfRefine)
                throw new Exception("lowerSrfRefLevel is larger than upperSrfRefLevel");

            Setting setting = new Setting();

            string name_Veg = "vegetation";
            Foamonary fo_Vegetation_feature = new Foamonary();
            // The file name is embedded with quotes, giving the value "vegetation.eMesh" as a
            // quoted string.
            fo_Vegetation_feature.AddValue("file", $"\"{name_Veg}.eMesh\"");
            fo_Vegetation_feature.AddValue("level", featureLevel.ToString());
            setting.AddEntry(new Entry(
                new Address(TopFolder.GLOBAL_SETTINGS, "snappyHexMeshDict.veg"),
                new EntryKey("castellatedMeshControls", "features"), fo_Vegetation_feature,
                true));

            Foamonary fo_Vegetation_refinementSurface = new Foamonary();
            // Formats the pair as a parenthesised list, for example "(4 5)" with the defaults.
            fo_Vegetation_refinementSurface.AddValue("level", $"({minSrfRefine}" + " " + $"{maxSrfRefine})");
            // patchInfo is passed as literal dictionary text rather than a nested Foamonary.
            fo_Vegetation_refinementSurface.AddValue("patchInfo", "{ type wall; }");
            // The key path ends in the surface name "vegetation", the same name used for the
            // feature file above.
            setting.AddEntry(new Entry(
                new Address(TopFolder.GLOBAL_SETTINGS, "snappyHexMeshDict.veg"),
                new EntryKey("castellatedMeshControls", "refinementSurfaces", name_Veg), fo_Vegetation_refinementSurface,
                false));

            return setting;
        }

    }
}
