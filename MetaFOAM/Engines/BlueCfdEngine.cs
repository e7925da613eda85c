using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace MetaFOAM
{
    /// <summary>
    /// Runs the case scripts as batch files in blueCFD-Core, the Windows build of OpenFOAM:
    /// <c>cmd.exe /C &lt;caseDir&gt;\&lt;script&gt;.bat</c>.
    /// </summary>
    public class BlueCfdEngine : IOpenFoamEngine
    {
        /// <summary>
        /// Sets up blueCFD-Core, adds its MSYS2 tools (cp, mv, rm, tee) to PATH and changes into the
        /// case; the last line writes read.bat so that the scripts' closing <c>read _</c> pauses.
        /// </summary>
        public IEnumerable<string> GetEnvPreamble(EngineRunContext context)
        {
            var core = BlueCfdConfig.CoreDir;
            yield return "@echo off";
            yield return $"call \"{core}\\setvars.bat\"";
            yield return $"set \"PATH=%PATH%;{core}\\msys64\\usr\\bin\"";
            yield return $"cd /d \"{context.CaseDir}\"";
            yield return "(echo @pause^>nul)> read.bat";
        }

        /// <summary>Writes the commands as a batch file in the case folder and returns its path.</summary>
        public string WriteScript(EngineRunContext context, List<string> commands, string fileName)
            => EngineProcess.WriteScript(context.CaseDir, fileName ?? "Headless.bat", commands, "\r\n");

        public ProcessStartInfo StartInfo(EngineRunContext context, string scriptPath)
        {
            var psi = new ProcessStartInfo { FileName = "cmd.exe", WorkingDirectory = context.CaseDir };
            psi.ArgumentList.Add("/C");
            psi.ArgumentList.Add(scriptPath);
            return psi;
        }

        public string RunHeadless(EngineRunContext context, List<string> commands, int timeoutMin, string fileName = null)
            => EngineProcess.Capture(StartInfo(context, WriteScript(context, commands, fileName)), TimeSpan.FromMinutes(timeoutMin), out _);

        public string RunInteractive(EngineRunContext context, List<string> commands, string fileName)
            => EngineProcess.Show(StartInfo(context, WriteScript(context, commands, fileName)));

        public bool IsAvailable(ref string reason)
        {
            if (EngineInstallationProbe.IsBlueCfdInstalled(out var details))
                return true;
            reason = details;
            return false;
        }
    }
}
