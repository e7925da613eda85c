using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace MetaFOAM
{
    /// <summary>
    /// Runs the case scripts as batch files in blueCFD-Core, the Windows build of OpenFOAM:
    /// <c>cmd.exe /C &lt;caseDir&gt;\&lt;script&gt;.bat</c>.
    /// </summary>
    public class BlueCfdEngine : ScriptEngine
    {
        /// <summary>
        /// Sets up blueCFD-Core, adds its MSYS2 tools (cp, mv, rm, tee) to PATH and changes into the
        /// case; the last line writes read.bat so that the scripts' closing <c>read _</c> pauses.
        /// </summary>
        public override IEnumerable<string> GetEnvPreamble(EngineRunContext context)
        {
            var core = BlueCfdConfig.CoreDir;
            yield return "@echo off";
            yield return $"call \"{core}\\setvars.bat\"";
            yield return $"set \"PATH=%PATH%;{core}\\msys64\\usr\\bin\"";
            yield return $"cd /d \"{context.CaseDir}\"";
            yield return "(echo @pause^>nul)> read.bat";
        }

        /// <summary>The batch file runs again through blueCFD-Core's MSYS2 tee, which keeps its output in a log beside it.</summary>
        internal override string LogLine => $"@if not \"%~1\"==\"logged\" cmd /c \"\"%~f0\" logged 2>&1 | \"{BlueCfdConfig.CoreDir}\\msys64\\usr\\bin\\tee.exe\" \"%~dpn0.log\"\" & exit /b";

        /// <summary>Writes the commands as a batch file in the case folder and returns its path.</summary>
        public override string WriteScript(EngineRunContext context, List<string> commands, string fileName)
            => EngineProcess.WriteScript(context.CaseDir, fileName ?? "Headless.bat", commands, "\r\n");

        public override ProcessStartInfo StartInfo(EngineRunContext context, string scriptPath)
        {
            var psi = new ProcessStartInfo { FileName = "cmd.exe", WorkingDirectory = context.CaseDir };
            psi.ArgumentList.Add("/C");
            psi.ArgumentList.Add(scriptPath);
            return psi;
        }

        protected override bool IsInstalled(out string details) => EngineInstallationProbe.IsBlueCfdInstalled(out details);
    }
}
