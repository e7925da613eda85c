/*
 * Grasshopper component that turns a case input into a directory and scans every .txt file beneath
 * it for FOAM fatal errors, crashes, MPI aborts and checkMesh problems. Solve parses only when Run
 * is true or after the Refresh button sets _manualTrigger. Otherwise it replays the cached
 * summary, errors and warnings from the last parse. Files are parsed in parallel but reported in
 * sorted path order. Each file passes through ExtractStepName and ParseFoamErrors, which uses one
 * solver name from DetectSolver per run and tidies messages with CleanErrorMessage. The cached
 * results also drive the status text set by UpdateStatusLabel.
 */
using System;
using Eto.Forms;
using GUI;
using MetaFOAM;
using System.IO;
using System.Linq;
using Grasshopper.GUI.Canvas;
using System.Windows.Forms;
using Grasshopper.Kernel;
using System.Collections.Generic;
using System.Threading.Tasks;

using System.Text.RegularExpressions;
using System.Text;

namespace OutdoorPlus.CMP.Simulation
{
    public class CaseLogParserCMP : GH_BeautifulComponent
    {
        /// <summary>
        /// How long, in milliseconds, the "Path Copied" label stays before the restore callback
        /// runs.
        /// </summary>
        private const int StatusLabelDurationMs = 2000;
        /// <summary>
        /// Set by the Refresh button and cleared by the next Solve, so one click forces exactly one
        /// parse even while Run is false.
        /// </summary>
        private bool _manualTrigger;
        /// <summary>
        /// Last resolved case directory, or null after invalid input; the context menu lambdas read
        /// it when clicked, not when the menu is built.
        /// </summary>
        private string _caseDir;
        /// <summary>
        /// An empty summary means nothing has been parsed yet, which UpdateStatusLabel shows as
        /// "Ready".
        /// </summary>
        private string _lastSummary = "";
        /// <summary>
        /// Cached error list, cleared and refilled in place after each parse so the last outputs
        /// can be replayed.
        /// </summary>
        private readonly List<string> _lastErrors = new();
        private readonly List<string> _lastWarnings = new();

        public CaseLogParserCMP()
          : base("Parse Case Logs", "LogParser",
              "Parses log files in a case folder and reports any FOAM errors.\nOutdoorPlus",
              "Eddy3D", "13 | Outdoor+ · Simulation")
        {
            ButtonText = "Refresh";
            ButtonToolTip = "Manually refresh to read and parse the latest case logs.";
            // The flag must be set before ExpireSolution so the Solve it triggers sees it.
            OnButtonClick = (Canvas, e) =>
            {
                _manualTrigger = true;
                ExpireSolution(true);
            };
            // The caches are empty at construction, so the label starts as "Ready".
            UpdateStatusLabel();
        }

        protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(Properties.Resources.caserun);
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        public override Guid ComponentGuid => new Guid("A7B3C9D1-E5F2-4A6B-8C0D-1E2F3A4B5C6D");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Case", "Case", "Case to parse logs from.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Run", "Run", "Parse log files when true. Optional; default is false.", GH_ParamAccess.item, false);
            // Run falls back to its default of false when unconnected.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Log Summary", "Summary", "Summary of log parsing results.", GH_ParamAccess.item);
            pManager.AddTextParameter("Errors", "Errors", "Errors found in log files.", GH_ParamAccess.list);
            pManager.AddTextParameter("Warnings", "Warnings", "Warnings found in log files.", GH_ParamAccess.list);
        }

