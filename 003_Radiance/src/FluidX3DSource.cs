using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace FluidX3D
{
    /// <summary>
    /// The FluidX3D GPU solver's source: a git clone at a pinned commit. The repository address
    /// and the pin are settings (environment variables FLUIDX3D_REPOSITORY, FLUIDX3D_COMMIT); the
    /// default address is the real one.
    /// </summary>
    public static class FluidX3DSource
    {
        public static string RepositoryUrl { get; set; } =
            Environment.GetEnvironmentVariable("FLUIDX3D_REPOSITORY") ?? "https://github.com/ProjectPhysX/FluidX3D.git";

        public static string DefaultSourceDirectory => Path.Combine(Radiance.ToolPaths.InstallDir, "FluidX3D");

        /// <summary>The folder to use: the hint when given, else the default.</summary>
        public static string ResolveSourceDirectory(string hint) => string.IsNullOrWhiteSpace(hint) ? DefaultSourceDirectory : hint;

        /// <summary>A checkout holds the solver's sources (src/setup.cpp).</summary>
        public static bool IsValid(string dir) => !string.IsNullOrEmpty(dir) && File.Exists(Path.Combine(dir, "src", "setup.cpp"));

        /// <summary>The commit the source is checked out at; null means the repository's default branch.</summary>
        public static string ResolvePinnedCommit() => Environment.GetEnvironmentVariable("FLUIDX3D_COMMIT");

        /// <summary>Clones the source into <paramref name="dir"/> (again when <paramref name="update"/>) and checks out the commit.</summary>
        public static void Ensure(string dir, bool update, out string log, string commit)
        {
            var sb = new StringBuilder();
            if (!IsValid(dir) || update)
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dir)));
                Git(sb, null, "clone", RepositoryUrl, dir);
            }
            if (!string.IsNullOrEmpty(commit)) Git(sb, dir, "checkout", "--detach", commit);
            if (!IsValid(dir)) throw new InvalidOperationException("the clone holds no FluidX3D source.\n" + sb);
            log = sb.ToString().TrimEnd();
        }

        static void Git(StringBuilder log, string workDir, params string[] args)
        {
            var psi = new ProcessStartInfo("git") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            if (workDir != null) psi.WorkingDirectory = workDir;
            foreach (var a in args) psi.ArgumentList.Add(a);
            log.AppendLine("git " + string.Join(" ", args));
            using var p = Process.Start(psi);
            var err = p.StandardError.ReadToEndAsync();
            log.Append(p.StandardOutput.ReadToEnd());
            p.WaitForExit();
            log.Append(err.Result);
            if (p.ExitCode != 0) throw new InvalidOperationException($"git {args[0]} failed ({p.ExitCode}):\n{log}");
        }
    }
}
