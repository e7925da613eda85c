/*
 * Grasshopper component that outputs one Setting with six simplifiedVegetationCoeffs entries under
 * the air/vegetationProperties system-constant address. The inputs l, rsMin and kc always exist.
 * Cd, C and Evaporation Sides are added or removed when the context-menu toggle flips, and the
 * toggle is saved with the document. Because input positions shift, SolveInstance looks inputs up
 * by name and uses a built-in default for any hidden input, so the output always carries all six
 * values. Users cannot add or remove inputs by hand; only EnsureDynamicParams changes the list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using GH_IO.Serialization;
using MetaFOAM;
using OutdoorPlus.Settings;

namespace OutdoorPlus
{
    public class VegetationPropertiesCMP : GH_Component, IGH_VariableParameterComponent
    {
        /// <summary>
        /// True while Cd, C and Evaporation Sides are shown; saved and loaded under the key
        /// showAllCoeffs.
        /// </summary>
        private bool _showAll;

        public VegetationPropertiesCMP()
          : base("Vegetation Properties", "VegProperties",
              "Define vegetation property coefficients for canopy modeling. Shows the recommended coefficients (Leaf Length, rsMin, kc) by default; right-click to show all coefficients (Cd, C, nEvapSides).\nOutdoorPlus",
              "Eddy3D", "12 | Outdoor+ · Regions")
        {
        }

        protected override Bitmap Icon => IconHelper.FromResource(Properties.Resources.vegetationproperties);

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        public override Guid ComponentGuid => new Guid("86831653-624B-486F-BE9F-48F12D8708F7");

        // Default layout: Leaf Length (index 0), Stomatal Resistance (index 1), Radiation Extinction kc (index 2).
        // Dynamic Cd, C, EvapSides are inserted between 0 and 1 when ShowAllCoefficients is enabled.

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // These defaults match the ones passed to ReadNumber, so an unwired input and a hidden
            // one give the same value.
            pManager.AddNumberParameter("Leaf Length (l)", "l",
                "Characteristic leaf length (l) for aerodynamic resistance.", GH_ParamAccess.item, 0.1);
            pManager[0].Optional = true;

            pManager.AddNumberParameter("Stomatal Resistance Min", "rsMin",
                "Minimum stomatal resistance (rsMin).", GH_ParamAccess.item, 150.0);
            pManager[1].Optional = true;

            pManager.AddNumberParameter("Radiation Extinction (kc)", "kc",
                "Radiation extinction coefficient (kc).", GH_ParamAccess.item, 0.5);
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Vegetation Properties", "Props",
                "Vegetation properties as a Setting instance.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // With the toggle off, the hidden coefficients take these defaults: Cd 0.2, C 131.035
            // and nEvapSides 1.
            double Cd = ReadNumber(DA, "Drag Coefficient (Cd)", 0.2);
            double C = ReadNumber(DA, "Aerodynamic Resistance (C)", 131.035);
            double l = ReadNumber(DA, "Leaf Length (l)", 0.1);
            double rsMin = ReadNumber(DA, "Stomatal Resistance Min", 150.0);
            int nEvapSides = ReadInteger(DA, "Evaporation Sides", 1);
            double kc = ReadNumber(DA, "Radiation Extinction (kc)", 0.5);

            DA.SetData(0, BuildSetting(Cd, C, l, rsMin, nEvapSides, kc));
        }

        private double ReadNumber(IGH_DataAccess DA, string name, double def)
        {
            // Found by Name on every solve, because an input's index depends on which optional
            // inputs are present. If GetData yields nothing, v keeps the default.
            int i = Params.Input.FindIndex(p => p.Name == name);
            if (i < 0) return def;
            double v = def;
            DA.GetData(i, ref v);
            return v;
        }

        private int ReadInteger(IGH_DataAccess DA, string name, int def)
        {
            // Same name lookup as ReadNumber, used for the integer Evaporation Sides input.
            int i = Params.Input.FindIndex(p => p.Name == name);
            if (i < 0) return def;
            int v = def;
            DA.GetData(i, ref v);
            return v;
        }

        /// <summary>
        /// Public and static, so it can be called without a component. All six entries share one
        /// address, and each EntryKey pairs the simplifiedVegetationCoeffs block with a coefficient
        /// name.
        /// </summary>
        public static Setting BuildSetting(double Cd, double C, double l, double rsMin, int nEvapSides, double kc)
        {
            Address addressVeg = new Address(TopFolder.SystemConstant, "air", "vegetationProperties");
            // Except Cd, each value is prefixed by its name and a seven-term bracket of exponents,
            // e.g. l becomes "l       [ 0 1 0 0 0 0 0 ] 0.1"; Cd is written bare. Numbers keep a
            // decimal point under any culture.
            return new Setting(new List<Entry>
            {
                new Entry(addressVeg, new EntryKey("simplifiedVegetationCoeffs", "Cd"), FormattableString.Invariant($"{Cd}"), false),
                new Entry(addressVeg, new EntryKey("simplifiedVegetationCoeffs", "C"), FormattableString.Invariant($"C       [ 0 -1 0.5 0 0 0 0 ] {C}"), false),
                new Entry(addressVeg, new EntryKey("simplifiedVegetationCoeffs", "l"), FormattableString.Invariant($"l       [ 0 1 0 0 0 0 0 ] {l}"), false),
                new Entry(addressVeg, new EntryKey("simplifiedVegetationCoeffs", "rsMin"), FormattableString.Invariant($"rsMin   [ 0 -1 1 0 0 0 0 ] {rsMin}"), false),
                new Entry(addressVeg, new EntryKey("simplifiedVegetationCoeffs", "nEvapSides"), FormattableString.Invariant($"nEvapSides [ 0 0 0 0 0 0 0 ] {nEvapSides}"), false),
                new Entry(addressVeg, new EntryKey("simplifiedVegetationCoeffs", "kc"), FormattableString.Invariant($"kc      [ 0 0 0 0 0 0 0 ] {kc}"), false),
            });
        }

        // ─── Dynamic param swap ──────────

        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            // Applies the stored _showAll. When Read has already built the inputs,
            // EnsureDynamicParams finds nothing to change and no re-solve is triggered.
            ApplyDynamicParams(_showAll);
        }

        private void ApplyDynamicParams(bool showAll)
        {
            // Only when an input was added or removed does it refresh the parameter layout and
            // expire the solution, so the canvas and output update.
            if (EnsureDynamicParams(showAll))
            {
                Params.OnParametersChanged();
                ExpireSolution(true);
            }
        }

        private bool EnsureDynamicParams(bool showAll)
        {
            bool changed = false;
            // Cd is inserted at index 0 and C at index 1, which pushes l, rsMin and kc down.
            // Evaporation Sides then goes to kc's current index, landing just before it. With all
            // inputs shown the order is Cd, C, l, rsMin, Evaporation Sides, kc.
            changed |= EnsureNumberParam("Drag Coefficient (Cd)", "Cd",
                "Vegetation drag coefficient (Cd). Used in momentum sink and turbulence model.",
                0.2, showAll, 0);
            changed |= EnsureNumberParam("Aerodynamic Resistance (C)", "C",
                "Proportionality factor for aerodynamic resistance calculation.",
                131.035, showAll, 1);
            // Evaporation Sides goes right before Radiation Extinction (kc)
            int kcIdx = Params.Input.FindIndex(p => p.Name == "Radiation Extinction (kc)");
            changed |= EnsureIntegerParam("Evaporation Sides", "EvapSides",
                "Number of evaporation sides for transpiration calculation.",
                1, showAll, kcIdx);

            // Updated here rather than in the menu handler, so Read, which calls this method
            // directly, also restores the flag.
            _showAll = showAll;
            return changed;
        }

        private bool EnsureNumberParam(string name, string nick, string desc, double def, bool want, int index)
        {
            // The factory runs only when the input has to be created. Its persistent data supplies
            // the default when nothing is wired in.
            return EnsureParam(name, want, index, () =>
            {
                Param_Number param = new Param_Number
                {
                    Name = name,
                    NickName = nick,
                    Description = desc,
                    Optional = true
                };
                param.SetPersistentData(new object[] { def });
                return param;
            });
        }

        private bool EnsureIntegerParam(string name, string nick, string desc, int def, bool want, int index)
        {
            return EnsureParam(name, want, index, () =>
            {
                Param_Integer param = new Param_Integer
                {
                    Name = name,
                    NickName = nick,
                    Description = desc,
                    Optional = true
                };
                param.SetPersistentData(new object[] { def });
                return param;
            });
        }

        /// <summary>
        /// Returns true only when it added or removed an input. Math.Min clamps the insert position
        /// to the end of the list. Removal passes true, so wires to the removed input are detached
        /// as well.
        /// </summary>
        private bool EnsureParam(string name, bool want, int index, Func<IGH_Param> factory)
        {
            IGH_Param existing = Params.Input.FirstOrDefault(p => p.Name == name);
            if (want && existing == null)
            {
                Params.RegisterInputParam(factory(), Math.Min(index, Params.Input.Count));
                return true;
            }
            if (!want && existing != null)
            {
                Params.UnregisterInputParameter(existing, true);
                return true;
            }
            return false;
        }

        // ─── IGH_VariableParameterComponent (params are app-managed, not user-editable) ──

        public bool CanInsertParameter(GH_ParameterSide side, int index) => false;
        /// <summary>
        /// Returning false and null here turns off manual inserting and removing of inputs for
        /// every side and index.
        /// </summary>
        public bool CanRemoveParameter(GH_ParameterSide side, int index) => false;
        public IGH_Param CreateParameter(GH_ParameterSide side, int index) => null;
        public bool DestroyParameter(GH_ParameterSide side, int index) => false;
        /// <summary>
        /// Nothing to rebuild, because the inputs carry fixed names and nicknames.
        /// </summary>
        public void VariableParameterMaintenance() { }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            // The item is checked while all coefficients are shown. Clicking flips the state, and
            // the component re-solves when inputs change.
            Menu_AppendItem(menu, "Show All Coefficients (Cd, C, nEvapSides)", (_, _) =>
            {
                ApplyDynamicParams(!_showAll);
            }, true, _showAll);
        }

        public override bool Write(GH_IWriter writer)
        {
            writer.SetBoolean("showAllCoeffs", _showAll);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // A file without the key is treated as showing all coefficients, so all six inputs
            // appear.
            bool show = true;
            if (reader.ItemExists("showAllCoeffs"))
                reader.TryGetBoolean("showAllCoeffs", ref show);
            // The input list is rebuilt before base.Read, so it already has the saved layout when
            // the base restores the parameters; no re-solve is triggered here.
            EnsureDynamicParams(show);
            return base.Read(reader);
        }
    }
}
