/*
 * Collects optional solver-control values and turns only the supplied ones into MetaFOAM entries
 * for controlDict and the decomposeParDict files. Solve reads each input and maps an unconnected
 * one to null. It also converts the write-format dropdown text to a code from 0 to 2 before
 * calling the static BuildSetting. BuildSetting checks each nullable argument in turn and adds an
 * Entry only when a value is present, so with no inputs at all it returns a Setting built from an
 * empty list. The texts of the two dropdowns are what finally get written to controlDict.
 */
using MetaFOAM;
using Grasshopper.Kernel;
using GUI;

namespace OutdoorPlus
{
    public class SimulationSettingsCMP : GH_BeautifulComponent
    {
        public SimulationSettingsCMP() : base("Simulation Settings", "SimSettings",
              "Configure simulation control settings for UMF.\nOutdoorPlus", "Eddy3D", "13 | Outdoor+ · Simulation")
        { }

        protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(Properties.Resources.simulationsettings);

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        public override Guid ComponentGuid => new Guid("528F54A1-425A-4A9B-9365-107F9A0FDE3F");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Write Interval", "WriteInt", "Write interval in time steps. Optional; uses solver default if omitted.", GH_ParamAccess.item);
            // Option order matters here, because Solve and BuildSetting pair ascii, binary and
            // compressed with 0, 1 and 2. The display lambda only prefixes each known option with
            // an icon and returns any other string as it is.
            pManager.AddParameter(new GH_DropdownParam(new[] { "ascii", "binary", "compressed"}, "Write Format", "Format", "Write format: 0=ascii, 1=binary, 2=compressed.", this, displayOverride:new Func<string, string>(s => s switch { "ascii" => "📄 ascii", "binary" => "🔢 binary", "compressed" => "🗜️ compressed", _ => s })));
            pManager.AddIntegerParameter("CPU Count", "CPU", "Number of CPUs/subdomains to use. Optional; default is 1.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Initial Solid Time Step Factor", "SolidStep", "Initial solid time step factor for UMF controlDict. Optional.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Min Delta T", "MinDT", "Minimum time step between iterations. Optional.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Max Delta T", "MaxDT", "Maximum time step between iterations. Optional.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Min Fluid Iterations", "MinFI", "Minimum fluid iterations per time step. Optional.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Max Fluid Iterations", "MaxFI", "Maximum fluid iterations per time step. Optional.", GH_ParamAccess.item);
            // The selected text is passed through unchanged as pcEqnForm, so these option
            // spellings are written verbatim into controlDict.
            pManager.AddParameter(new GH_DropdownParam(new[] { "pc-based", "mixed" }, "PC Equation Form", "PcForm", "'pc-based' or 'mixed' (default is pc-based).", this, displayOverride:new Func<string, string>(s => s switch { "pc-based" => "📐 pc-based", "mixed" => "⚖️ mixed", _ => s })));
            pManager.AddNumberParameter("Damping Thickness", "DampThk", "Blending coefficients: damping thickness. Optional.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Alpha Coeff U", "AlphaU", "Blending coefficients: alphaCoeffU. Optional.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Alpha Coeff T", "AlphaT", "Blending coefficients: alphaCoeffT. Optional.", GH_ParamAccess.item);

            // Walking ParamCount marks all twelve inputs optional, including both dropdowns, and
            // also covers any parameter appended later.
            for (int i = 0; i < pManager.ParamCount; i++)
                pManager[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Simulation Settings", "Settings", "Simulation control settings.", GH_ParamAccess.item);
        }

        protected override void Solve(IGH_DataAccess DA)
        {
            // These locals only receive GetData output. The literals, including cpus = 1, never
            // reach the Setting, because an unread input becomes null below and BuildSetting then
            // writes nothing for it.
            int writeInt = 0; string writeFormatStr = ""; int cpus = 1; double solidStep = 0, minDT = 0, maxDT = 0, minFI = 0, maxFI = 0; string pcForm = "";
            double damp = 0, alphaU = 0, alphaT = 0;
            // One nullable per input: null means not supplied, and BuildSetting skips that key.
            int? wi = null; int? wf = null; int? cnt = null; double? ssf = null, mdt = null, mxd = null, mfi = null, mif = null; string? pcEqn = null; double? dt = null, au = null, at = null;

            // The dropdown string becomes a code: binary gives 1, compressed gives 2, and any
            // other text, ascii included, gives 0. If GetData fails, wf stays null and no
            // writeFormat entry is made.
            if (DA.GetData(1, ref writeFormatStr)) wf = writeFormatStr switch { "binary" => 1, "compressed" => 2, _ => 0 };
            // Each ternary keeps the value only when GetData succeeded. A connected input of 0 is
            // therefore kept, while a missing input becomes null.
            wi = DA.GetData(0, ref writeInt) ? writeInt : null;
            cnt = DA.GetData(2, ref cpus) ? cpus : null;
            ssf = DA.GetData(3, ref solidStep) ? solidStep : null;
            mdt = DA.GetData(4, ref minDT) ? minDT : null;
            mxd = DA.GetData(5, ref maxDT) ? maxDT : null;
            mfi = DA.GetData(6, ref minFI) ? minFI : null;
            mif = DA.GetData(7, ref maxFI) ? maxFI : null;
            pcEqn = DA.GetData(8, ref pcForm) ? pcForm : null;
            dt = DA.GetData(9, ref damp) ? damp : null;
            au = DA.GetData(10, ref alphaU) ? alphaU : null;
            at = DA.GetData(11, ref alphaT) ? alphaT : null;

            var variables = BuildSetting(wi, wf, cnt, ssf, mdt, mxd, mfi, mif, pcEqn, dt, au, at);

            DA.SetData(0, variables);
        }

