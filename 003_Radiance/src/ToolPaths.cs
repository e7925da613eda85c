using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Radiance
{
    /// <summary>
    /// Where the engines of the MRT pipeline are installed and found. The download address is a
    /// setting (environment variable RADIANCE_DOWNLOAD_URL); the default is the real one.
    /// </summary>
    public static class ToolPaths
    {
        static readonly bool IsWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        static readonly bool IsMac = RuntimeInformation.IsOSPlatform(OSPlatform.OSX);

        /// <summary>The folder the installer puts engines in.</summary>
        public static string InstallDir { get; set; } =
            Environment.GetEnvironmentVariable("RADIANCE_INSTALL_DIR")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MRT-Engines", "Bin");

        public static string RadianceFolderName => "Radiance";

        public static string RadianceArchiveName => IsWindows ? "Radiance_5.4a_Windows.zip" : IsMac ? "Radiance_5.4a_OSX.zip" : "Radiance_5.4a_Linux.zip";

        public static string RadianceDownloadUrl { get; set; } =
            Environment.GetEnvironmentVariable("RADIANCE_DOWNLOAD_URL")
            ?? "https://github.com/LBNL-ETA/Radiance/releases/download/5.4a/" + RadianceArchiveName;

        /// <summary>The installed Radiance programs (rtrace, rfluxmtx, ...).</summary>
        public static string RadianceBinDir => Path.Combine(InstallDir, RadianceFolderName, "radiance", "bin");

        public static string RadianceLibDir => Path.Combine(InstallDir, RadianceFolderName, "radiance", "lib");

        public static bool IsRadianceInstalled => File.Exists(Path.Combine(RadianceBinDir, IsWindows ? "rtrace.exe" : "rtrace"));

        /// <summary>The EnergyPlus 9.4.0 program in its installer's default folder; null when it is not there.</summary>
        public static string EnergyPlusExe
        {
            get
            {
                string exe = Path.Combine(IsWindows ? @"C:\EnergyPlusV9-4-0" : IsMac ? "/Applications/EnergyPlus-9-4-0" : "/usr/local/EnergyPlus-9-4-0",
                    IsWindows ? "energyplus.exe" : "energyplus");
                return File.Exists(exe) ? exe : null;
            }
        }

        public static bool IsEnergyPlusInstalled => EnergyPlusExe != null;
    }
}
