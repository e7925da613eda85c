/*
 * Finds or installs the Gmsh binary under a per-user Eddy3D folder and can kill running Gmsh
 * processes. GetGmshPath returns an existing install when the binary and at least one native
 * library are present. Otherwise it wipes the folder, downloads the pinned SDK archive over HTTPS,
 * extracts it to a temporary folder and flattens every file into the install folder; on macOS it
 * then marks the binary executable. Progress text goes to an optional callback, and PumpUI lets a
 * UI-thread caller repaint between steps. KillAllGmshInternal takes its process source as a
 * delegate, so the kill loop can run over any set of objects that can be killed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Runtime.InteropServices;

namespace OutdoorPlus
{
    public static class GmshManager
    {
        /// <summary>
        /// This pinned release goes into every download URL. Changing it does not replace an
        /// existing install, because IsInstalled does not compare versions.
        /// </summary>
        private const string Version = "4.15.0";

        /// <summary>
        /// Static, so one client is reused for every download instead of being created per call.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient
        {
            Timeout = TimeSpan.FromMinutes(10),
        };

        /// <param name="onProgress">Optional callback for download progress status messages.</param>
        public static string GetGmshPath(Action<string> onProgress = null)
        {
            bool isMac = RuntimeInformation.IsOSPlatform(OSPlatform.OSX);

            // On macOS the install goes under Library/Application Support in the user profile.
            // Elsewhere it goes under the roaming application-data folder, in Eddy3D/Bin/gmsh in
            // both cases.
            string installDir = Path.Combine(isMac
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Application Support")
                    : Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Eddy3D", "Bin", "gmsh");

            string binary = Path.Combine(installDir, isMac ? "gmsh" : "gmsh.exe");

            if (IsInstalled(installDir, binary, isMac))
            {
                return binary;
            }

            // A partial or incomplete install is deleted whole, so its old files cannot mix with
            // the new download.
            if (Directory.Exists(installDir))
            {
                Directory.Delete(installDir, true);
            }

            Directory.CreateDirectory(installDir);

            string downloadUrl = GetDownloadUrl(isMac);
            string extension = isMac ? ".tgz" : ".zip";
            // The archive is saved inside the install folder itself and is deleted in the finally
            // block once extraction ends.
            string downloadedFile = Path.Combine(installDir, "gmsh" + extension);

            DownloadWithProgress(downloadUrl, downloadedFile, onProgress);

            onProgress?.Invoke("Extracting GMSH...");
            PumpUI();

            // Extract to a temporary directory, then copy the files flat into the install directory
            string tempDir = Path.Combine(Path.GetTempPath(), "gmsh_" + Guid.NewGuid().ToString());
            Directory.CreateDirectory(tempDir);

            try
            {
                if (isMac)
                {
                    ExtractTgz(downloadedFile, tempDir);
                }
                else
                {
                    ZipFile.ExtractToDirectory(downloadedFile, tempDir);
                }

                string[] extractedFiles = Directory.GetFiles(tempDir, "*.*", SearchOption.AllDirectories);

                foreach (string file in extractedFiles)
                {
                    string fileName = Path.GetFileName(file);
                    string destPath = Path.Combine(installDir, fileName);
                    if (File.Exists(destPath)) File.Delete(destPath);
                    File.Copy(file, destPath);
                }
            }
            finally
            {
                // Clean up temp dir, whether extraction succeeded or failed
                try { Directory.Delete(tempDir, true); } catch { }

                try { File.Delete(downloadedFile); } catch { }
            }

            // Checked after flattening, since only the archive's contents decide whether a file
            // named gmsh or gmsh.exe ends up in the folder.
            if (!File.Exists(binary))
            {
                throw new Exception("GMSH installation failed: binary missing.");
            }

            // On macOS, chmod +x makes the copied binary launchable. The wait is capped at five
            // seconds and the exit code is not read.
            if (isMac)
            {
                var chmodInfo = new ProcessStartInfo
                {
                    FileName = "chmod",
                    CreateNoWindow = true,
                    UseShellExecute = false
                };
                chmodInfo.ArgumentList.Add("+x");
                chmodInfo.ArgumentList.Add(binary);
                using (var chmod = Process.Start(chmodInfo)) chmod?.WaitForExit(5000);
            }

            return binary;
        }

        /// <summary>
        /// Counts as installed when the binary exists and at least one .dylib (macOS) or .dll
        /// (otherwise) lies directly in the folder.
        /// </summary>
        private static bool IsInstalled(string dir, string binary, bool isMac)
        {
            if (!File.Exists(binary)) return false;
            if (!Directory.Exists(dir)) return false;

            // A bare File.Exists(binary) isn't enough — verify the library set is present too.
            if (isMac)
            {
                string[] dylibs = Directory.GetFiles(dir, "*.dylib");
                return dylibs.Length > 0;
            }

            string[] dlls = Directory.GetFiles(dir, "*.dll");
            return dlls.Length > 0;
        }

        private static string GetDownloadUrl(bool isMac)
        {
            if (!isMac)
            {
                return $"https://gmsh.info/bin/Windows/gmsh-{Version}-Windows64-sdk.zip";
            }

            // Picks the Apple-silicon or Intel archive by OS architecture. For example, Arm64
            // gives gmsh-4.15.0-MacOSARM-sdk.tgz.
            string archKey = RuntimeInformation.OSArchitecture == Architecture.Arm64 ? "MacOSARM" : "MacOSX";
            string platformFolder = $"gmsh-{Version}-{archKey}-sdk";
            return $"https://gmsh.info/bin/macOS/{platformFolder}.tgz";
        }

        private static void ExtractTgz(string tgzPath, string destDir)
        {
            // Runs the system tar with arguments added one by one to ArgumentList, so paths
            // containing spaces need no quoting.
            var startInfo = new ProcessStartInfo
            {
                FileName = "tar",
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true
            };
            startInfo.ArgumentList.Add("xzf");
            startInfo.ArgumentList.Add(tgzPath);
            startInfo.ArgumentList.Add("-C");
            startInfo.ArgumentList.Add(destDir);

            using (var proc = Process.Start(startInfo))
            {
                // stderr is read while tar runs, so a full pipe cannot stall it; the read ends when
                // tar exits, and ExitCode is read only after the process has ended.
                string stderr = proc?.StandardError.ReadToEnd() ?? "unknown error";
                proc?.WaitForExit();
                // If Process.Start returned null, proc?.ExitCode is null, which is not equal to 0,
                // so that case also throws, with the message unknown error.
                if (proc?.ExitCode != 0)
                {
                    throw new Exception("Failed to extract GMSH archive: " + stderr);
                }
            }
        }

        private static void DownloadWithProgress(string url, string destPath, Action<string> onProgress)
        {
            // Only https URLs pass; any other scheme throws before a request is made.
            if (!url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Insecure download blocked. Only HTTPS URLs are allowed.");
            }

            try
            {
                using HttpResponseMessage response = HttpClient
                    .GetAsync(url, HttpCompletionOption.ResponseHeadersRead)
                    .ConfigureAwait(false)
                    .GetAwaiter()
                    .GetResult();

                response.EnsureSuccessStatusCode();

                // ContentLength can be absent. In that case progress is reported in megabytes
                // instead of percent.
                var totalBytes = response.Content.Headers.ContentLength;
                using Stream httpStream = response.Content.ReadAsStreamAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                using FileStream fileStream = new FileStream(destPath, FileMode.Create, FileAccess.Write, FileShare.None);

                byte[] buffer = new byte[65536];
                long bytesRead = 0;
                int bytesReadNow;
                int lastPercent = -1;

                while ((bytesReadNow = httpStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    fileStream.Write(buffer, 0, bytesReadNow);
                    bytesRead += bytesReadNow;

                    if (totalBytes.HasValue && totalBytes.Value > 0)
                    {
                        // Integer division gives whole percent, and a message is sent only when
                        // that value changes. For example, 3,500,000 of 70,000,000 bytes gives 5.
                        int percent = (int)((bytesRead * 100) / totalBytes.Value);
                        if (percent != lastPercent)
                        {
                            lastPercent = percent;
                            onProgress?.Invoke($"Downloading GMSH... {percent}%");
                            PumpUI();
                        }
                    }
                    else
                    {
                        // Without a length, every chunk sends a message. For example, 5,242,880
                        // bytes shows as 5.0 MB.
                        double mb = bytesRead / (1024.0 * 1024.0);
                        onProgress?.Invoke($"Downloading GMSH... {mb:F1} MB");
                        PumpUI();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a non-success status from EnsureSuccessStatusCode, is
                // rethrown with the URL added and the original kept as the inner exception.
                throw new Exception("Failed to download GMSH from '" + url + "': " + ex.Message, ex);
            }
        }

        private static void PumpUI()
        {
            // Process pending UI events so the status message updates when running on the UI thread.
            // Wrapped in try-catch: without a message loop, DoEvents may throw.
            try { System.Windows.Forms.Application.DoEvents(); } catch { }
        }

        public static void KillAllGmsh()
        {
            // Passes the real process lookup; callers inside the assembly can supply their own
            // source to KillAllGmshInternal.
            KillAllGmshInternal(GetGmshProcesses);
        }

        internal static void KillAllGmshInternal(Func<IEnumerable<IProcessWrapper>> getProcesses)
        {
            try
            {
                // Enumeration errors and errors from each Kill are caught separately, so one
                // process that has already exited does not stop the rest from being killed.
                foreach (var process in getProcesses())
                {
                    try
                    {
                        process.Kill();
                    }
                    catch
                    {
                        // Ignore errors if process has already exited
                    }
                }
            }
            catch
            {
                // Ignore errors when trying to find or kill gmsh processes
            }
        }

        private static IEnumerable<IProcessWrapper> GetGmshProcesses()
        {
            // Lazy: processes are looked up when enumeration starts, and each one is disposed when
            // the loop moves past it or stops early.
            foreach (var proc in Process.GetProcessesByName("gmsh"))
            {
                // Each process is disposed once the caller has moved past it.
                using (proc) yield return new ProcessWrapper(proc);
            }
        }

        /// <summary>
        /// Narrow interface over Process.Kill, letting KillAllGmshInternal work on anything that
        /// can be killed.
        /// </summary>
        internal interface IProcessWrapper
        {
            void Kill();
        }

        private class ProcessWrapper : IProcessWrapper
        {
            private readonly Process _process;

            public ProcessWrapper(Process process)
            {
                _process = process;
            }

            public void Kill()
            {
                _process.Kill();
            }
        }
    }
}
