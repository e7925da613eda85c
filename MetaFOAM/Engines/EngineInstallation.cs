/*
 * Checks whether each OpenFOAM engine can run on this machine, reads the engine status saved by
 * the installer, and finds blueCFD-Core's folder. The live probes either look for a file or run a
 * short command through TryRun, which waits up to 30 seconds and counts a zero exit code as
 * success. The status reader turns tab-separated lines into a dictionary that ignores case in
 * engine names. CoreDir is worked out again on every read, so these checks and BlueCfdEngine's
 * scripts follow whichever candidate folder exists at that moment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace MetaFOAM
{
    /// <summary>Live checks of whether each engine is installed.</summary>
    public static class EngineInstallationProbe
    {
        public static bool IsBlueCfdInstalled(out string details)
        {
            // Both Windows and setvars.bat are needed, because setvars.bat is the first thing
            // BlueCfdEngine's preamble calls.
            var setvars = BlueCfdConfig.CoreDir + "\\setvars.bat";
            bool installed = OperatingSystem.IsWindows() && File.Exists(setvars);
            details = installed ? $"blueCFD-Core found at {BlueCfdConfig.CoreDir}." : $"blueCFD-Core was not found ({setvars}).";
            return installed;
        }

        /// <summary>WSL with the profile's distribution (wsl.exe lists its distributions in UTF-16).</summary>
        public static bool IsWslInstalled(out string details)
        {
            var distribution = OpenFoamInstallProfile.Umf.WslDistribution;
            if (!OperatingSystem.IsWindows() || !File.Exists(WslEngine.WslExe))
            {
                details = "WSL is not installed (it runs on Windows only).";
                return false;
            }
            var psi = new ProcessStartInfo(WslEngine.WslExe, "-l -q") { StandardOutputEncoding = Encoding.Unicode };
            // In the UTF-16 listing each line can end in \r or NUL characters; Trim() strips \r
            // and Trim('\0') strips NUL, and then the name must match exactly, including case.
            if (TryRun(psi, out var list) && list.Split('\n').Any(l => l.Trim().Trim('\0') == distribution))
            {
                details = $"WSL with {distribution} is installed.";
                return true;
            }
            // If TryRun failed, list holds its error text or the command's output, so it ends up
            // in details; the final Trim drops the trailing space when list is empty.
            details = $"WSL has no {distribution} distribution. {list}".Trim();
            return false;
        }

        /// <summary>
        /// This only shows that the docker client runs; IsDockerRunning uses "docker info", which
        /// also needs the service to answer.
        /// </summary>
        public static bool IsDockerInstalled(out string details)
            => TryRun(new ProcessStartInfo("docker", "--version"), out details);

        /// <summary>Docker's service answers, so containers can be run.</summary>
        internal static bool IsDockerRunning(out string details)
            => TryRun(new ProcessStartInfo("docker", "info"), out details);

        private static bool TryRun(ProcessStartInfo psi, out string output)
        {
            try
            {
                // On a nonzero exit the trimmed output is still returned, as the details of the
                // failure.
                output = EngineProcess.Capture(psi, TimeSpan.FromSeconds(30), out int exitCode).Trim();
                return exitCode == 0;
            }
            catch (Win32Exception)
            {
                // Process.Start raises Win32Exception when the executable cannot be found or
                // started.
                output = $"'{psi.FileName}' was not found.";
                return false;
            }
        }
    }

    /// <summary>
    /// The engines' install status as the engine installer last checked it: a text file with one
    /// line per engine, <c>&lt;engine&gt;\t&lt;true|false&gt;\t&lt;details&gt;</c>.
    /// </summary>
    public static class EngineInstallStatusCache
    {
        public static string OutdoorPlusCachePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "OutdoorPlus", "engine_status.txt");

        public static bool TryRead(string path, out Dictionary<string, (bool Ready, string Details)> snapshot, out string error)
        {
            snapshot = null;
            error = null;
            try
            {
                if (!File.Exists(path))
                {
                    error = $"No engine status file at {path}.";
                    return false;
                }
                // A later line for the same engine replaces an earlier one. Ready is true only
                // when the second field parses as true, so "WSL\tyes\tok" gives (false, "ok").
                snapshot = new Dictionary<string, (bool, string)>(StringComparer.OrdinalIgnoreCase);
                foreach (var parts in File.ReadAllLines(path).Select(l => l.Split('\t')).Where(p => p.Length >= 2))
                    snapshot[parts[0].Trim()] = (bool.TryParse(parts[1].Trim(), out bool ready) && ready, parts.Length > 2 ? parts[2] : "");
                return true;
            }
            catch (Exception ex)
            {
                // Callers should go by the return value, because if reading throws, snapshot can
                // already be an empty dictionary.
                error = ex.Message;
                return false;
            }
        }

        /// <summary>False, leaving ready and details as they are, when the engine is not listed.</summary>
        public static bool TryGetEngineStatus(Dictionary<string, (bool Ready, string Details)> snapshot, string engine, ref bool ready, ref string details)
        {
            // snapshot must not be null, since TryGetValue on null throws; pass only a snapshot
            // from a successful TryRead.
            if (!snapshot.TryGetValue(engine, out var status))
                return false;
            ready = status.Ready;
            details = status.Details;
            return true;
        }
    }

    /// <summary>Where blueCFD-Core is installed.</summary>
    public static class BlueCfdConfig
    {
        /// <summary>C:\blueCFD-Core-… when it exists, else the folder under Program Files.</summary>
        public static string CoreDir
        {
            get
            {
                var folder = OpenFoamInstallProfile.Umf.BlueCfdFolder;
                // With folder F the candidates are C:\F and then <Program Files>\F; if neither
                // exists, C:\F is returned and setvars.bat is reported missing there.
                var candidates = new[] { @"C:\" + folder, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\" + folder };
                return candidates.FirstOrDefault(Directory.Exists) ?? candidates[0];
            }
        }

        public static bool CoreDirHasSpaces => CoreDir.Contains(' ');

        public static string SpacesInPathWarning =>
            $"blueCFD-Core is installed in '{CoreDir}', a path with spaces, which OpenFOAM's scripts cannot handle. " +
            $"Install it in a folder without spaces, such as C:\\{OpenFoamInstallProfile.Umf.BlueCfdFolder}.";
    }
}