        protected override void Solve(IGH_DataAccess DA)
        {
            // === 1. 提取 Case 对象 ===
            object caseObj = null;
            if (!DA.GetData(0, ref caseObj) || caseObj == null)
            {
                _caseDir = null;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input case is null or invalid.");
                UpdateStatusLabel();
                return;
            }

            // Unwraps a GH_ObjectWrapper so the type switch below sees the wrapped object.
            if (caseObj is Grasshopper.Kernel.Types.GH_ObjectWrapper wrapper)
            {
                caseObj = wrapper.Value;
            }

            // A Case supplies CaseDir and an ICheckableGeometry supplies CheckCaseDir; any other
            // type yields null and takes the invalid-input path.
            string caseDirectoryPath = caseObj switch
            {
                Case metaFoamCase => metaFoamCase.CaseDir,
                ICheckableGeometry checkableGeometry => checkableGeometry.CheckCaseDir,
                _ => null
            };

            if (string.IsNullOrEmpty(caseDirectoryPath))
            {
                _caseDir = null;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input case is null or invalid.");
                UpdateStatusLabel();
                return;
            }

            _caseDir = caseDirectoryPath;
            // === 2. 获取 Run 布尔值 ===
            bool run = false;
            DA.GetData(1, ref run);

            // Do-nothing path: re-emits the outputs of the last parse without touching the disk.
            if (!run && !_manualTrigger)
            {
                DA.SetData(0, _lastSummary);
                DA.SetDataList(1, _lastErrors);
                DA.SetDataList(2, _lastWarnings);
                UpdateStatusLabel();
                return;
            }

            // The flag is cleared here so only this solve consumes the click; 100 ms later the
            // whole document is expired so downstream components also recompute.
            if (_manualTrigger)
            {
                _manualTrigger = false;

                OnPingDocument().ScheduleSolution(100, doc =>
                {
                    doc.ExpireSolution();  // ← 关键：让所有下游组件也更新
                });
            }

            // === 4. 检查目录 ===
            var caseDirPath = _caseDir;
            // A missing directory returns early without setting outputs, the cache or the label.
            if (!Directory.Exists(caseDirPath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Case directory does not exist: {caseDirPath}");
                return;
            }

            // Sorting by full path gives a stable report order; subfolders are searched too.
            var logFiles = Directory.GetFiles(caseDirPath, "*.txt", SearchOption.AllDirectories).OrderBy(f => f).ToList();
            var allErrors = new List<string>();
            var allWarnings = new List<string>();
            var resultBuilder = new System.Text.StringBuilder();

            // The solver is detected once, before the parallel loop, and shared by all files.
            var solverName = DetectSolver(caseDirPath);

            resultBuilder.AppendLine($"Case Directory: {caseDirPath}");
            resultBuilder.AppendLine($"Log Files Found: {logFiles.Count}");
            resultBuilder.AppendLine();

            // AsOrdered keeps results in sorted file order, and ToList finishes the parallel work
            // first, so the builder and lists below are touched by one thread only.
            foreach (var (relativePath, errors, warnings, readError) in logFiles
                .AsParallel()
                .AsOrdered()
                .Select(logFile =>
                {
                    var fileName = Path.GetFileName(logFile);
                    var rPath = Path.GetRelativePath(caseDirPath, logFile);
                    var sName = ExtractStepName(fileName);

                    try
                    {
                        var content = File.ReadAllText(logFile);
                        var errs = ParseFoamErrors(content, sName, rPath, solverName, out var warns);
                        return (rPath, Errors: errs, Warnings: warns, ReadError: (string)null);
                    }
                    catch (Exception ex)
                    {
                        // A file that can't be read yields empty lists plus the exception message,
                        // reported as a warning line.
                        return (rPath, new List<string>(), new List<string>(), ex.Message);
                    }
                })
                .ToList())
            {
                if (readError != null)
                {
                    resultBuilder.AppendLine($"[WARN] {relativePath}: Could not read file - {readError}");
                    continue;
                }

                // Errors take precedence: a file with errors adds none of its warnings to the
                // Warnings output.
                if (errors.Count > 0)
                {
                    allErrors.AddRange(errors);
                    resultBuilder.AppendLine($"[ERROR] {relativePath}: {errors.Count} error(s) found");
                }
                else if (warnings.Count > 0)
                {
                    allWarnings.AddRange(warnings);
                    resultBuilder.AppendLine($"[WARN] {relativePath}: {warnings.Count} warning(s) found");
                }
                else
                {
                    resultBuilder.AppendLine($"[OK] {relativePath}");
                }
            }

            // With files present and no errors, no runtime message is added.
            if (allErrors.Count > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"Found {allErrors.Count} FOAM error(s) in {logFiles.Count} log file(s). Check Errors output for details.");
            }
            else if (logFiles.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                    "No log files (.txt) found in case directory.");
            }

