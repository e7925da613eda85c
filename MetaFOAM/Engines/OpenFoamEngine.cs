using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

[assembly: InternalsVisibleTo("Tests")]

namespace MetaFOAM
{
    public enum OpenFoamEngine { BlueCFD, WSL, Docker }

    /// <summary>
    /// An OpenFOAM installation that runs the case scripts: BlueCFD (Windows), WSL or Docker.
    /// </summary>
    public interface IOpenFoamEngine
    {
        /// <summary>Script lines that set up OpenFOAM and change into the case folder.</summary>
        IEnumerable<string> GetEnvPreamble(EngineRunContext context);

        /// <summary>
        /// Writes the commands as a script in the case folder, runs it without a window and returns
        /// its output; a run still going after timeoutMin minutes is stopped.
        /// </summary>
        string RunHeadless(EngineRunContext context, List<string> commands, int timeoutMin, string fileName = null);
    }

    /// <summary>An engine that runs the case scripts through one launcher command.</summary>
    public abstract class ScriptEngine : IOpenFoamEngine
    {
        public abstract IEnumerable<string> GetEnvPreamble(EngineRunContext context);

        /// <summary>Writes the commands as a script in the case folder and returns its path.</summary>
        public abstract string WriteScript(EngineRunContext context, List<string> commands, string fileName);

        public abstract ProcessStartInfo StartInfo(EngineRunContext context, string scriptPath);

        protected abstract bool IsInstalled(out string details);

        public string RunHeadless(EngineRunContext context, List<string> commands, int timeoutMin, string fileName = null)
            => EngineProcess.Capture(StartInfo(context, WriteScript(context, commands, fileName)), TimeSpan.FromMinutes(timeoutMin), out _);

        /// <summary>The first line of a script run in a window: it keeps the script's output in a log beside it.</summary>
        internal abstract string LogLine { get; }

        /// <summary>Runs the script in a console window and returns the output it kept in its log.</summary>
        public string RunInteractive(EngineRunContext context, List<string> commands, string fileName)
        {
            var script = WriteScript(context, commands.Prepend(LogLine).ToList(), fileName);
            return EngineProcess.Show(StartInfo(context, script), script);
        }

        public bool IsAvailable(ref string reason)
        {
            if (IsInstalled(out var details))
                return true;
            reason = details;
            return false;
        }
    }

    public class EngineRunContext
    {
        public EngineRunContext(string caseDir, OpenFoamInstallProfile profile)
        {
            CaseDir = caseDir;
            Profile = profile;
        }

        public string CaseDir { get; }
        public OpenFoamInstallProfile Profile { get; }
    }

    /// <summary>
    /// Where each engine finds the OpenFOAM build that carries urbanMicroclimateFoam.
    /// </summary>
    public class OpenFoamInstallProfile
    {
        public static readonly OpenFoamInstallProfile Umf = new OpenFoamInstallProfile
        {
            BashrcPath = "/opt/openfoam12/etc/bashrc",
            WslDistribution = "Ubuntu-20.04",
            DockerImage = "urbanmicroclimatefoam",
            DockerCaseDir = "/case",
            BlueCfdFolder = "blueCFD-Core-2024",
        };

        /// <summary>OpenFOAM's environment script in the WSL distribution and in the Docker image.</summary>
        public string BashrcPath { get; init; }
        public string WslDistribution { get; init; }
        public string DockerImage { get; init; }
        /// <summary>The container folder the case folder is mounted at.</summary>
        public string DockerCaseDir { get; init; }
        public string BlueCfdFolder { get; init; }
    }

    /// <summary>
    /// One step of a meshing or simulation pipeline: its commands, the log they write and, when
    /// checkOutput is set, the file the step must leave behind.
    /// </summary>
    public class OpenFoamStep
    {
        public OpenFoamStep(int order, string name, string logFile, List<string> commands, bool checkOutput, string expectedOutput)
        {
            Order = order;
            Name = name;
            LogFile = logFile;
            Commands = commands;
            CheckOutput = checkOutput;
            ExpectedOutput = expectedOutput;
        }

        public int Order { get; }
        public string Name { get; }
        public string LogFile { get; }
        public IEnumerable<string> Commands { get; }
        public bool CheckOutput { get; }
        public string ExpectedOutput { get; }
    }

    /// <summary>Script writing and process running shared by the engines.</summary>
    internal static class EngineProcess
    {
        internal static string WriteScript(string caseDir, string fileName, IEnumerable<string> lines, string newLine)
        {
            Directory.CreateDirectory(caseDir);
            var path = Path.Combine(caseDir, fileName);
            File.WriteAllText(path, string.Join(newLine, lines) + newLine);
            return path;
        }

        /// <summary>
        /// Runs the process without a window and returns its output and error text. Its input is
        /// closed, so a <c>read</c> in a script returns at once. After the timeout (none when zero)
        /// onTimeout runs and the process is stopped with everything it started.
        /// </summary>
        internal static string Capture(ProcessStartInfo psi, TimeSpan timeout, out int exitCode, Action onTimeout = null)
        {
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.RedirectStandardOutput = psi.RedirectStandardError = psi.RedirectStandardInput = true;
            var output = new StringBuilder();
            using var process = new Process { StartInfo = psi };
            DataReceivedEventHandler append = (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            process.OutputDataReceived += append;
            process.ErrorDataReceived += append;
            process.Start();
            process.StandardInput.Close();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            if (process.WaitForExit(timeout > TimeSpan.Zero ? (int)Math.Min(int.MaxValue, timeout.TotalMilliseconds) : -1))
            {
                process.WaitForExit();
                exitCode = process.ExitCode;
            }
            else
            {
                onTimeout?.Invoke();
                try { process.Kill(true); } catch (Exception) { }
                process.WaitForExit(5000);
                exitCode = -1;
                lock (output) output.AppendLine($"Stopped: the run took longer than {timeout.TotalMinutes:0.##} min.");
            }
            lock (output) return output.ToString();
        }

        /// <summary>
        /// The first line of a bash script run in a window: the script runs again with its output
        /// also kept in a log beside it (Meshing.sh keeps Meshing.log).
        /// </summary>
        internal const string BashLogLine = "[ \"$1\" = logged ] || { bash \"$0\" logged 2>&1 | tee \"${0%.*}.log\"; exit \"${PIPESTATUS[0]}\"; }";

        /// <summary>
        /// Runs the script in a console window of its own, waits for it to close and returns the
        /// output the script kept in its log.
        /// </summary>
        internal static string Show(ProcessStartInfo psi, string scriptPath)
        {
            var log = Path.ChangeExtension(scriptPath, ".log");
            File.Delete(log);
            psi.UseShellExecute = false;
            psi.CreateNoWindow = false;
            using var process = Process.Start(psi);
            process.WaitForExit();
            return (File.Exists(log) ? File.ReadAllText(log) : "") + $"{Path.GetFileName(psi.FileName)} closed with exit code {process.ExitCode}.";
        }
    }
}
