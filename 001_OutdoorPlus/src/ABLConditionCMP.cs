/*
 * Turns wind speed, reference height, wind direction and roughness length into a MetaFOAM Setting
 * of atmospheric boundary layer entries for the air region. SolveInstance reads the four optional
 * inputs and hands them to the static BuildSetting. When an input has no value, it falls back to
 * the same default that is registered on the parameter. BuildSetting normalizes the direction and
 * scales it by the speed to get the velocity vector. It then writes entries into the zero-folder
 * U, epsilon and k files of the air region. The result is sent out as one generic item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Grasshopper.Kernel;
using Rhino.Geometry;
using MetaFOAM;

namespace OutdoorPlus
{
    /// <summary>
    /// The component keeps no state of its own, and every run rebuilds the Setting from the current
    /// inputs.
    /// </summary>
    public class ABLConditionCMP : GH_Component
    {
        /// <summary>
        /// Registers the display name, nickname, description, category and subcategory; the
        /// subcategory is shared with the other region components.
        /// </summary>
        public ABLConditionCMP()
            : base("ABL Condition", "ABL", "Define atmospheric boundary layer settings for the air region.\nOutdoorPlus", "Eddy3D", "12 | Outdoor+ · Regions")
        {
        }
        protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(OutdoorPlus.Properties.Resources.ablcondition);
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        /// <summary>
        /// This fixed GUID identifies the component in saved Grasshopper definitions, so changing
        /// it would break existing files.
        /// </summary>
        public override Guid ComponentGuid => new Guid("09385E7E-B1D2-404B-ACFF-381B6B647AEF");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Wind Speed", "WS", "Wind speed at the reference height (m/s). Optional; default is 1.", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Reference Height", "Zref", "Reference height for wind speed (m). Optional; default is 10.", GH_ParamAccess.item, 10.0);
            pManager.AddVectorParameter("Wind Direction", "WD", "Wind direction as a unit vector. Optional; default is (0, 1, 0).", GH_ParamAccess.item, new Vector3d(0.0, 1.0, 0.0));
            pManager.AddNumberParameter("Roughness Length (z0)", "z0", "Surface roughness length (m). Optional; default is 0.", GH_ParamAccess.item, 0.0);
            // All four inputs are optional, so an unconnected input supplies the default
            // registered above.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("ABL Settings", "ABL", "Atmospheric boundary layer settings for the air region.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These locals repeat the registered defaults. GetData leaves a local unchanged when
            // it returns false, so they also act as a second fallback.
            double speed = 1.0;
            double height = 10.0;
            Vector3d dir = new Vector3d(0.0, 1.0, 0.0);
            double roughness = 0.0;

            // The return values of these reads are not checked, so a failed read keeps the local
            // default.
            DA.GetData(0, ref speed);
            DA.GetData(1, ref height);
            DA.GetData(2, ref dir);
            DA.GetData(3, ref roughness);

            DA.SetData(0, BuildSetting(speed, height, dir, roughness));
        }

        public static Setting BuildSetting(double speed, double height, Vector3d dir, double roughness)
        {
            // Vector3d is a struct passed by value, so Unitize changes only this copy and not the
            // caller's vector. For example, a direction of (0, 2, 0) becomes (0, 1, 0).
            dir.Unitize();
            // With speed 3 and the unit direction (0, 1, 0), U is (0, 3, 0).
            Vector3d U = dir * speed;

            // The components of U are used as the uniform vector for both the internal field and
            // the back patch value.
            double[] uniformVec = new double[] { U.X, U.Y, U.Z };
            // The invariant culture keeps a decimal point in every locale, so a direction of (0.6,
            // 0.8, 0) becomes the text "(0.6 0.8 0)". This string holds the unit direction, not U.
            string flowDir = string.Format(CultureInfo.InvariantCulture, "({0} {1} {2})", dir.X, dir.Y, dir.Z);

            // The front patch gets identical Uref, Zref, flowDir and z0 entries for U,
            // epsilon and k. The back patch gets only a uniform U value that equals the internal
            // field.
            Setting setting = new Setting(new List<Entry>
            {
                new Entry(
                    new Address(TopFolder.zero, "air", "U"),
                    new EntryKey("internalField"),
                    new Value("uniform", uniformVec),
                    false),
                new Entry(
                    new Address(TopFolder.zero, "air", "U"),
                    new EntryKey("boundaryField", "front", "Uref"),
                    speed,
                    false),
                new Entry(
                    new Address(TopFolder.zero, "air", "U"),
                    new EntryKey("boundaryField", "front", "Zref"),
                    height,
                    false),
                new Entry(
                    new Address(TopFolder.zero, "air", "U"),
                    new EntryKey("boundaryField", "front", "flowDir"),
                    flowDir,
                    false),
                new Entry(
                    new Address(TopFolder.zero, "air", "U"),
                    new EntryKey("boundaryField", "front", "z0"),
                    new Value("uniform", roughness),
                    false),
                new Entry(
                    new Address(TopFolder.zero, "air", "U"),
                    new EntryKey("boundaryField", "back", "value"),
                    new Value("uniform", uniformVec),
                    false),
                new Entry(
                    new Address(TopFolder.zero, "air", "epsilon"),
                    new EntryKey("boundaryField", "front", "Uref"),
                    speed,
                    false),
                new Entry(
                    new Address(TopFolder.zero, "air", "epsilon"),
                    new EntryKey("boundaryField", "front", "Zref"),
                    height,
                    false),
                new Entry(
                    new Address(TopFolder.zero, "air", "epsilon"),
                    new EntryKey("boundaryField", "front", "flowDir"),
                    flowDir,
                    false),
                new Entry(
                    new Address(TopFolder.zero, "air", "epsilon"),
                    new EntryKey("boundaryField", "front", "z0"),
                    new Value("uniform", roughness),
                    false),
                new Entry(
                    new Address(TopFolder.zero, "air", "k"),
                    new EntryKey("boundaryField", "front", "Uref"),
                    speed,
                    false),
                new Entry(
                    new Address(TopFolder.zero, "air", "k"),
                    new EntryKey("boundaryField", "front", "Zref"),
                    height,
                    false),
                new Entry(
                    new Address(TopFolder.zero, "air", "k"),
                    new EntryKey("boundaryField", "front", "flowDir"),
                    flowDir,
                    false),
                new Entry(
                    new Address(TopFolder.zero, "air", "k"),
                    new EntryKey("boundaryField", "front", "z0"),
                    new Value("uniform", roughness),
                    false)
            });

            // A new Setting is built on every call, so separate callers never share entries.
            return setting;
        }
    }
}