            // === 6. 输出结果 ===
            DA.SetData(0, resultBuilder.ToString());
            DA.SetDataList(1, allErrors);
            DA.SetDataList(2, allWarnings);

            // === 缓存输出以便 do-nothing 时复用 ===
            _lastSummary = resultBuilder.ToString();
            _lastErrors.Clear(); _lastErrors.AddRange(allErrors);
            _lastWarnings.Clear(); _lastWarnings.AddRange(allWarnings);
            UpdateStatusLabel();
        }

        /// <summary>
        /// Context menu: case-related actions.
        /// </summary>
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            Menu_AppendSeparator(menu);

            // Both helpers take a getter, so they use the directory current at click time.
            CaseMenuHelper.AppendOpenDirectory(menu, this, () => _caseDir);
            CaseMenuHelper.AppendCopyPath(menu, this, () => _caseDir,
                onCopied: () => SetTransientLabel("✅ Path Copied!", StatusLabelDurationMs, () =>
                {
                    // Restore callback: clearing Labels and expiring layout and display redraws
                    // the component without the transient text.
                    Labels = null;
                    Attributes?.ExpireLayout();
                    OnDisplayExpired(false);
                }));
        }

        /// <summary>
        /// Priority is errors, then warnings, then a non-empty summary, then "Ready"; 1 error gives
        /// "❌ 1 Error", 3 give "❌ 3 Errors".
        /// </summary>
        private void UpdateStatusLabel()
        {
            if (_lastErrors.Count > 0)
            {
                Message = $"❌ {_lastErrors.Count} Error" + (_lastErrors.Count > 1 ? "s" : "");
            }
            else if (_lastWarnings.Count > 0)
            {
                Message = $"⚠️ {_lastWarnings.Count} Warning" + (_lastWarnings.Count > 1 ? "s" : "");
            }
            else if (!string.IsNullOrEmpty(_lastSummary))
            {
                Message = "✅ Logs OK";
            }
            else
            {
                Message = "Ready";
            }
        }
        /// <summary>
        /// Example: "01_snappy_Hex_Mesh.txt" becomes "snappy Hex Mesh" and "02_checkMesh.txt"
        /// becomes "checkMesh", so numbered checkMesh logs still match the checkMesh branch in
        /// ParseFoamErrors; names without a digits-and-underscore prefix are returned unchanged.
        /// </summary>
        private string ExtractStepName(string fileName)
        {
            var name = Path.GetFileNameWithoutExtension(fileName);

            // Remove leading number prefix like "00_", "01_", etc.
            var match = Regex.Match(name, @"^\d+_(.+)$");
            if (match.Success)
            {
                return match.Groups[1].Value.Replace("_", " ");
            }

            return name;
        }

        /// <summary>
        /// Detects the solver (application) name from controlDict.
        /// </summary>
        private string DetectSolver(string caseDir)
        {
            // Any exception during the lookup is swallowed and the result becomes "unknown".
            try
            {
                // Check for controlDict directly in case dir
                var controlDictPath = Path.Combine(caseDir, "system", "controlDict");

                if (!File.Exists(controlDictPath))
                {
                    // Check subdirectories
                    var timeDirs = Directory.EnumerateDirectories(caseDir);
                    foreach (var timeDir in timeDirs)
                    {
                        var tmCtrlDict = Path.Combine(timeDir, "system", "controlDict");
                        if (File.Exists(tmCtrlDict))
                        {
                            controlDictPath = tmCtrlDict;
                            break;
                        }
                    }
                }

                if (File.Exists(controlDictPath))
                {
                    var content = File.ReadAllText(controlDictPath);
                    // Example: "application simpleFoam;" yields "simpleFoam"; the name must be
                    // word characters only.
                    var match = Regex.Match(content, @"application\s+(\w+)\s*;", RegexOptions.IgnoreCase);
                    if (match.Success)
                    {
                        return match.Groups[1].Value;
                    }
                }
            }
            catch
            {
            }

            return "unknown";
        }

        /// <summary>
        /// fileName receives the relative path; errors are returned deduplicated, while warnings
        /// are not.
        /// </summary>
        private List<string> ParseFoamErrors(string content, string stepName, string fileName, string solverName, out List<string> warnings)
        {
            var errors = new List<string>();
            warnings = new List<string>();

            // Detect FOAM FATAL ERROR - captures the error message after it
            // Handles parallel-style prefixes: [N] --> FOAM FATAL ERROR:
            // and indented content lines
            var fatalErrorPattern = @"(?:\[\d+\]\s*)?--> FOAM FATAL ERROR[:\s]*\r?\n((?:(?:\[\d+\]\s*)?[^\r\n]*\r?\n)*?)(?:\[\d+\]\s*)?(?:From function|FOAM parallel run exiting)";
            var fatalMatches = Regex.Matches(content, fatalErrorPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            foreach (Match match in fatalMatches)
            {
                var cleaned = CleanErrorMessage(match.Groups[1].Value);
                if (!string.IsNullOrWhiteSpace(cleaned))
                    errors.Add($"[{stepName}] FATAL ERROR: {cleaned.Trim()}");
            }

            // Detect crashes with stack traces (MSVCP140.dll, segfaults, etc.)
            if (content.Contains("Generating stack trace") || content.Contains("Backtrace:"))
            {
                // Greedy matching takes the segment after the last backslash, so "module:
                // C:\bin\solver.exe" gives "solver.exe".
                var moduleMatch = Regex.Match(content, @"module:\s*[^\r\n]*\\([^\\]+\.(?:exe|dll))", RegexOptions.IgnoreCase);
                var module = moduleMatch.Success ? moduleMatch.Groups[1].Value : "unknown module";

                if (content.Contains("sigSegv") || content.Contains("sigSegvHandler"))
                {
                    errors.Add($"[{stepName}] CRASH (Segmentation Fault): Application crashed in {module}");
                }
                else
                {
                    errors.Add($"[{stepName}] CRASH (Stack Trace): Application crashed in {module}");
                }
            }

            // Detect MPI_ABORT / job aborted
            if (content.Contains("MPI_ABORT") || content.Contains("job aborted"))
            {
                errors.Add($"[{stepName}] MPI ABORT: Parallel job was aborted");
            }

            // Detect "ended prematurely" (mpiexec detecting child crash)
            var prematureMatch = Regex.Match(content, @"(\w+)\s+ended prematurely and may have crashed\.?\s*exit code\s*(\d+)", RegexOptions.IgnoreCase);
            if (prematureMatch.Success)
            {
                var application = prematureMatch.Groups[1].Value;
                var exitCode = prematureMatch.Groups[2].Value;
                errors.Add($"[{stepName}] CRASH: {application} ended prematurely (exit code {exitCode})");
            }
            else if (content.Contains("process exited without calling finalize"))
            {
                errors.Add($"[{stepName}] CRASH: Process exited without calling finalize");
            }

            // Detect "application aborted the job"
            var abortAppMatch = Regex.Match(content, @"(\w+)\s+aborted the job\.?\s*abort code\s*(\d+)", RegexOptions.IgnoreCase);
            if (abortAppMatch.Success)
            {
                var application = abortAppMatch.Groups[1].Value;
                var abortCode = abortAppMatch.Groups[2].Value;
                errors.Add($"[{stepName}] ABORT: {application} aborted the job (abort code {abortCode})");
            }

            // Independent of the checks above, so one log can add several crash entries; identical
            // strings are removed at the end.
            if (content.Contains("application aborted"))
            {
                errors.Add($"[{stepName}] CRASH: Application aborted");
            }

            // Fallback: catch any remaining FOAM FATAL ERROR with simpler pattern
            if (errors.Count == 0 && content.Contains("FOAM FATAL ERROR"))
            {
                // Simpler fallback pattern, handles [N] prefix
                var fallbackPattern = @"--> FOAM FATAL ERROR[:\s]*\r?\n(?:\[\d+\]\s*)?([^\r\n]+)";
                var fallbackMatches = Regex.Matches(content, fallbackPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
                foreach (Match match in fallbackMatches)
                {
                    var cleaned = CleanErrorMessage(match.Groups[1].Value);
                    if (!string.IsNullOrWhiteSpace(cleaned))
                        errors.Add($"[{stepName}] FATAL ERROR: {cleaned.Trim()}");
                }
            }

            // Check for checkMesh failures
            if (stepName.StartsWith("checkMesh", StringComparison.OrdinalIgnoreCase))
            {
                var lines = content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var rawLine in lines)
                {
                    var line = rawLine.TrimStart();
                    // Each line starting with "*" after indentation becomes a warning with its
                    // asterisks stripped; for urbanMicroclimateFoam, "Number of regions:" lines
                    // are skipped.
                    if (line.StartsWith("*"))
                    {
                        var warningText = line.TrimStart('*').Trim();
                        if (!solverName.Equals("urbanMicroclimateFoam", StringComparison.OrdinalIgnoreCase)
                            || !warningText.StartsWith("Number of regions:", StringComparison.OrdinalIgnoreCase))
                        {
                            warnings.Add($"[{stepName}] {warningText}");
                        }
                    }
                }

                // A log with no "Checking" text, such as an empty one, produces no mesh failure.
                if (!content.Contains("Mesh OK.") && content.Contains("Checking"))
                {
                    // Failures limited to high aspect ratio are downgraded to a warning instead of
                    // an error.
                    if (IsHighAspectRatioOnlyCheckMeshFailure(fileName, content))
                    {
                        warnings.Add($"[{stepName}] MESH WARNING: checkMesh reported high aspect ratio cells");
                    }
                    else
                    {
                        errors.Add($"[{stepName}] MESH FAILED: checkMesh did not report 'Mesh OK'");
                    }
                }
            }


            // Removes identical entries, for example the same fatal message printed by several
            // ranks.
            return errors.Distinct().ToList();
        }

        /// <summary>
        /// Cleans an error message by removing per-rank prefixes like [0], [1], etc.
        /// and collapsing indented lines into a single readable string.
        /// </summary>
        private string CleanErrorMessage(string message)
        {
            // Remove [N] prefixes and join multi-line messages
            var sb = new StringBuilder(message.Length);
            // True while skipping the characters between the '[' and ']' of a digit-only rank
            // prefix.
            bool inPrefix = false;

            for (int i = 0; i < message.Length; i++)
            {
                // Skip [N] prefix patterns
                if (!inPrefix && message[i] == '[')
                {
                    // Check if this is a [digit] pattern
                    int j = i + 1;
                    bool hasDigits = false;
                    while (j < message.Length && char.IsDigit(message[j]))
                    {
                        hasDigits = true;
                        j++;
                    }
                    if (hasDigits && j < message.Length && message[j] == ']')
                    {
                        inPrefix = true;
                        continue; // skip the [
                    }
                }
                // Closing bracket ends the prefix, and the spaces or tabs after it are skipped
                // too.
                if (inPrefix && message[i] == ']')
                {
                    inPrefix = false;
                    // Skip the following space too
                    while (i + 1 < message.Length && (message[i + 1] == ' ' || message[i + 1] == '\t'))
                        i++;
                    continue;
                }
                if (!inPrefix)
                    sb.Append(message[i]);
            }

            // Normalize whitespace: collapse multiple spaces, trim lines
            var lines = sb.ToString().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var cleaned = lines.Select(l => l.Trim()).Where(l => !string.IsNullOrWhiteSpace(l));
            return string.Join(" ", cleaned);
        }

        /// <summary>
        /// True only when an aspect-ratio marker is present and none of the fatal, segfault or
        /// MPI_ABORT markers is, all matched case-insensitively, unlike the case-sensitive checks
        /// in ParseFoamErrors.
        /// </summary>
        private static bool IsHighAspectRatioOnlyCheckMeshFailure(string fileName, string content)
        {
            if (!content.Contains("***Max aspect ratio", StringComparison.OrdinalIgnoreCase)
                && !content.Contains("High aspect ratio", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (content.Contains("FOAM FATAL ERROR", StringComparison.OrdinalIgnoreCase)
                || content.Contains("Segmentation fault", StringComparison.OrdinalIgnoreCase)
                || content.Contains("MPI_ABORT", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }
    }
}