        /// <summary>
        /// Static and stateless. Each argument is independent, and null (or an empty string for
        /// pcEqnForm) leaves its key out, so a caller can pass only the values it wants to set.
        /// </summary>
        public static MetaFOAM.Setting BuildSetting(
            int? writeInterval,
            int? writeFormat,
            int? cpus,
            double? initialSolidTimestepFactor,
            double? minDeltaT,
            double? maxDeltaT,
            double? minFluidIteration,
            double? maxFluidIteration,
            string pcEqnForm,
            double? dampingThickness,
            double? alphaCoeffU,
            double? alphaCoeffT)
        {
            // Entries accumulate in a plain list in parameter order and are wrapped into a Setting
            // only at the end.
            var variables = new List<Entry>();

            if (writeInterval != null) variables.Add(new Entry(new Address(TopFolder.system, "controlDict"), new EntryKey("writeInterval"), (double)writeInterval));
            if (writeFormat != null)
            {
                // This reverses the code from Solve: 1 gives binary, 2 gives compressed, and 0 or
                // any other number falls back to ascii, so a code of 7 still writes ascii.
                var fmt = "ascii"; if (writeFormat.Value == 1) fmt = "binary"; if (writeFormat.Value == 2) fmt = "compressed";
                variables.Add(new Entry(new Address(TopFolder.system, "controlDict"), new EntryKey("writeFormat"), fmt));
            }
            if (cpus != null)
            {
                // The subdomain count is written twice, once to the top-level decomposeParDict and
                // once to the one under air, so both decompositions get the same count; for
                // example, cpus 4 yields two entries of 4.
                variables.Add(new Entry(new Address(TopFolder.system, "decomposeParDict"), new EntryKey("numberOfSubdomains"), (double)cpus));
                variables.Add(new Entry(new Address(TopFolder.system, "air", "decomposeParDict"), new EntryKey("numberOfSubdomains"), (double)cpus));
            }
            if (initialSolidTimestepFactor != null)
                variables.Add(new Entry(new Address(TopFolder.system, "controlDict"), new EntryKey("initialSolidTimestepFactor"), (double)initialSolidTimestepFactor));
            if (minDeltaT != null)
                variables.Add(new Entry(new Address(TopFolder.system, "controlDict"), new EntryKey("minDeltaT"), (double)minDeltaT));
            if (maxDeltaT != null)
                variables.Add(new Entry(new Address(TopFolder.system, "controlDict"), new EntryKey("maxDeltaT"), (double)maxDeltaT));
            if (minFluidIteration != null)
                variables.Add(new Entry(new Address(TopFolder.system, "controlDict"), new EntryKey("minFluidIteration"), (double)minFluidIteration));
            if (maxFluidIteration != null)
                variables.Add(new Entry(new Address(TopFolder.system, "controlDict"), new EntryKey("maxFluidIteration"), (double)maxFluidIteration));
            // Null and empty strings are both skipped, which also covers a dropdown that yields
            // empty text.
            if (!string.IsNullOrEmpty(pcEqnForm))
                variables.Add(new Entry(new Address(TopFolder.system, "controlDict"), new EntryKey("pcEqnForm"), pcEqnForm));
            if (dampingThickness != null)
                variables.Add(new Entry(new Address(TopFolder.system, "controlDict"), new EntryKey("blendingCoeffs.dampingThickness"), (double)dampingThickness));
            if (alphaCoeffU != null)
                variables.Add(new Entry(new Address(TopFolder.system, "controlDict"), new EntryKey("blendingCoeffs.alphaCoeffU"), (double)alphaCoeffU));
            if (alphaCoeffT != null)
                variables.Add(new Entry(new Address(TopFolder.system, "controlDict"), new EntryKey("blendingCoeffs.alphaCoeffT"), (double)alphaCoeffT));

            return new MetaFOAM.Setting(variables);
        }
    }
}
