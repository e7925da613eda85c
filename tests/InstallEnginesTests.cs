/*
 * Tests Install Engines against local sources: for Radiance a zip reached through a file URI, and
 * for FluidX3D a git repository created in a temp folder. The static ToolPaths and FluidX3DSource
 * settings are pointed at the temp folder before each solve.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Radiance;
using Xunit;

namespace Tests
{
    public class InstallEnginesTests
    {
        [Fact]
        public void InstallRadianceUnpacksTheArchiveAndTheNextSolveCountsItInstalled()
        {
            var dir = Host.TempDir();
            Directory.CreateDirectory(Path.Combine(dir, "pkg", "radiance", "bin"));
            File.WriteAllText(Path.Combine(dir, "pkg", "radiance", "bin", "rtrace"), "#!/bin/sh\n");
            // CreateFromDirectory zips the contents of pkg, so the archive holds
            // radiance/bin/rtrace.
            ZipFile.CreateFromDirectory(Path.Combine(dir, "pkg"), Path.Combine(dir, "rad.zip"));
            ToolPaths.InstallDir = Path.Combine(dir, "install");
            ToolPaths.RadianceDownloadUrl = new System.Uri(Path.Combine(dir, "rad.zip")).AbsoluteUri;

            var def = Host.Solve("i = Install Engines\ni.Install Radiance = true");

            // The message from this solve still lists Radiance; only the next solution, after the
            // install, drops it.
            Assert.Equal("Missing: Radiance, EnergyPlus, FluidX3D", def.Components["i"].Message);
            Assert.Contains("Radiance installed to", (string)def.Output("i", "Logs"));
            Assert.True(ToolPaths.IsRadianceInstalled);
            // The unpacked rtrace must carry the user execute bit.
            Assert.True((File.GetUnixFileMode(Path.Combine(ToolPaths.RadianceBinDir, "rtrace")) & System.IO.UnixFileMode.UserExecute) != 0);
            // The Install Radiance toggle is reset to false after the run.
            Assert.False(((GUI.GH_ToggleParam)def.Components["i"].Params.Input[0]).Value);
            def.Document.NewSolution(true);
            Assert.DoesNotContain("Radiance", def.Components["i"].Message);
        }

        [Fact]
        public void InstallFluidX3DClonesTheSourceWithItsLicenceNote()
        {
            var dir = Host.TempDir();
            var repo = Path.Combine(dir, "repo");
            Directory.CreateDirectory(Path.Combine(repo, "src"));
            File.WriteAllText(Path.Combine(repo, "src", "setup.cpp"), "int main() {}\n");
            // Sets the commit identity inline, so a machine without a git user config can still
            // commit.
            foreach (var args in new[] { "init -q", "add -A", "-c user.email=t@t -c user.name=t commit -qm init" })
                Process.Start(new ProcessStartInfo("git", args) { WorkingDirectory = repo, UseShellExecute = false }).WaitForExit();
            ToolPaths.InstallDir = Path.Combine(dir, "install");
            FluidX3D.FluidX3DSource.RepositoryUrl = repo;

            var def = Host.Solve("i = Install Engines\ni.Install FluidX3D = true");

            // The logs must carry the licence note.
            Assert.Contains("non-commercial use only", (string)def.Output("i", "Logs"));
            Assert.True(FluidX3D.FluidX3DSource.IsValid(FluidX3D.FluidX3DSource.DefaultSourceDirectory));
        }
    }
}
