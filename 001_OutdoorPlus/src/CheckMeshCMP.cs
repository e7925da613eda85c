/*
 * Runs the OpenFOAM checkMesh utility on a case region when the Run toggle is on, and reports the
 * log text plus a pass or fail badge. Solve unwraps the Case input, remembers its on-disk folder
 * for the context menu, checks the optional region name, then calls RunCheckMesh with the engine
 * chosen on the component. The engine string is shared state: the button cycles it and the
 * Environment submenu sets it, both through SetEngine, which relabels the component and recomputes
 * it. Off Windows the engine is fixed to Docker, and the code attaches no button handler and
 * builds no submenu to change it.
 */
using Grasshopper.Kernel;
using GUI;
using MetaFOAM;
using System;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using OutdoorPlus.Properties;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

// checkMesh logs
namespace OutdoorPlus {
    public class CheckMeshCMP : GH_BeautifulComponent
    {
        /// <summary>
        /// Last case accepted by Solve; cleared together with _caseDir when the Case input is
        /// empty.
        /// </summary>
        private MetaFOAM.IRunnableCase _case;
        private string _caseDir; // cached for the right-click "Open Case Directory" item

        protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(Resources.checkmesh);

        public override Grasshopper.Kernel.GH_Exposure Exposure => GH_Exposure.tertiary;

