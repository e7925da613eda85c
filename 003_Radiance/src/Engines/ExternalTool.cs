using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Radiance.Engines
{
    /// <summary>Finds and runs the external programs of the radiation engines.</summary>
    public static class ExternalTool
    {
        /// <summary>The installed engines' folders (Install Engines), then PATH.</summary>
        static string SearchPath => string.Join(Path.PathSeparator.ToString(),
            ToolPaths.RadianceBinDir, ToolPaths.EnergyPlusExe == null ? "" : Path.GetDirectoryName(ToolPaths.EnergyPlusExe), Environment.GetEnvironmentVariable("PATH"));

        /// <summary>The full path of a program in an installed engine's folder or on PATH, or null.</summary>
        public static string Find(string name)
        {
            string[] names = OperatingSystem.IsWindows() ? new[] { name + ".exe", name + ".bat", name } : new[] { name };
            foreach (string dir in SearchPath.Split(Path.PathSeparator))
                foreach (string n in names)
                {
                    if (dir.Length == 0) continue;
                    string p = Path.Combine(dir, n);
                    if (File.Exists(p)) return p;
                }
            return null;
        }

        /// <summary>
        /// Runs a program in <paramref name="workDir"/>, echoing its output lines to the Console and
        /// appending them to <paramref name="logPath"/> (when given); it is killed after
        /// <paramref name="timeoutMin"/> minutes. Returns the exit code (-1 on timeout).
        /// </summary>
        public static int Run(string program, IEnumerable<string> args, string workDir, int timeoutMin,
            string logPath = null, bool echo = true)
        {
            string argLine = string.Join(" ", args.Select(Quote));
            var log = new StringBuilder("> " + program + " " + argLine + Environment.NewLine);
            if (echo) Console.WriteLine("> " + program + " " + argLine);
            var psi = new ProcessStartInfo(program, argLine)
            {
                WorkingDirectory = workDir,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            psi.EnvironmentVariables["PATH"] = SearchPath;
            int code;
            using (var proc = new Process { StartInfo = psi })
            {
                DataReceivedEventHandler onLine = (_, e) =>
                {
                    if (e.Data == null) return;
                    lock (log) log.AppendLine(e.Data);
                    if (echo) Console.WriteLine(e.Data);
                };
                proc.OutputDataReceived += onLine;
                proc.ErrorDataReceived += onLine;
                proc.Start();
                proc.BeginOutputReadLine();
                proc.BeginErrorReadLine();
                if (proc.WaitForExit(timeoutMin * 60000))
                {
                    proc.WaitForExit();
                    code = proc.ExitCode;
                }
                else
                {
                    try { proc.Kill(); } catch (InvalidOperationException) { }
                    Console.WriteLine($"{Path.GetFileName(program)} timed out after {timeoutMin} min.");
                    code = -1;
                }
            }
            lock (log) log.AppendLine("exit code " + code);
            if (logPath != null) File.AppendAllText(logPath, log.ToString());
            return code;
        }

        private static string Quote(string a) =>
            a.Length > 0 && a.IndexOfAny(new[] { ' ', '\t', '"' }) < 0 ? a : "\"" + a.Replace("\"", "\\\"") + "\"";
    }
}
