using System.IO;
using Radiance.Engines;

namespace Radiance
{
    /// <summary>
    /// Runs the Radiance DDS script and EnergyPlus inside the radiance-energyplus Docker image, with
    /// the run's folder mounted at /work.
    /// </summary>
    public class RadiationDockerEngine
    {
        public const string Image = "radiance-energyplus";

        public bool IsAvailable(out string message)
        {
            string docker = ExternalTool.Find("docker");
            if (docker == null) { message = "docker is not on PATH."; return false; }
            bool up = ExternalTool.Run(docker, new[] { "info" }, Path.GetTempPath(), 1, echo: false) == 0;
            message = up ? "Docker is running." : "docker info failed: is the Docker daemon running?";
            return up;
        }

        /// <summary>The DDS script of <see cref="RadianceEngine"/>, run in the container; returns the exit code.</summary>
        public int RunDdsDocker(string mrtDir, string epwPath, int sensorCount, int processes, int timeoutMin)
        {
            string script = RadianceEngine.PrepareDds(mrtDir, epwPath, sensorCount, processes, false);
            string radDir = Path.GetFullPath(Path.Combine(mrtDir, "Rad"));
            return Run(radDir, new[] { "sh", script }, timeoutMin, Path.Combine(radDir, "dds.log"));
        }

        /// <summary>
        /// EnergyPlus on workDir/Ep/<paramref name="epJsonFileName"/> in the container; the results
        /// land in workDir/Ep as &lt;prefix&gt;out.eso. Returns the exit code.
        /// </summary>
        public int RunEnergyPlusDocker(string workDir, string epJsonFileName, string epwPath, string prefix, int timeoutMin)
        {
            string epDir = Path.GetFullPath(Path.Combine(workDir, "Ep"));
            File.Delete(Path.Combine(epDir, prefix + "out.eso"));
            File.Copy(epwPath, Path.Combine(epDir, "weather.epw"), true);
            return Run(epDir, new[] { "energyplus", "-w", "weather.epw", "-d", ".", "-p", prefix, epJsonFileName },
                timeoutMin, Path.Combine(epDir, prefix + "docker.log"));
        }

        /// <summary>
        /// docker run --rm -v &lt;hostDir&gt;:/work -w /work radiance-energyplus &lt;command…&gt;, started in
        /// hostDir; the command's paths are relative to it.
        /// </summary>
        private static int Run(string hostDir, string[] command, int timeoutMin, string logPath)
        {
            var args = new System.Collections.Generic.List<string>
                { "run", "--rm", "-v", hostDir + ":/work", "-w", "/work", Image };
            args.AddRange(command);
            return ExternalTool.Run(ExternalTool.Find("docker") ?? "docker", args, hostDir, timeoutMin, logPath);
        }
    }
}