        public override Guid ComponentGuid => new Guid("302FC2F2-A450-4C34-BA10-5A297BDBDCC8");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_ToggleParam("Run", "Run", "Run the checkMesh command.", this, false));
            pManager.AddGenericParameter("Case", "Case", "UMF case instance to check.", GH_ParamAccess.item);
            pManager.AddTextParameter("Region", "Region", "Region name to check.", GH_ParamAccess.item);
            // Region may stay unconnected; regionName then remains an empty string and is passed
            // to RunCheckMesh as is.
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("CheckMesh Logs", "Logs", "Log output from the checkMesh command.", GH_ParamAccess.item);
        }

        protected override void Solve(IGH_DataAccess DA)
        {
            // 讀取輸入
            bool run = false;
            object caseObj = null;
            string regionName = "";

            // Without a Run value nothing else is read, and the cached case and folder are left as
            // they were.
            if (!DA.GetData(0, ref run)) return;

            // A missing case clears both cached fields so the context menu no longer offers the
            // previous case's folder.
            if (!DA.GetData(1, ref caseObj) || caseObj == null)
            {
                _case = null;
                _caseDir = null;
                return;
            }

            // Unwrap GH_ObjectWrapper if necessary
            MetaFOAM.IRunnableCase meshCase;
            // Generic inputs may arrive wrapped in GH_ObjectWrapper; either way the payload must
            // implement IRunnableCase or the component reports an error.
            if (caseObj is Grasshopper.Kernel.Types.GH_ObjectWrapper wrapper)
                meshCase = wrapper.Value as MetaFOAM.IRunnableCase;
            else
                meshCase = caseObj as MetaFOAM.IRunnableCase;

            if (meshCase == null)
            {
                Error("Input must be an Outdoor Case, Outdoor+ Case, or Indoor Case.");
                return;
            }
            _case = meshCase;
            // The actual on-disk folder: Outdoor/Outdoor+ keep it on the public interface,
            // Indoor only on the concrete Case class.
            if (meshCase is ICheckableGeometry check) _caseDir = check.CheckCaseDir;
            else if (meshCase is MetaFOAM.Case caseBase) _caseDir = caseBase.CaseDir;
            DA.GetData(2, ref regionName);

            // Security validation
            if (!string.IsNullOrEmpty(regionName))
            {
                // ValidateIdentifier signals rejection by throwing; its message is shown as an
                // error and no check runs.
                try { MetaFOAM.Util.ValidateIdentifier(regionName); }
                catch (Exception ex) { Error("Security Error: " + ex.Message); return; }
            }

            // Stays empty when Run is false, so an idle solve outputs an empty log.
            string logOutput = string.Empty;

            if (run)
            {
                Message = "⌛ Checking...";

                // 執行 checkMesh
                MetaFOAM.OpenFoamEngine engine = selectedEngine switch
                {
                    "WSL"    => MetaFOAM.OpenFoamEngine.WSL,
                    "Docker" => MetaFOAM.OpenFoamEngine.Docker,
                    _        => MetaFOAM.OpenFoamEngine.BlueCFD,
                };

                // In the engine switch above, WSL and Docker map directly and any other string,
                // including BlueCFD, falls through to the BlueCFD engine.
                try
                {
                    logOutput = meshCase.RunCheckMesh(engine, regionName, 10);
                }
                catch (Exception ex)
                {
                    // A thrown error becomes the log text and goes through the same output and
                    // badge test as a real log.
                    logOutput = ex.Message;
                }

                // 簡單判斷成功或失敗
                Message = logOutput.Contains("Mesh OK.") ? "✅ Mesh OK" : "❌ Mesh Failed";
                // Reached whether RunCheckMesh returned or threw.
                ResetToggle("Run");
            }

            DA.SetData(0, logOutput);
        }
        /// <summary>
        /// Engine name read by Solve, the button, the menu and the label; the code expects BlueCFD,
        /// WSL or Docker.
        /// </summary>
        public string selectedEngine = "BlueCFD";
        public CheckMeshCMP() : base("CheckMesh", "CheckMesh", "Run the OpenFOAM checkMesh command for a case region.\nOutdoorPlus", "Eddy3D", "13 | Outdoor+ · Simulation")
        {
            // Off Windows no click handler is attached, so the button only displays the forced
            // Docker mode.
            if (!System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
            {
                selectedEngine = "Docker";
                ButtonText = "🐳 Docker";
                ButtonToolTip = "Only Docker mode is supported on this OS.";
            }
            else
            {
                ButtonText = "Switch Engine";
                ButtonToolTip = "Toggle between BlueCFD, WSL, and Docker execution environments.";
                OnButtonClick = (canvas, e) => ToggleEngine();
            }
            // On non-Windows this call returns at once and sets no label.
            UpdateModeLabel();
        }

        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            GH_DocumentObject.Menu_AppendSeparator(menu);
            // On-disk case folder lives on Outdoor (ICheckableGeometry) and OutdoorPlus.
            CaseMenuHelper.AppendOpenDirectory(menu, this, () => _caseDir);
            // The copy item's callback flashes a confirmation, then restores the engine label
            // through UpdateModeLabel.
            CaseMenuHelper.AppendCopyPath(menu, this, () => _caseDir,
                () => SetTransientLabel("✅ Path Copied!", 2000, UpdateModeLabel));

            GH_DocumentObject.Menu_AppendSeparator(menu);
            // The engine submenu is built only on Windows, matching the constructor's Docker-only
            // mode elsewhere.
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
            {
                ToolStripMenuItem envMenu = new ToolStripMenuItem("Environment");
                envMenu.ToolTipText = "Select the OpenFOAM execution environment";

                // Check marks are computed each time the menu is built, so they show the engine
                // current at that moment.
                ToolStripMenuItem bluecfdItem = new ToolStripMenuItem("BlueCFD", null, (sender, e) => SetEngine("BlueCFD")) { Checked = (selectedEngine == "BlueCFD") };
                bluecfdItem.ToolTipText = "Run using BlueCFD (Windows Native)";
                envMenu.DropDownItems.Add(bluecfdItem);

                ToolStripMenuItem wslItem = new ToolStripMenuItem("WSL", null, (sender, e) => SetEngine("WSL")) { Checked = (selectedEngine == "WSL") };
                wslItem.ToolTipText = "Run using Windows Subsystem for Linux";
                envMenu.DropDownItems.Add(wslItem);

                ToolStripMenuItem dockerItem = new ToolStripMenuItem("Docker", null, (sender, e) => SetEngine("Docker")) { Checked = (selectedEngine == "Docker") };
                dockerItem.ToolTipText = "Run using Docker container";
                envMenu.DropDownItems.Add(dockerItem);

                menu.Items.Add(envMenu);
            }
        }

        private void SetEngine(string option)
        {
            selectedEngine = option;
            UpdateModeLabel();
            // Expiring re-runs Solve; checkMesh itself runs again only if Run is true at that
            // point.
            ExpireSolution(true);
        }

        private void UpdateModeLabel()
        {
            if (!OperatingSystem.IsWindows())
            {
                return;
            }

            // An unknown engine name gets no emoji and is shown as the raw string.
            string emoji = selectedEngine switch
            {
                "BlueCFD" => "🌀 ",
                "WSL" => "🐧 ",
                "Docker" => "🐳 ",
                _ => ""
            };
            LabelUI.SetLabel(this, emoji + selectedEngine);
        }
        private void ToggleEngine()
        {
            // Cycles BlueCFD to WSL to Docker and back; any unexpected value restarts at BlueCFD.
            if (selectedEngine == "BlueCFD") SetEngine("WSL");
            else if (selectedEngine == "WSL") SetEngine("Docker");
            else SetEngine("BlueCFD");
        }
    }
}
