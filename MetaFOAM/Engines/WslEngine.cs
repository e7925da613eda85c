using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace MetaFOAM
{
    /// <summary>
    /// Runs the case scripts in OpenFOAM inside WSL:
    /// <c>wsl.exe -d Ubuntu-20.04 -- bash -lc "bash '/mnt/c/…/&lt;script&gt;'"</c>.
    /// </summary>
    public class WslEngine : ScriptEngine
    {
        /// <summary>wsl.exe, through Sysnative when a 32-bit host cannot see the 64-bit System32.</summary>
        public static string WslExe
        {
            get
            {
                var windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                var path = Path.Combine(windows, "System32", "wsl.exe");
                return File.Exists(path) ? path : Path.Combine(windows, "Sysnative", "wsl.exe");
            }
        }

        /// <summary>The path WSL mounts a Windows path at: C:\a\b is /mnt/c/a/b.</summary>
        public static string ToWslPath(string windowsPath)
        {
            var path = windowsPath.Replace('\\', '/');
            return path.Length > 1 && path[1] == ':' ? "/mnt/" + char.ToLowerInvariant(path[0]) + path.Substring(2) : path;
        }

        private static string Quote(string s) => "'" + s.Replace("'", "'\\''") + "'";

        public override IEnumerable<string> GetEnvPreamble(EngineRunContext context)
        {
            yield return $"source {context.Profile.BashrcPath}";
            yield return $"cd {Quote(ToWslPath(context.CaseDir))}";
        }

        internal override string LogLine => EngineProcess.BashLogLine;

        /// <summary>Writes the commands as a bash script (whatever its name) in the case folder.</summary>
        public override string WriteScript(EngineRunContext context, List<string> commands, string fileName)
            => EngineProcess.WriteScript(context.CaseDir, fileName ?? "Headless.sh", commands, "\n");

        public override ProcessStartInfo StartInfo(EngineRunContext context, string scriptPath)
        {
            var psi = new ProcessStartInfo { FileName = WslExe, WorkingDirectory = context.CaseDir };
            psi.ArgumentList.Add("-d");
            psi.ArgumentList.Add(context.Profile.WslDistribution);
            psi.ArgumentList.Add("--");
            psi.ArgumentList.Add("bash");
            psi.ArgumentList.Add("-lc");
            psi.ArgumentList.Add("bash " + Quote(ToWslPath(scriptPath)));
            return psi;
        }

        protected override bool IsInstalled(out string details) => EngineInstallationProbe.IsWslInstalled(out details);
    }
}
