/*
 * Turns eleven snappyHexMesh and surface-feature settings into one MetaFOAM.Setting for the
 * Grasshopper canvas. Every input is optional. SolveInstance seeds each value with its default,
 * lets any connected input overwrite it, and passes all eleven values to the static BuildSetting.
 * BuildSetting writes the layer switch and the included angle as single entries. It hands the
 * castellated and snap controls to MeshDictHelper.Add, together with the region set from
 * MeshDictHelper.AllRegions. The resulting Setting is sent to the single output.
 */
using MetaFOAM;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace OutdoorPlus
{
    public class SimulationMeshSettingsCMP : GH_Component
    {
        public SimulationMeshSettingsCMP() : base("Simulation Mesh Settings", "SimMesh",
              "Configure snappyHexMesh settings for the simulation.\nOutdoorPlus", "Eddy3D", "13 | Outdoor+ · Simulation")
        { }

        protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(Properties.Resources.simulationmeshsettings);

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        public override Guid ComponentGuid => new Guid("5A14953E-9540-45BF-AAAA-BA64D2C4237A");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Input order fixes the indices used by the Optional flags below and by the GetData
            // calls in SolveInstance, so inserting or moving a parameter means renumbering both.
            pManager.AddBooleanParameter("Add Layers", "AddLayers", "Enable prism layers. Optional; default is true.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Box Refinement Level", "BoxLvl", "Refinement level inside the refinement box. Optional; default is 2.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Min Refinement Cells", "MinCells", "Minimum refinement of cells. Optional; default is 0.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Max Load Unbalance", "MaxUnbal", "Maximum load unbalance. Optional; default is 0.10.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Cells Between Levels", "CellsBetween", "Number of cells between refinement levels. Optional; default is 2.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Resolve Feature Angle", "FeatAngle", "Feature angle for edge detection (deg). Optional; default is 10.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Snap Tolerance", "SnapTol", "Snap tolerance. Optional; default is 1.0.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Snap Solver Iterations", "SnapSolve", "Solver iterations for snapping. Optional; default is 80.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Snap Relax Iterations", "SnapRelax", "Relaxation iterations for snapping. Optional; default is 8.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Snap Feature Iterations", "SnapFeat", "Feature snap iterations. Optional; default is 20.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Included Angle", "InclAngle", "Identify a feature when face angle < includedAngle (deg). Optional; default is 90.", GH_ParamAccess.item);

            // Make the settings optional
            pManager[0].Optional = true; // AddLayers
            pManager[1].Optional = true; // BoxLvl
            pManager[2].Optional = true; // MinCells
            pManager[3].Optional = true; // MaxUnbal
            pManager[4].Optional = true; // CellsBetween
            pManager[5].Optional = true; // FeatAngle
            pManager[6].Optional = true; // SnapTol
            pManager[7].Optional = true; // SnapSolve
            pManager[8].Optional = true; // SnapRelax
            pManager[9].Optional = true; // SnapFeat
            pManager[10].Optional = true; // InclAngle
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Simulation Mesh Settings", "Mesh", "Simulation mesh settings for snappyHexMesh.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These literals are the defaults quoted in the input descriptions. When an optional
            // input is left unconnected, GetData returns false and leaves the literal untouched,
            // so the default is what gets passed on.
            bool addLayers = true;
            int boxRefLevel = 2;
            int minRefinementCells = 0;
            double maxLoadUnbalance = 0.10;
            int nCellsBetweenLevels = 2;
            double resolveFeatureAngle = 10.0;
            double snapTolerance = 1.0;
            int snapNSolverIter = 80;
            int snapNRelaxIter = 8;
            int snapNFeatureSnapIter = 20;
            double includeAngle = 90.0;

            // The return values are not checked, so a missing input and a supplied input equal to
            // the default produce the same Setting.
            DA.GetData(0, ref addLayers);
            DA.GetData(1, ref boxRefLevel);
            DA.GetData(2, ref minRefinementCells);
            DA.GetData(3, ref maxLoadUnbalance);
            DA.GetData(4, ref nCellsBetweenLevels);
            DA.GetData(5, ref resolveFeatureAngle);
            DA.GetData(6, ref snapTolerance);
            DA.GetData(7, ref snapNSolverIter);
            DA.GetData(8, ref snapNRelaxIter);
            DA.GetData(9, ref snapNFeatureSnapIter);
            DA.GetData(10, ref includeAngle);

            // The values are passed positionally in BuildSetting's parameter order. Swapping two
            // of the same type, such as the three snap iteration counts, would still compile but
            // would put each value under the other key.
            var meshSettings       = BuildSetting(addLayers, boxRefLevel, minRefinementCells, maxLoadUnbalance, nCellsBetweenLevels, resolveFeatureAngle, snapTolerance, snapNSolverIter, snapNRelaxIter, snapNFeatureSnapIter,  includeAngle);


            DA.SetData(0, meshSettings);
        }


        /// <summary>
        /// Static and free of component state, so it can be called with plain values. Integer
        /// counts are cast to double before they go to MeshDictHelper.Add, while the box level is
        /// embedded in a string instead.
        /// </summary>
        public static MetaFOAM.Setting BuildSetting(
            bool addLayers,
            int boxRefLevel,
            int minRefinementCells,
            double maxLoadUnbalance,
            int nCellsBetweenLevels,
            double resolveFeatureAngle,
            double snapTolerance,
            int snapNSolverIter,
            int snapNRelaxIter,
            int snapNFeatureSnapIter,
            double includeAngle)
        {
            var variables=new MetaFOAM.Setting();
            // Fetched once and shared by every MeshDictHelper.Add call below, so all castellated
            // and snap entries receive the same region set.
            var regions           = MeshDictHelper.AllRegions;

            // The layer switch is written straight to snappyHexMeshDict.air instead of going
            // through MeshDictHelper, and the bool becomes the dictionary words on or off.
            variables.AddEntry(new Entry(new Address(TopFolder.system, "snappyHexMeshDict.air"), new EntryKey("addLayers"),  addLayers ? "on" : "off"));
            // The level is formatted into a one-pair list; for example, boxRefLevel 3 gives the
            // string ((1E15 3)).
            MeshDictHelper.Add(variables, new EntryKey("castellatedMeshControls", "refinementRegions", "refinementBox", "levels"), $"((1E15 {boxRefLevel}))", regions);
            MeshDictHelper.Add(variables, new EntryKey("castellatedMeshControls", "minRefinementCells"), (double)minRefinementCells, regions);
            MeshDictHelper.Add(variables, new EntryKey("castellatedMeshControls", "maxLoadUnbalance"), maxLoadUnbalance, regions);
            MeshDictHelper.Add(variables, new EntryKey("castellatedMeshControls", "nCellsBetweenLevels"), (double)nCellsBetweenLevels, regions);
            MeshDictHelper.Add(variables, new EntryKey("castellatedMeshControls", "resolveFeatureAngle"), resolveFeatureAngle, regions);
            MeshDictHelper.Add(variables, new EntryKey("snapControls", "tolerance"), snapTolerance, regions);
            MeshDictHelper.Add(variables, new EntryKey("snapControls", "nSolveIter"), (double)snapNSolverIter, regions);
            MeshDictHelper.Add(variables, new EntryKey("snapControls", "nRelaxIter"), (double)snapNRelaxIter, regions);
            MeshDictHelper.Add(variables, new EntryKey("snapControls", "nFeatureSnapIter"), (double)snapNFeatureSnapIter, regions);
            // The included angle goes to surfaceFeaturesDict rather than the mesh dictionary, as a
            // double taken unchanged from the input.
            variables.AddEntry(new Entry(new Address(TopFolder.system, "surfaceFeaturesDict"), new EntryKey("includedAngle"), includeAngle));
            return variables;
        }
    }
}
