using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace MetaFOAM
{
    /// <summary>
    /// Runs the case scripts in the OpenFOAM Docker image with the case folder mounted:
    /// <c>docker run --rm -v &lt;caseDir&gt;:/case -w /case urbanmicroclimatefoam bash /case/&lt;script&gt;</c>.
    /// </summary>
    public class DockerEngine : IOpenFoamEngine
    {
        public IEnumerable<string> GetEnvPreamble(EngineRunContext context)
        {
            yield return $"source {context.Profile.BashrcPath}";
            yield return $"cd {context.Profile.DockerCaseDir}";
        }

        /// <summary>Writes the commands as a bash script in the case folder and returns its path.</summary>
        public string WriteScript(EngineRunContext context, List<string> commands, string fileName)
            => EngineProcess.WriteScript(context.CaseDir, fileName ?? "Headless.sh", commands, "\n");

        public ProcessStartInfo StartInfo(EngineRunContext context, string scriptPath, bool interactive, string containerName = null)
        {
            var profile = context.Profile;
            var psi = new ProcessStartInfo { FileName = "docker", WorkingDirectory = context.CaseDir };
            psi.ArgumentList.Add("run");
            psi.ArgumentList.Add("--rm");
            if (containerName != null)
            {
                psi.ArgumentList.Add("--name");
                psi.ArgumentList.Add(containerName);
            }
            if (interactive)
                psi.ArgumentList.Add("-it");
            psi.ArgumentList.Add("-v");
            psi.ArgumentList.Add($"{Path.GetFullPath(context.CaseDir)}:{profile.DockerCaseDir}");
            psi.ArgumentList.Add("-w");
            psi.ArgumentList.Add(profile.DockerCaseDir);
            psi.ArgumentList.Add(profile.DockerImage);
            psi.ArgumentList.Add("bash");
            psi.ArgumentList.Add($"{profile.DockerCaseDir}/{Path.GetFileName(scriptPath)}");
            return psi;
        }

        public string RunHeadless(EngineRunContext context, List<string> commands, int timeoutMin, string fileName = null)
            => RunHeadless(context, commands, TimeSpan.FromMinutes(timeoutMin), fileName);

        internal string RunHeadless(EngineRunContext context, List<string> commands, TimeSpan timeout, string fileName)
        {
            var script = WriteScript(context, commands, fileName);
            // The container is named so that a run past the timeout can be stopped: ending the
            // docker client alone leaves the container running.
            var name = "openfoam-" + Guid.NewGuid().ToString("N").Substring(0, 12);
            return EngineProcess.Capture(StartInfo(context, script, false, name), timeout, out _,
                () => EngineProcess.Capture(new ProcessStartInfo("docker", "kill " + name), TimeSpan.FromMinutes(1), out _));
        }

        /// <summary>
        /// On Windows the script runs in a console window of its own and the output it kept in its
        /// log is returned. Elsewhere the host has no console to open, so it runs as a headless run
        /// without a timeout and its output is returned.
        /// </summary>
        public string RunInteractive(EngineRunContext context, List<string> commands, string fileName)
        {
            if (!OperatingSystem.IsWindows())
                return EngineProcess.Capture(StartInfo(context, WriteScript(context, commands, fileName), false), TimeSpan.Zero, out _);
            var script = WriteScript(context, commands.Prepend(EngineProcess.BashLogLine).ToList(), fileName);
            return EngineProcess.Show(StartInfo(context, script, true), script);
        }

        public bool IsAvailable(ref string reason)
        {
            if (EngineInstallationProbe.IsDockerRunning(out var details))
                return true;
            reason = "Docker is not running or not installed. " + details;
            return false;
        }
    }
}
