/*
 * Checks the OpenFOAM run engines: the blueCFD and WSL preambles, command lines and script files
 * as plain strings, and Docker runs that execute against the scripts in the repository's
 * stubs/bin. String checks use a fixed Windows case path containing a space, to show quoting and
 * /mnt/c translation, while run tests use a fresh temp case. WithStubsOnPath changes PATH for the
 * whole process and restores it in finally. LocalWsl and LocalBlueCfd override only StartInfo, so
 * RunInteractive's script writing and logging run unchanged under local bash.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MetaFOAM;
using Xunit;

namespace Tests
{
    public class EngineTests
    {
        /// <summary>
        /// The space in the folder name tests quoting for cmd.exe and the /mnt/c path for WSL.
        /// </summary>
        private const string WinCase = @"C:\cases\My Case";

        private static string TempCase()
        {
            // Eight hex digits of a new GUID name the folder; the system subfolder exists so tests
            // can write dictionaries such as blockMeshDict into it.
            var dir = Path.Combine(Path.GetTempPath(), "engine_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(Path.Combine(dir, "system"));
            return dir;
        }

        /// <summary>Runs the action with the repository's stubs/bin (docker and OpenFOAM stand-ins) first on PATH.</summary>
        internal static void WithStubsOnPath(Action action)
        {
            // Walks up from the test binary folder until stubs/bin/docker exists; at the root
            // GetDirectoryName gives null, and Path.Combine then throws.
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "bin", "docker")))
                dir = Path.GetDirectoryName(dir);
            var path = Environment.GetEnvironmentVariable("PATH");
            // Prepending puts the stub docker ahead of any docker already on PATH.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(dir, "stubs", "bin") + Path.PathSeparator + path);
            try { action(); }
            finally { Environment.SetEnvironmentVariable("PATH", path); }
        }

        [Fact]
        public void BlueCfdAndWslWriteTheirScriptsAndCommandLines()
        {
            var win = new EngineRunContext(WinCase, OpenFoamInstallProfile.Umf);
            var blueCfd = new BlueCfdEngine();
            var bat = blueCfd.GetEnvPreamble(win).ToList();
            // bat[1], the second preamble line, calls setvars.bat under BlueCfdConfig.CoreDir.
            Assert.Equal($"call \"{BlueCfdConfig.CoreDir}\\setvars.bat\"", bat[1]);
            Assert.Contains("cd /d \"C:\\cases\\My Case\"", bat);
            var psi = blueCfd.StartInfo(win, WinCase + @"\Meshing.bat");
            Assert.Equal("cmd.exe", psi.FileName);
            // cmd.exe runs the batch file through /C, with its full path in double quotes because
            // of the space.
            Assert.Equal("/C \"C:\\cases\\My Case\\Meshing.bat\"", psi.Arguments);

            var wsl = new WslEngine();
            // WSL sources the OpenFOAM 12 bashrc and changes into the drive path, rewritten under
            // /mnt/c and single-quoted.
            Assert.Equal(new[] { "source /opt/openfoam12/etc/bashrc", "cd '/mnt/c/cases/My Case'" }, wsl.GetEnvPreamble(win));
            psi = wsl.StartInfo(win, WinCase + @"\Meshing.bat");
            Assert.EndsWith("wsl.exe", psi.FileName);
            // The script, though named .bat, is run by bash inside the Ubuntu-20.04 distribution,
            // with its path translated the same way.
            Assert.Equal("-d Ubuntu-20.04 -- bash -lc \"bash '/mnt/c/cases/My Case/Meshing.bat'\"", psi.Arguments);

            // Scripts are written in the case folder: CRLF for cmd.exe, LF for bash.
            var ctx = new EngineRunContext(TempCase(), OpenFoamInstallProfile.Umf);
            var cmds = new List<string> { "blockMesh 2>&1 | tee -a 01_blockMesh.txt", "echo \"MESHING DONE\" && read _" };
            // WriteScript returns the written path; in the blueCFD file every line, the last
            // included, ends in CRLF, and in the WSL file in LF.
            Assert.Equal(string.Join("\r\n", cmds) + "\r\n", File.ReadAllText(blueCfd.WriteScript(ctx, cmds, "Meshing_headless.bat")));
            Assert.Equal(string.Join("\n", cmds) + "\n", File.ReadAllText(wsl.WriteScript(ctx, cmds, "Meshing.bat")));
        }

        /// <summary>The engines with wsl.exe and cmd.exe replaced by this machine's bash: WSL's script runs as it would there; blueCFD's batch is only written.</summary>
        class LocalWsl : WslEngine
        {
            /// <summary>
            /// Runs the written script with this machine's bash instead of through wsl.exe.
            /// </summary>
            public override ProcessStartInfo StartInfo(EngineRunContext context, string scriptPath) => new ProcessStartInfo("bash", scriptPath);
        }

        class LocalBlueCfd : BlueCfdEngine
        {
            /// <summary>
            /// bash -c true exits at once, so only the batch file that RunInteractive writes is
            /// checked.
            /// </summary>
            public override ProcessStartInfo StartInfo(EngineRunContext context, string scriptPath) => new ProcessStartInfo("bash", "-c true");
        }

        [Fact]
        public void InteractiveBlueCfdAndWslRunsReturnTheOutputTheirScriptsKeepInTheirLog()
        {
            var ctx = new EngineRunContext(TempCase(), OpenFoamInstallProfile.Umf);
            // Lines from stdout and stderr both reach the result, followed by a closing line with
            // the program name and exit code; the log beside the script keeps only the script's
            // own output.
            Assert.Equal("meshed\nwarned\nbash closed with exit code 0.",
                new LocalWsl().RunInteractive(ctx, new List<string> { "echo meshed", "echo warned >&2" }, "Meshing.bat"));
            Assert.Equal("meshed\nwarned\n", File.ReadAllText(Path.Combine(ctx.CaseDir, "Meshing.log")));

            // The batch file runs itself again with its output through blueCFD's tee into the log beside it.
            new LocalBlueCfd().RunInteractive(ctx, new List<string> { "blockMesh" }, "Running.bat");
            var first = File.ReadLines(Path.Combine(ctx.CaseDir, "Running.bat")).First();
            // %~f0 re-runs the batch file with a logged argument, and %~dpn0.log names the log
            // after the script in the same folder.
            Assert.Contains("\"%~f0\" logged 2>&1 | \"" + BlueCfdConfig.CoreDir + "\\msys64\\usr\\bin\\tee.exe\" \"%~dpn0.log\"", first);
        }

        [Fact]
        public void DockerRunsTheScriptInTheCaseFolderAndReturnsItsOutput()
        {
            var ctx = new EngineRunContext(TempCase(), OpenFoamInstallProfile.Umf);
            // A single block of 4 x 2 x 3 cells gives 24 cells, the count checkMesh must print.
            File.WriteAllText(Path.Combine(ctx.CaseDir, "system", "blockMeshDict"),
                "vertices ((0 0 0) (4 0 0) (4 2 0) (0 2 0) (0 0 3) (4 0 3) (4 2 3) (0 2 3));\n" +
                "blocks (hex (0 1 2 3 4 5 6 7) (4 2 3) simpleGrading (1 1 1));\n" +
                "boundary (ground { type wall; faces ((0 3 2 1)); });\n");
            var docker = new DockerEngine();
            var psi = docker.StartInfo(ctx, Path.Combine(ctx.CaseDir, "Meshing.sh"), false);
            // With false as the third argument, the case is mounted at /case and used as the
            // working folder, the image is urbanmicroclimatefoam, and --rm removes the container
            // on exit.
            Assert.Equal($"run --rm -v {ctx.CaseDir}:/case -w /case urbanmicroclimatefoam bash /case/Meshing.sh", psi.Arguments);

            WithStubsOnPath(() =>
            {
                string reason = "";
                // IsAvailable fills reason when it fails, and reason is passed as the assertion
                // message.
                Assert.True(docker.IsAvailable(ref reason), reason);
                var commands = new List<string>(docker.GetEnvPreamble(ctx))
                {
                    "blockMesh 2>&1 | tee -a 01_blockMesh.txt",
                    "checkMesh 2>&1 | tee -a checkMesh.txt",
                };
                var output = docker.RunHeadless(ctx, commands, 5, "Meshing.sh");
                Assert.Contains("Exec   : blockMesh", output);
                Assert.Contains("cells:            24", output);
                Assert.Contains("Mesh OK.", output);
                Assert.Contains("Mesh OK.", File.ReadAllText(Path.Combine(ctx.CaseDir, "checkMesh.txt")));
                // blockMesh must write polyMesh under constant in the mounted folder, so the
                // container's output lands in the host case.
                Assert.True(File.Exists(Path.Combine(ctx.CaseDir, "constant", "polyMesh", "owner")));

                // The probe written into the case is what postProcess samples.
                Directory.CreateDirectory(Path.Combine(ctx.CaseDir, "0"));
                File.WriteAllText(Path.Combine(ctx.CaseDir, "0", "T"), "internalField   uniform 301.5;\n");
                // Probe p1 samples T at two points inside the 4 x 2 x 3 mesh with cellPoint
                // interpolation.
                ProbeFunctionObject.Write(ctx.CaseDir, "p1", new[] { "T" }, new[] { new[] { 1.0, 1, 1 }, new[] { 3.5, 1.5, 2.5 } }, InterpolationScheme.cellPoint);
                output = docker.RunHeadless(ctx, new List<string>(docker.GetEnvPreamble(ctx))
                    { ProbeFunctionObject.PostProcessCommand("p1", null, "postProcess", "0") }, 5, "Probe_p1.sh");
                Assert.Contains("Exec   : postProcess -func p1 -time 0", output);
                var probed = File.ReadAllLines(Path.Combine(ctx.CaseDir, "postProcessing", "p1", "0", "T")).Last();
                // A uniform 301.5 gives the same value at both probes; the last line holds the
                // time, then one value per probe.
                Assert.Equal(new[] { "0", "301.5", "301.5" }, probed.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            });
        }

        [Fact]
        public void DockerStopsARunAtItsTimeout()
        {
            var ctx = new EngineRunContext(TempCase(), OpenFoamInstallProfile.Umf);
            WithStubsOnPath(() =>
            {
                var watch = Stopwatch.StartNew();
                // sleep 300 far outlasts the 3 second timeout, so the run stops after echoing
                // started and before finished.
                var output = new DockerEngine().RunHeadless(ctx, new List<string> { "echo started", "sleep 300", "echo finished" },
                    TimeSpan.FromSeconds(3), "Long.sh");
                // The 60 second bound leaves time for startup while proving that the sleep was cut
                // short.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60));
                Assert.Contains("started", output);
                Assert.Contains("Stopped: the run took longer than", output);
                Assert.DoesNotContain("finished", output);
            });
        }
    }
}
