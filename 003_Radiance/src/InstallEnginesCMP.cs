/*
 * Reports which of Radiance, EnergyPlus and FluidX3D are present and installs any of them on
 * request. Each Solve reads three toggle inputs and checks status through ToolPaths and
 * FluidX3DSource. It shows an "All Installed" or "Missing: …" message, then runs the installer for
 * each toggle that is on, in the order Radiance, EnergyPlus, FluidX3D. It appends each installer's
 * one-line result to the log output and calls ResetToggle with that input's name. Every installer
 * catches its own exceptions and returns error text, so one failure does not stop the later
 * installers or the log output.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Diagnostics;
using System.IO.Compression;
using System.Runtime.InteropServices;
using Grasshopper.Kernel;
using Radiance;
using GUI; // MUST EXIST TO USE THE BEAUTIFUL TOGGLES

namespace Radiance
{
    public class InstallEnginesCMP : GH_BeautifulComponent
    {
        public InstallEnginesCMP() 
            : base("Install Engines", "Install", "Downloads and installs Radiance and EnergyPlus v9.4.0 (MRT + UTCI pipeline), and clones the FluidX3D GPU solver source.", "Eddy3D", "00 | Setup")
        { }

        public override Guid ComponentGuid => new Guid("A7B3C8D2-4E5F-6A7B-8C9D-0E1F2A3B4C5D");
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        
        /// <summary>
        /// The icon is built from embedded resource bytes, and a missing resource gives no icon
        /// rather than throwing.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                var bytes = Properties.Resources.Eddy3D_install;
                if (bytes == null) return null;
                using var ms = new MemoryStream(bytes);
                return new System.Drawing.Bitmap(ms);
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_ToggleParam("Install Radiance", "Rad", "Click to download and install Radiance.", this));
            pManager.AddParameter(new GH_ToggleParam("Install EnergyPlus", "EP", "Click to download and launch the EnergyPlus v9.4.0 installer.", this));
            pManager.AddParameter(new GH_ToggleParam("Install FluidX3D", "Fx3D", "Click to clone the FluidX3D GPU solver source (requires git). Note: FluidX3D is free for NON-COMMERCIAL use only (research/education/personal); commercial use is not permitted.", this));

            // All three inputs are optional, so an unconnected toggle leaves its default of false
            // and the component still solves, reporting status only.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Logs", "L", "Installation log.", GH_ParamAccess.item);
        }

        protected override void Solve(IGH_DataAccess DA)
        {
            bool installRad = false;
            bool installEp = false;
            bool installFx3d = false;

            // GetData leaves the variable unchanged when no value arrives, so the false defaults
            // mean that nothing is installed.
            DA.GetData(0, ref installRad);
            DA.GetData(1, ref installEp);
            DA.GetData(2, ref installFx3d);

            // Clearing first makes the warnings reflect only this solve and not earlier ones.
            ClearRuntimeMessages();
            string log = "";
            
            // --- Check Status ---
            bool isRadInstalled = ToolPaths.IsRadianceInstalled;
            bool isEpInstalled = ToolPaths.IsEnergyPlusInstalled;
            // FluidX3D counts as installed only when the resolved source directory passes IsValid.
            bool isFx3dInstalled = FluidX3D.FluidX3DSource.IsValid(
                FluidX3D.FluidX3DSource.ResolveSourceDirectory(""));

            if (isRadInstalled && isEpInstalled && isFx3dInstalled)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Radiance, EnergyPlus and FluidX3D are installed.");
                log += "Radiance, EnergyPlus and FluidX3D are installed.\n";
                Message = "All Installed";
            }
            else
            {
                // Names are added in check order, so a missing Radiance and FluidX3D give
                // "Missing: Radiance, FluidX3D".
                var missing = new List<string>();
                if (!isRadInstalled) missing.Add("Radiance");
                if (!isEpInstalled) missing.Add("EnergyPlus");
                if (!isFx3dInstalled) missing.Add("FluidX3D");
                string missingText = "Missing: " + string.Join(", ", missing);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, missingText);
                log += missingText + "\n";
                Message = missingText;
            }

            // Status is checked before any install runs, so the message and the first log line
            // describe the state at the start of this solve; a successful install shows up on the
            // next solve.
            if (installRad)
            {
                log += InstallRadiance();
                // The toggle is reset whether the installer returned success or error text.
                ResetToggle("Install Radiance");
            }

            if (installEp)
            {
                log += InstallEnergyPlus();
                ResetToggle("Install EnergyPlus");
            }

            if (installFx3d)
            {
                log += InstallFluidX3D();
                ResetToggle("Install FluidX3D");
            }

            DA.SetData(0, log);
        }

        /// <summary>
        /// Downloads the Radiance archive, replaces the install folder with its contents and
        /// returns one log line. The temp file name starts with a fresh GUID, so repeated or
        /// parallel downloads never share a file.
        /// </summary>
        private static string InstallRadiance()
        {
            string archiveName = ToolPaths.RadianceArchiveName;
            string downloadUrl = ToolPaths.RadianceDownloadUrl;
            string tempZip = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}-{archiveName}");

            string eddyDir = ToolPaths.InstallDir;
            string targetDir = Path.Combine(eddyDir, ToolPaths.RadianceFolderName);

            try
            {
                Directory.CreateDirectory(eddyDir);
                // The old folder is deleted first because ExtractToDirectory throws when a file it
                // would write already exists; a reinstall therefore replaces the previous copy
                // wholesale.
                if (Directory.Exists(targetDir)) Directory.Delete(targetDir, true);
                Directory.CreateDirectory(targetDir);

                using (WebClient client = new WebClient())
                {
                    // This sets TLS 1.2 on ServicePointManager, which applies process-wide and not
                    // just to this client.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    client.DownloadFile(downloadUrl, tempZip);
                }

                ZipFile.ExtractToDirectory(tempZip, targetDir);

                // On non-Windows, every file under radiance/bin, recursively, gets the user, group
                // and other execute bits added to its existing mode so the tools can be launched.
                if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    string binDir = Path.Combine(targetDir, "radiance", "bin");
                    if (Directory.Exists(binDir))
                    {
                        foreach (string file in Directory.GetFiles(binDir, "*", SearchOption.AllDirectories))
                        {
                            File.SetUnixFileMode(file, File.GetUnixFileMode(file) | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);
                        }
                    }
                }

                // A failed temp cleanup is swallowed so that it cannot turn a completed install
                // into an error message.
                try { File.Delete(tempZip); } catch { }
                return $"Radiance installed to {targetDir}.\n";
            }
            catch (Exception ex)
            {
                return $"Error installing Radiance: {ex.Message}\n";
            }
        }

        /// <summary>
        /// IsMac is true for any OS other than Windows; it picks between the .dmg and .exe
        /// downloads.
        /// </summary>
        private static readonly bool IsMac = !RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

        /// <summary>
        /// Only downloads and launches the EnergyPlus installer, so a success line means the
        /// installer started, not that EnergyPlus is installed. The installer stays in the temp
        /// folder because the launched process still uses it.
        /// </summary>
        private static string InstallEnergyPlus()
        {
            string downloadUrl = IsMac
                ? "https://github.com/NREL/EnergyPlus/releases/download/v9.4.0/EnergyPlus-9.4.0-998c4b761e-Darwin-macOS10.15-x86_64.dmg"
                : "https://github.com/NREL/EnergyPlus/releases/download/v9.4.0/EnergyPlus-9.4.0-998c4b761e-Windows-x86_64.exe";
            string ext = IsMac ? ".dmg" : ".exe";
            string tempInstaller = Path.Combine(Path.GetTempPath(), $"EnergyPlus-9.4.0-Installer-{Guid.NewGuid():N}{ext}");

            try
            {
                using (WebClient client = new WebClient())
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    client.DownloadFile(downloadUrl, tempInstaller);
                }

                if (!File.Exists(tempInstaller)) return "Error: EnergyPlus installer download failed.\n";

                if (IsMac)
                {
                    // The path goes to "open" as one ArgumentList entry, so spaces in the temp
                    // path need no quoting; on Windows the shell runs the .exe directly.
                    Process.Start(new ProcessStartInfo { FileName = "open", UseShellExecute = false, ArgumentList = { tempInstaller } });
                }
                else
                {
                    Process.Start(new ProcessStartInfo(tempInstaller) { UseShellExecute = true });
                }
                return $"EnergyPlus installer launched from {tempInstaller}. Complete the installation manually.\n";
            }
            catch (Exception ex)
            {
                return $"Error installing EnergyPlus: {ex.Message}\n";
            }
        }

        /// <summary>
        /// Hands the clone or checkout to FluidX3DSource.Ensure at the default directory, pinned to
        /// the commit from ResolvePinnedCommit. The result joins the location, a licence notice and
        /// the git output.
        /// </summary>
        private static string InstallFluidX3D()
        {
            try
            {
                string gitLog;
                FluidX3D.FluidX3DSource.Ensure(
                    FluidX3D.FluidX3DSource.DefaultSourceDirectory,
                    false,
                    out gitLog,
                    FluidX3D.FluidX3DSource.ResolvePinnedCommit());
                return "FluidX3D source ready at " + FluidX3D.FluidX3DSource.DefaultSourceDirectory
                    + ".\nLICENSE: FluidX3D is free for non-commercial use only "
                    + "(research/education/personal). Commercial use is not permitted. "
                    + "See the FluidX3D LICENSE (ProjectPhysX/FluidX3D).\n" + gitLog + "\n";
            }
            catch (Exception ex)
            {
                return $"Error installing FluidX3D: {ex.Message}\n";
            }
        }
    }
}
