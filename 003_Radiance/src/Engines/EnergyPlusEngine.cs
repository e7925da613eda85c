using System.IO;
using Radiance.Engines;

namespace Radiance
{
    /// <summary>Runs an installed EnergyPlus on an epJSON model for the hourly surface temperatures.</summary>
    public class EnergyPlusEngine
    {
        public bool IsAvailable(out string message)
        {
            string exe = ExternalTool.Find("energyplus");
            message = exe != null ? "EnergyPlus found: " + exe : "energyplus is not on PATH.";
            return exe != null;
        }

        /// <summary>
        /// energyplus -w &lt;epw&gt; -d &lt;model's folder&gt; -p &lt;prefix&gt; &lt;model&gt;, run in workDir; returns
        /// the path of the &lt;prefix&gt;out.eso it writes beside the model.
        /// </summary>
        public string RunNative(string workDir, string epJsonPath, string epwPath, string prefix, int timeoutMin)
        {
            string outDir = Path.GetDirectoryName(Path.GetFullPath(epJsonPath));
            string eso = Path.Combine(outDir, prefix + "out.eso");
            File.Delete(eso);
            ExternalTool.Run(ExternalTool.Find("energyplus"),
                new[] { "-w", Path.GetFullPath(epwPath), "-d", outDir, "-p", prefix, Path.GetFullPath(epJsonPath) },
                workDir, timeoutMin, Path.Combine(outDir, prefix + "run.log"));
            return eso;
        }
    }
}
