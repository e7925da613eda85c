/*
 * Builds, writes or clears an Outdoor+ case from Grasshopper inputs. Three toggles drive it, and
 * only the first true one in the order Read, Write, Clear acts in a solve. Read builds an
 * OutdoorPlusCase in memory. Write builds and writes the case on a background task over two
 * solves: the first starts the task and returns, and the task's continuation stores a result or
 * error in fields and schedules a new solution, which picks it up. Clear empties the case folder.
 * UmfCase and SBLogs persist between solves, so the outputs keep showing the last case while no
 * toggle is on. A missing required input or a failed validation unticks any toggles that were on
 * and ends the solve without outputs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.IO;
using GH_IO.Serialization;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Types.Transforms;
using Rhino.Geometry;

using MetaFOAM;
using Rhino.Display;
using OutdoorPlus.Properties;
using GUI;

namespace OutdoorPlus;

public class UMFCaseCMP : GH_BeautifulComponent
{
    /// <summary>
    /// Default working directory for Outdoor+ cases.
    /// </summary>
    private static readonly string DefaultWorkingDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Eddy3D", "OutdoorPlus");
    
    // Status label duration in milliseconds
    private const int StatusLabelDurationMs = 2000;
    
    // Async write state
    private System.Threading.Tasks.Task? _writeTask;
    /// <summary>
    /// Set by the write task's continuation on success, on a thread-pool thread, and taken up and
    /// cleared by the next solve with Write still on.
    /// </summary>
    private (string logs, OutdoorPlusCase umfCase)? _writeResult;
    /// <summary>
    /// Message of a faulted write task, reported once by the next solve with Write on and then
    /// cleared.
    /// </summary>
    private string? _writeError;
    public UMFCaseCMP()
        : base("Outdoor+ Case", "Out+Case",
            "Create, read, and manage an Outdoor+ (UMF microclimate) case.\nOutdoorPlus", "Eddy3D", "13 | Outdoor+ · Simulation")
    {
    }
    
    /// <summary>
    /// The case being managed.
    /// </summary>
    private OutdoorPlusCase UmfCase { get; set; }
    
    /// <summary>
    /// StringBuilder for collecting logs.
    /// </summary>
    private StringBuilder SBLogs { get; } = new StringBuilder();

    protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(Resources.umfcase);

    public override Guid ComponentGuid => new Guid("C23DD0BE-D8E0-4336-9B19-04C350FA37F2");
    /// <summary>
    /// Solve reads these inputs by index (0 to 14), so changing their order or inserting one shifts
    /// every GetData call.
    /// </summary>
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        // Toggles are unticked through ResetInput after acting, so each press runs its action
        // once.
        pManager.AddParameter(new GH_ToggleParam("Read Case", "Read",
            "Read an existing case from the working directory.",
            this, false));
        pManager[0].Optional = true;
        
        pManager.AddParameter(new GH_ToggleParam("Write", "Write",
            "Write the case files to the working directory.",
            this, false));
        pManager[1].Optional = true;
        
        pManager.AddParameter(new GH_ToggleParam("Clear Case", "Clear",
            "Delete all files for this case in the working directory.",
            this, false));
        pManager[2].Optional = true;
        
        // Case Name has no default and is not optional; Solve stops at once when it is missing.
        pManager.AddTextParameter("Case Name", "Name",
            "Case folder name (no spaces).",
            GH_ParamAccess.item);
        
        // A connected empty or whitespace directory also falls back to the default in Solve.
        pManager.AddTextParameter("Working Directory", "Dir",
            "Folder for case files and results.",
            GH_ParamAccess.item, DefaultWorkingDirectory);
        pManager[4].Optional = true;

        pManager.AddGenericParameter("Air Region", "Air",
            "Air region for this case.",
            GH_ParamAccess.item);

        pManager.AddGenericParameter("Vegetation Region", "Vegetation",
            "Vegetation region for this case.",
            GH_ParamAccess.item);

        pManager.AddGenericParameter("Building Region", "BR",
            "Building region of this case", 
            GH_ParamAccess.item);

        pManager.AddGenericParameter("Terrain Region", "Terrain",
            "Terrain region for this simulation (optional).",
            GH_ParamAccess.item);
        pManager[8].Optional = true;

        // Required list; the values are passed through unchanged as an array to the
        // OutdoorPlusCase constructor.
        pManager.AddNumberParameter("Domain Parameters", "Domain",
            "Domain and refinement box parameters.",
            GH_ParamAccess.list);

        pManager.AddGenericParameter("Timing Settings", "Timing",
            "Case timing settings.",
            GH_ParamAccess.item);
        
        pManager.AddGenericParameter("Simulation Settings", "SimSettings",
            "Simulation control settings.",
            GH_ParamAccess.item);
        pManager[11].Optional = true;

        pManager.AddGenericParameter("Simulation Mesh Settings", "MeshSettings",
            "Simulation mesh settings.",
            GH_ParamAccess.item);
        pManager[12].Optional = true;

        pManager.AddGenericParameter("View Factor Settings", "ViewFactors",
            "View factor settings.",
            GH_ParamAccess.item);
        pManager[13].Optional = true;

        // Custom entries are wrapped in one extra Setting and merged after the other settings.
        pManager.AddGenericParameter("Custom Entries", "Custom",
            "Optional additional entries to merge into the case.",
            GH_ParamAccess.list);
        pManager[14].Optional = true;
    }

    /// <summary>
    /// Solve sets these outputs by index 0 to 5 in this order.
    /// </summary>
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddTextParameter("Logs", "Logs",
            "Case modification logs.", GH_ParamAccess.item);

        pManager.AddGenericParameter("Case", "Case",
            "UMF case instance.", GH_ParamAccess.item);
            
        pManager.AddBoxParameter("Domain Box", "DomBox",
            "Resolved simulation domain box.", GH_ParamAccess.item);

        pManager.AddBoxParameter("Refinement Box", "RefBox",
            "Refinement box derived from the case.", GH_ParamAccess.item);

        pManager.AddMeshParameter("Total Mesh", "TotalMesh",
            "Total mesh for the case.", GH_ParamAccess.item);

        pManager.AddMeshParameter("Building", "Building",
            "Building mesh.", GH_ParamAccess.item);
    }

    protected override void Solve(IGH_DataAccess DA)
    {
        bool read = false, write = false, clear = false;
        string caseName = "", workDir = "";
        AirRegion? airReg = null;
        VegetationRegion? vegReg = null;
        BuildingRegion? buildingReg = null;
        TerrainRegion? terrainReg = null;
        List<double> domainParas = new List<double>();
        Setting? timingSetting = null;
        Setting? simSetting = null;
        Setting? meshSetting = null;
        Setting? viewFactorSetting = null;
        List<Entry> customEntries = new List<Entry>();
        // Collects whichever optional settings arrive, in the order timing, simulation, mesh, view
        // factors, custom.
        Setting userSetting = new Setting();

        DA.GetData(0, ref read);
        DA.GetData(1, ref write);
        DA.GetData(2, ref clear);
        // Toggles that were on are unticked even on early exit, so they do not stay latched while
        // inputs are incomplete.
        if (!DA.GetData(3, ref caseName)) 
        { 
            ResetReadAndWriteAndClearInputs(read, write, clear);
            return; 
        }
        // Spaces are stripped before validation, so "my case" becomes "mycase".
        caseName = caseName.Replace(" ", "");
        
        // Validate case name for security
        try
        {
            // Any exception from validation is reported as a security error and stops the solve.
            Util.ValidateIdentifier(caseName);
        }
        catch (Exception ex)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Security Error: " + ex.Message);
            ResetReadAndWriteAndClearInputs(read, write, clear);
            return;
        }

        DA.GetData(4, ref workDir);
        if (string.IsNullOrWhiteSpace(workDir))
        {
            workDir = DefaultWorkingDirectory;
        }
        
        // Validate working directory for security
        try
        {
            Util.ValidatePath(workDir);
        }
        catch (Exception ex)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Security Error: " + ex.Message);
            ResetReadAndWriteAndClearInputs(read, write, clear);
            return;
        }

        // Air, vegetation and building regions are required; terrain may be absent, which picks
        // the constructor overload without a TerrainRegion.
        if (!DA.GetData(5, ref airReg)) { ResetReadAndWriteAndClearInputs(read, write, clear); return; }
        if (!DA.GetData(6, ref vegReg)) { ResetReadAndWriteAndClearInputs(read, write, clear); return; }
        if (!DA.GetData(7, ref buildingReg)) { ResetReadAndWriteAndClearInputs(read, write, clear); return; }
        DA.GetData(8, ref terrainReg);
        if (!DA.GetDataList(9, domainParas)) { ResetReadAndWriteAndClearInputs(read, write, clear); return; }
        
        // Each optional setting is merged only when GetData succeeds, so unconnected settings add
        // nothing.
        if (DA.GetData(10, ref timingSetting)) userSetting.AddSetting(timingSetting);
        if (DA.GetData(11, ref simSetting)) userSetting.AddSetting(simSetting);
        if (DA.GetData(12, ref meshSetting)) userSetting.AddSetting(meshSetting);
        if (DA.GetData(13, ref viewFactorSetting)) userSetting.AddSetting(viewFactorSetting);
        if (DA.GetDataList(14, customEntries)) userSetting.AddSetting(new Setting(customEntries));

        // Read is tested first, so with several toggles on only Read acts and only its toggle is
        // unticked here.
        if (read)
        {
            // Create a brand new case from the inputs
            if (terrainReg is null)
                UmfCase = new OutdoorPlusCase(caseName, workDir, domainParas.ToArray(),
                    new AirRegion(airReg), new VegetationRegion(vegReg), new BuildingRegion(buildingReg), userSetting);
            else
                UmfCase = new OutdoorPlusCase(caseName, workDir, domainParas.ToArray(), new AirRegion(airReg), new VegetationRegion(vegReg),
                    new BuildingRegion(buildingReg), userSetting, new TerrainRegion(terrainReg));

            // Logs from an earlier write or clear are dropped so they are not shown alongside the
            // newly read case.
            SBLogs.Clear();
            SetTransientLabel("✅ Read: done", StatusLabelDurationMs, ClearStatusLabel);
            ResetInput("Read Case");
        }
        else if (write)
        {
            // Check if async task is already running - ignore if so
            if (_writeTask is not null && !_writeTask.IsCompleted)
            {
                // A solve while a write is still running starts nothing and leaves Write on, so
                // the solve that the finished write schedules takes up its result.
                return;
            }
            
            // Check if async task just completed with result
            if (_writeResult is not null)
            {
                // Use the completed result
                var (logs, case_) = _writeResult.Value;
                // The task's logs replace the current ones, and the built case becomes UmfCase.
                SBLogs.Clear();
                SBLogs.Append(logs);
                UmfCase = case_;
                
                // Clear state
                _writeResult = null;
                // Both fields are cleared so the next Write press starts a fresh task rather than
                // reusing this outcome.
                _writeError = null;
                
                SetTransientLabel("✅ Write: done", StatusLabelDurationMs, ClearStatusLabel);
                // Unlike the other actions, Write returns here and does not reach the output block
                // in this solve.
                GUI.Analytics.Analytics.TrackWriteCase("outdoor+");
                ResetInput("Write");
                return;
            }
            
            // Handle error case
            if (_writeError is not null)
            {
                // The error is shown and Write is unticked, so a failed write is not retried until
                // pressed again.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, _writeError);
                _writeError = null;
                ResetInput("Write");
                return;
            }
            
            // Capture data for async operation
            var capturedCaseName = caseName;
            var capturedWorkDir = workDir;
            var capturedDomainBoxParas = domainParas.ToArray();
            var capturedAirOrig = airReg;
            var capturedVegOrig = vegReg;
            var capturedBuildingOrig = buildingReg;
            var capturedTerrainOrig = terrainReg;
            var capturedSetting = userSetting;
            
            // Set status label
            SetTransientLabel("⌛ Write: working...", StatusLabelDurationMs, ClearStatusLabel);
            
            // Fire async task
            _writeTask = System.Threading.Tasks.Task.Run(() =>
            {
                // Regions and the case are built on the worker thread, so the case construction
                // and WriteCase run off the UI thread.
                var airReg2 = new AirRegion(capturedAirOrig);
                var vegReg2 = new VegetationRegion(capturedVegOrig);
                var buildingReg2 = new BuildingRegion(capturedBuildingOrig);
                var terrainReg2 = capturedTerrainOrig is not null ? new TerrainRegion(capturedTerrainOrig) : null;
                
                var umfCase = terrainReg2 is null
                    ? new OutdoorPlusCase(capturedCaseName, capturedWorkDir, capturedDomainBoxParas,
                        airReg2, vegReg2, buildingReg2, capturedSetting)
                    : new OutdoorPlusCase(capturedCaseName, capturedWorkDir, capturedDomainBoxParas,
                        airReg2, vegReg2, buildingReg2, capturedSetting, terrainReg2);

                var sbLogs = new StringBuilder();
                // An exception from WriteCase faults the task and ends up in _writeError, whereas
                // a backup failure below is only logged as a warning.
                sbLogs.Append(umfCase.WriteCase());
                try
                {
                    sbLogs.Append(umfCase.EnsureInitialRegionBackups());
                }
                catch (Exception ex)
                {
                    sbLogs.AppendLine($"WARNING: Failed to create region backups: {ex.Message}");
                }

                return (sbLogs.ToString(), umfCase);
            }).ContinueWith(t =>
            {
                // t.Exception is an AggregateException; the first inner message is kept, with
                // fallback text if there is none.
                if (t.IsFaulted)
                {
                    _writeError = t.Exception?.InnerException?.Message ?? "Unknown write error";
                    _writeResult = null;
                }
                else
                {
                    _writeResult = t.Result;
                }
                
                // Trigger solution to refresh UI
                Rhino.RhinoApp.InvokeOnUiThread(() =>
                {
                    // Runs on the UI thread because it touches the document; ExpireSolution inside
                    // the scheduled solution makes Solve run again with Write still on, so it
                    // takes up _writeResult or _writeError. With no document, the null check skips
                    // the refresh.
                    OnPingDocument()?.ScheduleSolution(5, doc => { ExpireSolution(false); });
                });
            });
            
            // Return early - async task will handle the result
            return;
        }
        else if (clear)
        {
            // Clear the case folder
            var directoryPath = Path.Combine(workDir, caseName);
            // Only a message about the outcome remains in the logs.
            SBLogs.Clear();
            
            // A missing folder is reported in the logs, not as an error.
            if (Directory.Exists(directoryPath))
            {
                Util.ClearDirectory(directoryPath);
                SBLogs.Append($"Case directory '{directoryPath}' was cleared");
            }
            else
            {
                SBLogs.Append($"Case directory '{directoryPath}' does not exist");
            }

            // With no case left, the output block below sets nothing.
            UmfCase = null;
            SetTransientLabel("🧹 Clean: done", StatusLabelDurationMs, ClearStatusLabel);
            ResetInput("Clear Case");
        }

        // Set output data
        if (UmfCase is not null)
        {
            // Outputs are set only when a case exists, so after a clear or before any read or
            // write they stay empty.
            DA.SetData(0, SBLogs.ToString());
            DA.SetData(1, UmfCase);
            DA.SetData(2, UmfCase.DomainBox);
            DA.SetData(3, UmfCase.RefinementBox);
            DA.SetData(4, UmfCase.DisplayMesh); // let grasshopper deep copy the mesh
            // The building mesh is converted by UMFUtil.STLMeshToRhinoMesh before output.
            DA.SetData(5, UMFUtil.STLMeshToRhinoMesh(UmfCase.BuildingRegion.Mesh));
        }
    }

    /// <summary>
    /// The case directory is fetched through lambdas at click time, so the items follow the current
    /// case and get null when there is none.
    /// </summary>
    protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
    {
        base.AppendAdditionalComponentMenuItems(menu);
        Menu_AppendSeparator(menu);
        CaseMenuHelper.AppendOpenDirectory(menu, this, () => UmfCase?.CaseDir);
        CaseMenuHelper.AppendCopyPath(menu, this, () => UmfCase?.CaseDir,
            () => SetTransientLabel("✅ Path copied!", StatusLabelDurationMs, ClearStatusLabel));
    }
    /// <summary>
    /// Unticks the named toggle in a scheduled solution, because changing inputs during the running
    /// solution is not done here. A name that matches no GH_ToggleParam is ignored.
    /// </summary>
    private void ResetInput(string name)
    {
        OnPingDocument().ScheduleSolution(5,
            doc =>
            {
                // The first input whose Name matches is used, so toggle names must stay in step
                // with the strings passed here.
                var param = Params.Input.Find(p => p.Name == name);
                if (param is GH_ToggleParam checkBox)
                {
                    checkBox.SetToggle(false);
                }

            });
    }

    /// <summary>
    /// Only toggles that were on are reset, so no solutions are scheduled for toggles already off.
    /// </summary>
    private void ResetReadAndWriteAndClearInputs(bool read, bool write, bool clear)
    {
        if (read) ResetInput("Read Case");

        if (write) ResetInput("Write");

        if (clear) ResetInput("Clear Case");
    }
    
    /// <summary>
    /// Clear LabelUI messages.
    /// </summary>
    private void ClearStatusLabel()
    {
        // An empty label array removes the status text that SetTransientLabel put up.
        GUI.LabelUI.SetLabels(this, Array.Empty<string>());
        OnDisplayExpired(false);  // Refresh to show cleared label
    }
    public override void AddedToDocument(GH_Document document)
    {
        base.AddedToDocument(document);
        // Records a view each time the component is added to a document.
        GUI.Analytics.Analytics.TrackComponentView("OutdoorPlusCase");
    }
}
