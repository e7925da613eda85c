using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace MetaFOAM
{
    /// <summary>A case that meshes and runs through an OpenFOAM engine.</summary>
    public interface IRunnableCase
    {
        string RunMeshing(OpenFoamEngine engine, bool parallel, bool headless, int timeoutMinutes);
        string RunSimulation(OpenFoamEngine engine, bool parallel, int directionIndex, bool headless, int timeoutMinutes);
        bool IsEngineAvailable(OpenFoamEngine engine, out string reason);
        string RunCheckMesh(OpenFoamEngine engine, string regionName, int timeoutMinutes);
    }

    /// <summary>A case whose results can be probed at points.</summary>
    public interface IProbeTarget
    {
        IReadOnlyList<string> CaseDirs { get; }
        IReadOnlyList<string> SubResultLabels { get; }
        IReadOnlyList<string> AvailableRegions { get; }

        /// <summary>Samples the fields at the points and returns the engine's output.</summary>
        string RunProbe(string caseDir, string region, string probeName, IReadOnlyList<double[]> points,
            IReadOnlyList<string> fields, InterpolationScheme scheme, string time);
    }

    /// <summary>How a probe takes a field's value at its point (OpenFOAM's names).</summary>
    public enum InterpolationScheme { cell, cellPoint, cellPointFace }

    /// <summary>The probes function object that <c>postProcess -func &lt;name&gt;</c> runs.</summary>
    public static class ProbeFunctionObject
    {
        /// <summary>Writes system/&lt;probeName&gt;: a probes function object for the fields at the points.</summary>
        public static void Write(string caseDir, string probeName, IReadOnlyList<string> fields,
            IReadOnlyList<double[]> points, InterpolationScheme scheme)
        {
            string Vector(double[] p) => "(" + string.Join(" ", p.Take(3).Select(v => v.ToString("R", CultureInfo.InvariantCulture))) + ")";
            var locations = string.Join("\n", points.Select(p => "    " + Vector(p)));
            var text = new StringBuilder()
                .AppendLine($"// Probes of {string.Join(", ", fields)}, run with: postProcess -func {probeName}")
                .AppendLine("type                probes;")
                .AppendLine("libs                (\"libsampling.so\");")
                .AppendLine($"interpolationScheme {scheme};")
                .AppendLine($"fields              ({string.Join(" ", fields)});")
                .AppendLine("// The locations under both names that OpenFOAM versions read.")
                .AppendLine($"probeLocations\n(\n{locations}\n);")
                .AppendLine($"points\n(\n{locations}\n);");
            Directory.CreateDirectory(Path.Combine(caseDir, "system"));
            File.WriteAllText(Path.Combine(caseDir, "system", probeName), text.ToString().Replace("\r\n", "\n"));
        }

        /// <summary>
        /// The command line that runs the probe: <c>&lt;executable&gt; -func &lt;probeName&gt;
        /// [-region &lt;region&gt;] -time &lt;time&gt;</c>, or <c>-latestTime</c> without a time.
        /// </summary>
        public static string PostProcessCommand(string probeName, string region, string executable, string time)
        {
            var command = $"{executable} -func {probeName}";
            if (!string.IsNullOrEmpty(region))
                command += $" -region {region}";
            return command + (string.IsNullOrEmpty(time) ? " -latestTime" : $" -time {time}");
        }
    }
}
