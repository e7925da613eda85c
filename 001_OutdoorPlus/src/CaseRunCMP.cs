/*
 * Grasshopper component that prepares and runs a simulation case through one of three execution
 * environments: BlueCFD, WSL or Docker. It passes on the case and the latest log text. Solve
 * unwraps and checks the input case and warns when the chosen engine looks unavailable. It then
 * calls the case's meshing and solver methods for that engine. Each step it starts schedules its
 * toggle back to false, so a step fires once per press. The engine choice lives in selectedOption,
 * which the button, the context menu, Read and Write change or persist; on Windows,
 * UpdateModeLabel shows it on the component label.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;

using OutdoorPlus;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI.Canvas;
using Rhino.Geometry;

using MetaFOAM;

using GUI;
using GUI.Analytics;


namespace OutdoorPlus
{
    public class CaseRunCMP : GH_BeautifulComponent
    {
        /// <summary>
        /// Milliseconds that the context-menu status labels stay up before the callback restores
        /// the engine label.
        /// </summary>
        private const int StatusLabelDurationMs = 2000;
        /// <summary>
        /// Key under which Write stores the platform the file was saved on; Read compares it with
        /// the current platform to decide whether the saved engine is kept.
        /// </summary>
        private const string SelectedEnginePlatformKey = "SelectedEnginePlatform";

        /// <summary>
        /// Output of the last prepare or run step; it survives later solves, so the Logs output and
        /// Copy Logs keep showing the most recent result even when no step runs.
        /// </summary>
        public string logs = "";
        /// <summary>
        /// Solve matches this by exact, case-sensitive text, so any value other than BlueCFD, WSL
        /// or Docker makes Solve skip both steps and only pass the case through.
        /// </summary>
        public string selectedOption = "BlueCFD";

        // Internal state to prevent reentrant runs
        private bool _preparing = false;
        private bool _running = false;
        /// <summary>
        /// Last valid input case, kept so the menu's Open Directory and Copy Path can reach its
        /// CaseDir; set back to null whenever the input is missing or of another type.
        /// </summary>
        private OutdoorPlusCase _umfCase = null;
        

        public CaseRunCMP()
            : base("Case Run", "CaseRun",
                "Prepare and run a UMF case.\nOutdoorPlus",
                "Eddy3D", "13 | Outdoor+ · Simulation")
        {
            // Outside Windows the engine is fixed to Docker and no click handler is attached, so
            // the button only shows the mode; on Windows each click moves to the next engine.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                selectedOption = "Docker";
                ButtonText = "🐳 Docker";
                ButtonToolTip = "Only Docker mode is supported on this OS.";
            }
            else
            {
                ButtonText = "Switch Engine";
                ButtonToolTip = "Toggle between BlueCFD, WSL, and Docker execution environments.";
                OnButtonClick = (canvas, e) => ToggleSelectedOption();
            }
            // Outside Windows this call returns at once, so the button text set above is the only
            // mode indicator there.
            UpdateModeLabel();
        }

        protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(Properties.Resources.caserun);
        public override Guid ComponentGuid => new Guid("84E0066A-AD42-4583-8495-864D93AF969C");
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Case", "Case", "Case to prepare and/or run.", GH_ParamAccess.item);
            pManager.AddParameter(new GH_ToggleParam("Prepare", "Prep", "Prepare meshing and case setup.", this, false));
            pManager.AddParameter(new GH_ToggleParam("Run", "Run", "Run the simulation solver.", this, false));
            pManager.AddParameter(new GH_ToggleParam("Parallel", "Parallel", "Run the case in parallel if enabled.", this, false));
            // The three toggles default to false and are optional, so a case wired in alone is
            // passed through without meshing or solving.
            Params.Input[1].Optional = true;
            Params.Input[2].Optional = true;
            Params.Input[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Case", "Case", "Updated case after prepare/run.", GH_ParamAccess.item);
            pManager.AddTextParameter("Logs", "Logs", "Latest execution logs.", GH_ParamAccess.item);
        }

        /// <summary>
        /// Both steps can run in one solve, prepare first, on the same case with the same parallel
        /// flag; logs then holds only the solver output, while prepareLog.txt keeps the meshing
        /// output.
        /// </summary>
        protected override void Solve(IGH_DataAccess DA)
        {
            bool prepare = false;
            bool run = false;
            bool parallel = false;

            object inputCase = null;
            if (!DA.GetData(0, ref inputCase) || inputCase == null)
            {
                _umfCase = null;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input case is null or invalid.");
                // Resetting both toggles here means a press made while no valid case was connected
                // is switched off rather than left waiting.
                ResetInput("Prepare");
                ResetInput("Run");
                return;
            }

            // Cases arriving over generic wires may come wrapped in GH_ObjectWrapper; unwrapping
            // first lets the type test below see the case itself.
            if (inputCase is GH_ObjectWrapper wrapper)
            {
                inputCase = wrapper.Value;
            }

            if (!(inputCase is OutdoorPlusCase umfCase))
            {
                _umfCase = null;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input case is null or invalid.");
                ResetInput("Prepare");
                ResetInput("Run");
                return;
            }

            _umfCase = umfCase;
            // An unset optional toggle leaves its local at the false default.
            DA.GetData(1, ref prepare);
            DA.GetData(2, ref run);
            DA.GetData(3, ref parallel);

            // Prevent re-entrancy when toggles are still true from previous run
            if (prepare && _preparing) prepare = false;
            // The flags stay set until the reset that ResetInput schedules has happened, so a
            // solve that comes while a toggle still reads true does not start the same step again.
            // The reset is scheduled as the step starts, so it also comes when the step throws.
            if (run && _running) run = false;

            // This only adds error messages; the steps below still run when the engine is reported
            // as unavailable.
            WarnIfSelectedEngineIsUnavailable();

            // The three branches differ only in which engine methods and which analytics label
            // they use.
            if (selectedOption == "BlueCFD")
            {
                if (prepare)
                {
                    _preparing = true;
                    ResetInput("Prepare");
                    // A failed backup is reported as an error, but meshing still goes ahead.
                    try { umfCase.EnsureInitialRegionBackups(); }
                    catch (Exception bex) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Backup failed: " + bex.Message); }
                    logs = umfCase.RunMeshingBlueCFD(parallel);
                    // prepareLog.txt in the case directory is overwritten on every prepare; the
                    // solver output from a run is not written to a file here.
                    File.WriteAllText(Path.Combine(umfCase.CaseDir, "prepareLog.txt"), logs);
                    Analytics.TrackMeshCase("BlueCFD", "outdoor+");
                }

                if (run)
                {
                    _running = true;
                    ResetInput("Run");
                    logs = umfCase.RunSimulationBlueCFD(parallel);
                    Analytics.TrackSimulateCase("BlueCFD", "outdoor+");
                }
            }
            else if (selectedOption == "WSL")
            {
                if (prepare)
                {
                    _preparing = true;
                    ResetInput("Prepare");
                    try { umfCase.EnsureInitialRegionBackups(); }
                    catch (Exception bex) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Backup failed: " + bex.Message); }
                    logs = umfCase.RunMeshingWSL(parallel);
                    File.WriteAllText(Path.Combine(umfCase.CaseDir, "prepareLog.txt"), logs);
                    Analytics.TrackMeshCase("WSL", "outdoor+");
                }

                if (run)
                {
                    _running = true;
                    ResetInput("Run");
                    logs = umfCase.RunSimulationWSL(parallel);
                    Analytics.TrackSimulateCase("WSL", "outdoor+");
                }
            }
            else if (selectedOption == "Docker")
            {
                if (prepare)
                {
                    _preparing = true;
                    ResetInput("Prepare");
                    try { umfCase.EnsureInitialRegionBackups(); }
                    catch (Exception bex) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Backup failed: " + bex.Message); }
                    logs = umfCase.RunMeshingDocker(parallel);
                    File.WriteAllText(Path.Combine(umfCase.CaseDir, "prepareLog.txt"), logs);
                    Analytics.TrackMeshCase("Docker", "outdoor+");
                }

                if (run)
                {
                    _running = true;
                    ResetInput("Run");
                    logs = umfCase.RunSimulationDocker(parallel);
                    Analytics.TrackSimulateCase("Docker", "outdoor+");
                }
            }


            // The same case object is output whether or not a step ran, carrying whatever changes
            // the steps made to it.
            DA.SetData(0, umfCase);
            DA.SetData(1, logs);
        }

        

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            GH_DocumentObject.Menu_AppendSeparator(menu);
            var copyItem = Menu_AppendItem(menu, "📋 Copy Logs", (sender, e) =>
            {
                // With no logs, the item adds an error message and shows a short warning label,
                // and the clipboard is left as it was.
                if (string.IsNullOrEmpty(logs))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Logs are empty.");
                    SetTransientLabel("⚠️ Log empty", StatusLabelDurationMs, () => { UpdateModeLabel(); OnDisplayExpired(false); });
                    return;
                }
                Eto.Forms.Clipboard.Instance.Text = logs;
                SetTransientLabel("✅ Logs copied!", StatusLabelDurationMs, () => { UpdateModeLabel(); OnDisplayExpired(false); });
            });
            copyItem.ToolTipText = "Copy the simulation logs to the clipboard.";

            // Case menu items: Open Directory + Copy Path
            CaseMenuHelper.AppendOpenDirectory(
                menu,
                this,
                () => _umfCase?.CaseDir
            );
            // Both helpers get delegates that return the CaseDir of the last valid case, or null
            // when none is held; Copy Path also gets the callback that shows its confirmation
            // label.
            CaseMenuHelper.AppendCopyPath(
                menu,
                this,
                () => _umfCase?.CaseDir,
                () => SetTransientLabel("✅ Path copied!", StatusLabelDurationMs, () => { UpdateModeLabel(); OnDisplayExpired(false); })
            );

            GH_DocumentObject.Menu_AppendSeparator(menu);
            // Like the constructor, the Environment submenu is offered only on Windows; elsewhere
            // Docker is the only choice.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                var engineMenu = new ToolStripMenuItem("Environment");
                engineMenu.ToolTipText = "Select the OpenFOAM execution environment";

                // Each item is checked when it matches the current engine, and choosing it goes
                // through SetSelectedOption.
                var blueCfdItem = new ToolStripMenuItem("BlueCFD", null, (sender, e) => SetSelectedOption("BlueCFD"))
                {
                    Checked = (selectedOption == "BlueCFD")
                };
                blueCfdItem.ToolTipText = "Run using BlueCFD (Windows Native)";
                engineMenu.DropDownItems.Add(blueCfdItem);

                var wslItem = new ToolStripMenuItem("WSL", null, (sender, e) => SetSelectedOption("WSL"))
                {
                    Checked = (selectedOption == "WSL")
                };
                wslItem.ToolTipText = "Run using Windows Subsystem for Linux";
                engineMenu.DropDownItems.Add(wslItem);

                var dockerItem = new ToolStripMenuItem("Docker", null, (sender, e) => SetSelectedOption("Docker"))
                {
                    Checked = (selectedOption == "Docker")
                };
                dockerItem.ToolTipText = "Run using Docker container";
                engineMenu.DropDownItems.Add(dockerItem);

                menu.Items.Add(engineMenu);
            }
        }

        /// <summary>
        /// Expiring the solution makes Solve run again at once with the new engine, including its
        /// availability warning.
        /// </summary>
        private void SetSelectedOption(string option)
        {
            selectedOption = option;
            UpdateModeLabel();
            ExpireSolution(true);
        }
        private void UpdateModeLabel()
        {
            // Outside Windows the label is never set, because Docker is the only engine there.
            if (!OperatingSystem.IsWindows())
            {
                return;
            }

            // An unknown engine name gets no prefix and is shown as it stands.
            string prefix = selectedOption switch
            {
                "BlueCFD" => "🌀 ",
                "WSL" => "🐧 ",
                "Docker" => "🐳 ",
                _ => ""
            };

            LabelUI.SetLabel(this, prefix + selectedOption);
        }

        
        /// <summary>
        /// Cycles BlueCFD, then WSL, then Docker, then back to BlueCFD; any other value goes to
        /// BlueCFD.
        /// </summary>
        private void ToggleSelectedOption()
        {
            if (selectedOption == "BlueCFD")
            {
                SetSelectedOption("WSL");
            }
            else if (selectedOption == "WSL")
            {
                SetSelectedOption("Docker");
            }
            else
            {
                SetSelectedOption("BlueCFD");
            }
        }

        /// <summary>
        /// Schedules a solution 5 ms later whose callback runs before that solve, switches the
        /// named toggle off and clears the matching in-progress flag. The toggle is found by
        /// parameter Name, so a name with no matching GH_ToggleParam only clears a flag.
        /// </summary>
        private void ResetInput(string name)
        {
            OnPingDocument().ScheduleSolution(5, doc =>
            {
                var toggle = Params.Input
                    .Find(p => p.Name == name) as GH_ToggleParam;
                toggle?.SetToggle(false);
                if (name == "Prepare") _preparing = false;
                if (name == "Run") _running = false;
            });
        }

        /// <summary>
        /// Reads the cached install snapshot first and probes the engine live only when no snapshot
        /// can be read or the cache lookup returns false; ready and details start as true and empty
        /// so a lookup that leaves them alone counts as installed.
        /// </summary>
        private void WarnIfSelectedEngineIsUnavailable()
        {
            bool ready = true;
            string details = string.Empty;
            bool usedCache = false;

            if (EngineInstallStatusCache.TryRead(EngineInstallStatusCache.OutdoorPlusCachePath, out var snapshot, out _)
                && snapshot != null)
            {
                usedCache = EngineInstallStatusCache.TryGetEngineStatus(snapshot, selectedOption, ref ready, ref details);
            }

            if (!usedCache)
            {
                ready = CheckEngineLive(selectedOption, out details);
            }

            if (!ready)
            {
                AddRuntimeMessage(
                    GH_RuntimeMessageLevel.Error,
                    $"{selectedOption} is selected but not installed. {details}"
                );
                return;
            }

            // The BlueCFD check for spaces in the core directory runs only once the engine counts
            // as installed, and its warning is also raised as an error.
            if (string.Equals(selectedOption, "BlueCFD", StringComparison.OrdinalIgnoreCase)
                && BlueCfdConfig.CoreDirHasSpaces)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, BlueCfdConfig.SpacesInPathWarning);
            }
        }

        /// <summary>
        /// Unlike Solve, this ignores case in the engine name; an unknown name counts as not
        /// installed and gets its own detail text.
        /// </summary>
        private static bool CheckEngineLive(string engineName, out string details)
        {
            if (string.Equals(engineName, "BlueCFD", StringComparison.OrdinalIgnoreCase))
            {
                return EngineInstallationProbe.IsBlueCfdInstalled(out details);
            }
            if (string.Equals(engineName, "WSL", StringComparison.OrdinalIgnoreCase))
            {
                return EngineInstallationProbe.IsWslInstalled(out details);
            }
            if (string.Equals(engineName, "Docker", StringComparison.OrdinalIgnoreCase))
            {
                return EngineInstallationProbe.IsDockerInstalled(out details);
            }

            details = "Unknown simulation engine selection.";
            return false;
        }

        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            Analytics.TrackComponentView("CaseRun");
        }

        /// <summary>
        /// Storing the platform next to the engine lets Read tell whether the file comes from
        /// another kind of system.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetString("SelectedEngine", selectedOption);
            writer.SetString(SelectedEnginePlatformKey, CurrentEnginePlatform());
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            string savedEngine = string.Empty;
            string savedPlatform = string.Empty;
            // Outside Windows only a saved Docker choice is taken; anything else leaves
            // selectedOption at Docker, as the constructor set it.
            if (reader.TryGetString("SelectedEngine", ref savedEngine) && !string.IsNullOrWhiteSpace(savedEngine)
                && (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || savedEngine == "Docker"))
            {
                reader.TryGetString(SelectedEnginePlatformKey, ref savedPlatform);
                selectedOption = ResolveEngineForCurrentMachine(savedEngine, savedPlatform);
            }
            var result = base.Read(reader);
            // Refreshes the label after loading, because the constructor set it before the saved
            // engine was known.
            UpdateModeLabel();
            return result;
        }

        /// <summary>
        /// Example: a file saved on Windows with WSL and reopened on Windows where WSL probes as
        /// installed keeps WSL; if WSL is missing, the first installed engine in the order BlueCFD,
        /// WSL, Docker is used. An unrecognised saved name is treated as BlueCFD.
        /// </summary>
        private static string ResolveEngineForCurrentMachine(string savedEngine, string savedPlatform)
        {
            if (!OperatingSystem.IsWindows())
            {
                return "Docker";
            }

            string normalized = NormalizeEngineName(savedEngine) ?? "BlueCFD";
            bool samePlatform = string.Equals(
                savedPlatform,
                CurrentEnginePlatform(),
                StringComparison.OrdinalIgnoreCase);

            if (samePlatform && IsEngineAvailableOnThisMachine(normalized))
            {
                return normalized;
            }

            // File opened on another platform: keep a Windows engine when it is available here.
            if (!samePlatform
                && !string.Equals(normalized, "Docker", StringComparison.OrdinalIgnoreCase)
                && IsEngineAvailableOnThisMachine(normalized))
            {
                return normalized;
            }

            // Reached when the saved engine is not installed here, or when a Docker choice came
            // from another platform; such a file moves to BlueCFD or WSL when either is installed.
            return PickPreferredAvailableEngine(normalized);
        }

        /// <summary>
        /// Tries BlueCFD, WSL and Docker in that order. When none probes as installed, it returns
        /// the fallback if that is BlueCFD or WSL, and BlueCFD for Docker or an unknown name.
        /// </summary>
        private static string PickPreferredAvailableEngine(string fallback)
        {
            foreach (var engine in new[] { "BlueCFD", "WSL", "Docker" })
            {
                if (IsEngineAvailableOnThisMachine(engine))
                {
                    return engine;
                }
            }

            string normalizedFallback = NormalizeEngineName(fallback);
            if (!string.Equals(normalizedFallback, "Docker", StringComparison.OrdinalIgnoreCase))
            {
                return normalizedFallback ?? "BlueCFD";
            }

            return "BlueCFD";
        }

        /// <summary>
        /// Each call runs a live probe, so resolving an engine in Read can probe several engines in
        /// turn.
        /// </summary>
        private static bool IsEngineAvailableOnThisMachine(string engineName)
        {
            return CheckEngineLive(engineName, out _);
        }

        /// <summary>
        /// Maps any casing of the three engine names to its canonical form; other names give null,
        /// which callers replace with BlueCFD.
        /// </summary>
        private static string NormalizeEngineName(string engineName)
        {
            if (string.Equals(engineName, "BlueCFD", StringComparison.OrdinalIgnoreCase)) return "BlueCFD";
            if (string.Equals(engineName, "WSL", StringComparison.OrdinalIgnoreCase)) return "WSL";
            if (string.Equals(engineName, "Docker", StringComparison.OrdinalIgnoreCase)) return "Docker";
            return null;
        }

        private static string CurrentEnginePlatform()
        {
            // Only two values are ever stored: every system that is not Windows counts as Other.
            return OperatingSystem.IsWindows() ? "Windows" : "Other";
        }
    }
}
