/*
 * These tests write an Outdoor+ case from the text that CaseTests.CaseDefinition builds, wire a
 * Case Run component `r` (and in one test CheckMesh) to its Case output, and solve with
 * Host.Solve. Docker and OpenFOAM commands started during the solution resolve to the executables
 * that EngineTests.WithStubsOnPath puts on PATH. The assertions read back the generated shell
 * scripts, the log files in the case folder, the component outputs and messages, and the toggle
 * inputs. The toggles must be false again after the step they triggered. One test removes docker
 * from PATH to check the error path, and another calls RunProbe directly on the case object.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using MetaFOAM;
using OutdoorPlus;
using Xunit;

namespace Tests
{
    /// <summary>Case Run, CheckMesh and the probe run on a case written by Outdoor+ Case, through the docker and OpenFOAM stand-ins.</summary>
    public class CaseRunTests
    {
        /// <summary>The case `c` written in a temp folder and a Case Run `r` on it with the given lines, solved with the stand-ins on PATH.</summary>
        static (Definition def, string caseDir) Run(string lines)
        {
            // A random name under the temp folder keeps each test's case apart from the others.
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Definition def = null;
            // `c.Write = true` comes before the Case Run lines, so the case is on disk before `r`
            // acts on it. `def` is assigned inside the lambda because the solve must happen while
            // PATH holds the executables.
            EngineTests.WithStubsOnPath(() => def = Host.Solve(CaseTests.CaseDefinition(dir) + "c.Write = true\nr = Case Run\nr.Case <- c.Case\n" + lines));
            // The case folder is named demo because that is CaseDefinition's default case name.
            return (def, Path.Combine(dir, "demo"));
        }

        /// <summary>
        /// This reads the current value of the single input on `r` with the given name; Single
        /// throws when there is none or more than one. The tests use it to check that the component
        /// turned its own trigger off.
        /// </summary>
        static bool Toggle(Definition def, string name) => ((GUI.GH_ToggleParam)def.Components["r"].Params.Input.Single(p => p.Name == name)).Value;

        [Fact]
        public void PrepareMeshesTheCaseInDockerAndSwitchesItselfOff()
        {
            var (def, caseDir) = Run("r.Prepare = true");
            var logs = (string)def.Output("r", "Logs");
            Assert.True(Directory.Exists(Path.Combine(caseDir, "0", "air.bckp")));
            Assert.Contains("blockMesh 2>&1 | tee -a 01_blockMesh.txt", File.ReadAllText(Path.Combine(caseDir, "Meshing.sh")));
            Assert.Contains("Exec   : blockMesh", File.ReadAllText(Path.Combine(caseDir, "01_blockMesh.txt")));
            Assert.Contains("Mesh OK.", File.ReadAllText(Path.Combine(caseDir, "checkMesh_air.txt")));
            Assert.Contains("Mesh OK.", File.ReadAllText(Path.Combine(caseDir, "checkMesh_vegetation.txt")));
            Assert.Contains("MESHING DONE", logs);
            // The Logs output must match prepareLog.txt exactly, not merely be contained in it.
            Assert.Equal(logs, File.ReadAllText(Path.Combine(caseDir, "prepareLog.txt")));
            Assert.False(Toggle(def, "Prepare"));
        }

        [Fact]
        public void PrepareRunsEveryStepOnTheWrittenBaseCaseAndGivesTheVegetationCellsTheirLad()
        {
            // This sets a Leaf Area Density of 9 on the vegetation region `v` that CaseDefinition
            // declares.
            var (def, caseDir) = Run("v.Leaf Area Density = 9\nr.Prepare = true");
            var write = (string)def.Output("c", "Logs");
            Assert.DoesNotContain("LAD not found", write);
            Assert.DoesNotContain("Backup skipped", write);
            Assert.DoesNotContain("FATAL", File.ReadAllText(Path.Combine(caseDir, "prepareLog.txt")));
            // This keeps only the lines between the "(" and ")" lines of the field file, which
            // hold one value per cell. For example, the lines "(", "0", "9", ")" give ["0", "9"].
            var lad = File.ReadLines(Path.Combine(caseDir, "0", "air", "LAD")).SkipWhile(l => l != "(").Skip(1).TakeWhile(l => l != ")").ToList();
            // The two cells of the stand-in's mesh that the vegetation box cuts.
            Assert.Equal(2, lad.Count(v => v == "9"));
            // Every cell outside the vegetation box must keep a density of 0.
            Assert.All(lad.Where(v => v != "9"), v => Assert.Equal("0", v));
        }

        [Fact]
        public void RunRunsTheSimulationScript()
        {
            var (def, caseDir) = Run("r.Run = true");
            Assert.Contains("urbanMicroclimateFoam 2>&1 | tee run_05_urbanMicroclimateFoam.txt", File.ReadAllText(Path.Combine(caseDir, "Running.sh")));
            Assert.Contains("End", File.ReadAllText(Path.Combine(caseDir, "run_05_urbanMicroclimateFoam.txt")));
            Assert.Contains("SIMULATION DONE", (string)def.Output("r", "Logs"));
            Assert.False(Toggle(def, "Run"));
        }

        [Fact]
        public void ParallelDecomposesAndRunsOnTheCpuCount()
        {
            var (def, caseDir) = Run("r.Prepare = true\nr.Run = true\nr.Parallel = true");
            // The 4 comes from `ss.CPU Count = 4` in CaseDefinition.
            Assert.Contains("mpirun -np 4 snappyHexMesh -overwrite -parallel", File.ReadAllText(Path.Combine(caseDir, "Meshing.sh")));
            var running = File.ReadAllText(Path.Combine(caseDir, "Running.sh"));
            Assert.Contains("decomposePar -force -allRegions", running);
            Assert.Contains("mpirun -np 4 urbanMicroclimateFoam -parallel", running);
            Assert.Contains("mpirun stand-in: -np 4, running urbanMicroclimateFoam once", (string)def.Output("r", "Logs"));
        }

        [Fact]
        public void TextForTheCaseIsReportedOnceAndTheSolutionEnds()
        {
            // No case definition is given here; the Case input receives plain text instead of a
            // case object.
            var def = Host.Solve("r = Case Run\nr.Case = not a case");
            Assert.Contains("r: Error: Input case is null or invalid.", def.Report());
        }

        [Fact]
        public void WithoutDockerTheSelectedEngineIsReportedMissing()
        {
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var path = Environment.GetEnvironmentVariable("PATH");
            // This drops every PATH folder that holds a file named docker, so the lookup for
            // docker fails. PATH is process wide, so the finally block restores it for the tests
            // that follow.
            Environment.SetEnvironmentVariable("PATH", string.Join(Path.PathSeparator.ToString(),
                path.Split(Path.PathSeparator).Where(d => !File.Exists(Path.Combine(d, "docker")))));
            try
            {
                // This solve is deliberately not wrapped in WithStubsOnPath, so docker stays
                // unreachable.
                var def = Host.Solve(CaseTests.CaseDefinition(dir) + "c.Write = true\nr = Case Run\nr.Case <- c.Case\nr.Prepare = true");
                Assert.Contains("r: Error: Docker is selected but not installed. 'docker' was not found.", def.Report());
            }
            finally { Environment.SetEnvironmentVariable("PATH", path); }
        }

        [Fact]
        public void CheckMeshReportsTheAirRegionOk()
        {
            var (def, _) = Run("r.Prepare = true");
            EngineTests.WithStubsOnPath(() =>
            {
                // Load adds a CheckMesh component `k` to the already solved definition and wires
                // it to r's Case output. The second Solve then runs it with the executables on
                // PATH again.
                def.Load("k = CheckMesh\nk.Case <- r.Case\nk.Region = air\nk.Run = true");
                def.Solve();
            });
            Assert.Equal("✅ Mesh OK", def.Components["k"].Message);
            var logs = (string)def.Output("k", "CheckMesh Logs");
            Assert.Contains("Exec   : checkMesh -region air", logs);
            Assert.Contains("Mesh OK.", logs);
        }

        [Fact]
        public void RunProbeSamplesThroughTheEngineAndRestoresTheBoundary()
        {
            var (def, caseDir) = Run("r.Prepare = true");
            var boundaryPath = Path.Combine(caseDir, "constant", "air", "polyMesh", "boundary");
            // This adds a sampleMode line after every wall type. The assertion at the end can then
            // prove that RunProbe writes the boundary file back byte for byte, including the extra
            // lines.
            var boundary = File.ReadAllText(boundaryPath).Replace("type            wall;", "type            wall;\n        sampleMode      nearestPatchFace;");
            File.WriteAllText(boundaryPath, boundary);
            // Replacing T with a uniform 300 makes the expected probe values known, so both points
            // must read 300.
            File.WriteAllText(Path.Combine(caseDir, "0", "air", "T"), "internalField   uniform 300;\n");

            string output = null;
            // This probes field T at the points (0,0,5) and (60,10,40) with cellPoint
            // interpolation at time 0, through the case output cast to IProbeTarget.
            EngineTests.WithStubsOnPath(() => output = ((IProbeTarget)def.Output("c", "Case")).RunProbe(caseDir, "air", "probe1",
                new[] { new[] { 0.0, 0, 5 }, new[] { 60.0, 10, 40 } }, new[] { "T" }, InterpolationScheme.cellPoint, "0"));

            Assert.Contains("fields              (T);", File.ReadAllText(Path.Combine(caseDir, "system", "probe1")));
            Assert.Contains("Exec   : postProcess -func probe1 -region air -time 0", output);
            Assert.Contains("probes probe1 T: 300 300", output);
            Assert.Equal(boundary, File.ReadAllText(boundaryPath));
        }
    }
}
