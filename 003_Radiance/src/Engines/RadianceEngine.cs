using System;
using System.IO;
using System.Linq;
using Radiance.Engines;

namespace Radiance
{
    /// <summary>
    /// Annual daylight-coefficient irradiance with Radiance: the weather becomes a sky matrix
    /// (gendaymtx, total and sun-only), rfluxmtx gives the sensors' coefficients against the sky
    /// patches for the full scene and for the black scene, and dctimestep/rmtxop turn them into
    /// hourly irradiance (W/m²) in Rad/output/annual_total.ill and annual_dir.ill.
    /// </summary>
    public class RadianceEngine
    {
        internal static readonly string[] Programs = { "epw2wea", "gendaymtx", "rfluxmtx", "dctimestep", "rmtxop" };

        /// <summary>Ground (one bin) and sky (Tregenza's 145 patches) receivers for rfluxmtx.</summary>
        private const string SkyReceiver =
            "#@rfluxmtx h=u u=Y\nvoid glow groundglow\n0\n0\n4 1 1 1 0\n\ngroundglow source ground\n0\n0\n4 0 0 -1 180\n\n" +
            "#@rfluxmtx h=r1 u=Y\nvoid glow skyglow\n0\n0\n4 1 1 1 0\n\nskyglow source skydome\n0\n0\n4 0 0 1 180\n";

        public bool IsAvailable(out string message)
        {
            var missing = Programs.Where(p => ExternalTool.Find(p) == null).ToList();
            message = missing.Count == 0 ? "Radiance found." : "not on PATH: " + string.Join(", ", missing);
            return missing.Count == 0;
        }

        /// <summary>Runs the DDS script in mrtDir/Rad; returns the exit code.</summary>
        public int RunDdsNative(string mrtDir, string epwPath, int sensorCount, int processes, int timeoutMin)
        {
            bool win = OperatingSystem.IsWindows();
            string script = PrepareDds(mrtDir, epwPath, sensorCount, processes, win);
            string radDir = Path.Combine(mrtDir, "Rad");
            return win
                ? ExternalTool.Run("cmd.exe", new[] { "/c", script }, radDir, timeoutMin, Path.Combine(radDir, "dds.log"))
                : ExternalTool.Run(ExternalTool.Find("sh") ?? "/bin/sh", new[] { script }, radDir, timeoutMin, Path.Combine(radDir, "dds.log"));
        }

        /// <summary>
        /// Writes the weather copy, the sky receivers and the command script into mrtDir/Rad (where
        /// RadIngest put scene.rad, sceneBlack.rad and sensors.pts), clears old results and returns
        /// the script's file name. Every path in the script is relative to Rad/.
        /// </summary>
        internal static string PrepareDds(string mrtDir, string epwPath, int sensorCount, int processes, bool windows)
        {
            string radDir = Path.Combine(mrtDir, "Rad");
            string outDir = Path.Combine(radDir, "output");
            Directory.CreateDirectory(outDir);
            foreach (string f in new[] { "output/annual_total.ill", "output/annual_dir.ill", "dds.log" })
                File.Delete(Path.Combine(radDir, f));
            File.Copy(epwPath, Path.Combine(radDir, "weather.epw"), true);
            File.WriteAllText(Path.Combine(radDir, "skyglow.rad"), SkyReceiver);

            // 0 processes means one per core.
            int n = processes > 0 ? processes : Environment.ProcessorCount;
            string rflux = $"rfluxmtx{(n > 1 ? " -n " + n : "")} -I+ -y {sensorCount} -ad 4096 -lw 1e-4";
            const string toIrradiance = "rmtxop -fa -c 0.265 0.670 0.065 -";
            string[] lines =
            {
                "epw2wea weather.epw weather.wea",
                "gendaymtx -m 1 -O1 weather.wea > sky.smx",
                "gendaymtx -m 1 -O1 -d weather.wea > sun.smx",
                rflux + " -ab 3 - skyglow.rad scene.rad < sensors.pts > dc_total.mtx",
                rflux + " -ab 1 - skyglow.rad sceneBlack.rad < sensors.pts > dc_dir.mtx",
                "dctimestep dc_total.mtx sky.smx | " + toIrradiance + " > output/annual_total.ill",
                "dctimestep dc_dir.mtx sun.smx | " + toIrradiance + " > output/annual_dir.ill",
            };
            string name = windows ? "dds.bat" : "dds.sh";
            string head = windows ? "@echo off\r\n" : "set -e\n";
            File.WriteAllText(Path.Combine(radDir, name), head + string.Join(windows ? "\r\n" : "\n", lines) + (windows ? "\r\n" : "\n"));
            return name;
        }
    }
}
