using MetaFOAM;
using MIConvexHull;
using Newtonsoft.Json;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace OutdoorPlus
{
    /// <summary>
    /// One simulation case, covering one wind direction. It exposes its geometry and regions to the
    /// GUI selectors and the probe pipeline. It also builds and runs the meshing,
    /// terrain-extraction and solver scripts through BlueCFD, WSL or Docker.
    /// </summary>
    public class OutdoorPlusCase : OutdoorPlusCaseCore, IProbeTarget, IRunnableCase, GUI.ICaseInfo, GUI.ICheckableGeometry
    {
        // Engines are stateless so a single shared instance per product is
        // enough for every GH component that fires.
        private static readonly DockerEngine Docker = new DockerEngine();
        /// <summary>
        /// Shared static instances; every case in the process uses the same engine objects.
        /// </summary>
        private static readonly BlueCfdEngine BlueCfd = new BlueCfdEngine();
        private static readonly WslEngine   Wsl    = new WslEngine();

        // Install profile.
        private EngineRunContext EngineContext
            => new EngineRunContext(CaseDir, OpenFoamInstallProfile.Umf);

        // Snapshot accessors for the GH-side selectors. Named CaseName/
        // CaseKind so they don't collide with the protected Name/Id members
        // on the base container.
        public string CaseName => Name;
        public string CaseKind => "OutdoorPlus";

        // ---- GUI.ICaseInfo snapshots ----

        /// <summary>Display mesh of the per-case STL on disk. Wrapped in a
        /// fresh Rhino Mesh per call so the caller can freely mutate /
        /// re-offset without polluting the struct's cached TotalSTLMesh.</summary>
        public Mesh DisplayMesh => UMFUtil.STLMeshToRhinoMesh(TotalMesh);

        /// <summary>Domain box in world coordinates with the plane origin
        /// offset applied — surrogate builders then don't need to track the
        /// per-case origin separately.</summary>
        public Box DomainBox => ToRhinoBox(Domain);

        public Box RefinementBox => ToRhinoBox(Refinement);

        // ---- GUI.ICheckableGeometry ----
        // Used by CheckGeo (validator-mode) to overlay the case's geometry
        // on viewport. The Building region mesh is whatever's loaded right
        // now. Vegetation only has a single Mesh field, so
        // we expose it as a one-element enumerable for shape consistency
        // with the UMF analysis types that have multiple sub-meshes.

        Mesh GUI.ICheckableGeometry.CheckBuildingMesh
            => BuildingRegion?.Mesh is { } m ? UMFUtil.STLMeshToRhinoMesh(m) : null;

        /// <summary>
        /// Returns an empty array rather than null, so callers can iterate without checking.
        /// </summary>
        IReadOnlyList<Mesh> GUI.ICheckableGeometry.CheckTreeMeshes
            => VegetationRegion?.Mesh is { } m
                ? new[] { UMFUtil.STLMeshToRhinoMesh(m) }
                : Array.Empty<Mesh>();

        string GUI.ICheckableGeometry.CheckCaseDir => CaseDir;

        /// <summary>
        /// The intervals are measured in the box plane's own coordinates, so the same plane and
        /// extents reproduce the oriented box.
        /// </summary>
        private static Box ToRhinoBox(OrientedBox b)
        {
            var plane = new Plane(
                new Point3d(b.Plane.Origin.X, b.Plane.Origin.Y, b.Plane.Origin.Z),
                new Vector3d(b.Plane.XAxis.X, b.Plane.XAxis.Y, b.Plane.XAxis.Z),
                new Vector3d(b.Plane.YAxis.X, b.Plane.YAxis.Y, b.Plane.YAxis.Z));
            return new Box(plane,
                new Interval(b.X.Min, b.X.Max),
                new Interval(b.Y.Min, b.Y.Max),
                new Interval(b.Z.Min, b.Z.Max));
        }

        // ---- IProbeTarget implementation ----
        // OutdoorPlusCase is a single-shot sim (one case = one wind direction).
        // So CaseDirs / SubResultLabels are always single-element lists —
        // InspectProbe will loop one component per call.

        public IReadOnlyList<string> CaseDirs => new[] { CaseDir };

        /// <summary>
        /// The case name is the single label, matching the one entry in CaseDirs.
        /// </summary>
        public IReadOnlyList<string> SubResultLabels => new[] { Name };

        // Available zones for this case — any non-empty region name. OutdoorPlus
        // has fixed topology so this is stable.
        public IReadOnlyList<string> AvailableRegions
            => new[] { AirRegion?.Name, VegetationRegion?.Name, BuildingRegion?.Name, TerrainRegion?.Name }
               .Where(n => !string.IsNullOrEmpty(n))
               .ToList();

        /// <summary>OutdoorPlus implementation of the probe pipeline.
        /// Writes a probes FO into the case, runs the post-process through
        /// the host's engine and returns the captured output for the caller
        /// to parse.</summary>
        public string RunProbe(
            string caseDir,
            string region,      // e.g. "air" or "urban", or empty/null for generic "specify a zone"
            string probeName,
            IReadOnlyList<double[]> points,
            IReadOnlyList<string> fields,
            InterpolationScheme scheme,
            string time)
        {
            // Validate caller-supplied names before they reach the shell command.
            Util.ValidateIdentifier(probeName);
            // An empty region is allowed and means the default region, so only a non-empty name is
            // validated.
            if (!string.IsNullOrEmpty(region))
                Util.ValidateIdentifier(region);

            // Each field name ends up inside the generated function object and command line, so
            // all of them are checked before anything is written.
            foreach (string f in fields)
                Util.ValidateIdentifier(f);

            // Write the probe FO directly into the case.
            ProbeFunctionObject.Write(caseDir, probeName, fields, points, scheme);

            // nearestPatchFace is swapped for plain "nearest" for the
            // post-process run only and restored afterwards.
            var postRestore = NormalizeMappedSampleModeForPostProcess(caseDir, region);

            try {
                // BlueCFD on Windows, Docker elsewhere.
                IOpenFoamEngine engine = OperatingSystem.IsWindows() ? BlueCfd : Docker;
                var context = EngineContext;
                var commands = new List<string>(engine.GetEnvPreamble(context))
                {
                    ProbeFunctionObject.PostProcessCommand(probeName, region, "postProcess", time)
                };
                // The probe run is limited to 30 minutes. Its captured output is returned unparsed
                // for the caller.
                return engine.RunHeadless(context, commands, 30, $"Probe_{probeName}{(OperatingSystem.IsWindows() ? ".bat" : ".sh")}");
            } finally {
                // Runs after the engine returns or throws, so a failed probe never leaves the
                // boundary file with the swapped sample mode.
                postRestore?.Invoke();
            }
        }

        /// <summary>If boundary uses nearestPatchFace, swap to nearest while
        /// the post-process runs. Returns an action that restores the
        /// original boundary, or null when no change was needed.</summary>
        private static System.Action NormalizeMappedSampleModeForPostProcess(string caseDir, string region)
        {
            // An empty or null region means a single-region case, so the boundary lives directly
            // under constant/polyMesh instead of constant/<region>/polyMesh.
            var boundaryPath = string.IsNullOrEmpty(region)
                ? Path.Combine(caseDir, "constant", "polyMesh", "boundary")
                : Path.Combine(caseDir, "constant", region, "polyMesh", "boundary");
            // With no boundary file there is nothing to swap; the post-process then runs against
            // whatever mesh layout exists.
            if (!File.Exists(boundaryPath)) return null;

            var original = File.ReadAllText(boundaryPath);
            // Returning null, rather than a no-op action, is what the caller's null-conditional
            // Invoke relies on to skip the restore when nothing was swapped.
            if (!original.Contains("nearestPatchFace")) return null;

            // Every occurrence of the text is replaced, not just sampleMode entries, and the file
            // is modified in place until the restore action runs.
            File.WriteAllText(boundaryPath, original.Replace("nearestPatchFace", "nearest"));
            // The closure captures the unmodified file text. RunProbe calls it in a finally block,
            // so the boundary file is rewritten to its original content even when the post-process
            // run throws.
            return () => File.WriteAllText(boundaryPath, original);
        }

        // ---------- constructors ----------
        public OutdoorPlusCase(string caseName, string workDir, double[] domainBoxParas, AirRegion airReg,
            VegetationRegion vegReg, BuildingRegion solidReg, Setting setting, TerrainRegion terrainReg = null)
            : base(caseName, workDir, domainBoxParas, airReg, vegReg, solidReg, setting, terrainReg)
        {
        }

        // ---------- backup/restore helpers ----------

        public string EnsureInitialRegionBackups()
        {
            var log = new System.Text.StringBuilder();
            EnsureRegionBackup(CaseDir, "air", ensureLad: true, log: log);
            // Falls back to the default folder name when no vegetation region is set.
            var vegName = VegetationRegion?.Name ?? "vegetation";
            EnsureRegionBackup(CaseDir, vegName, ensureLad: false, log: log);
            return log.ToString();
        }

        private static void EnsureRegionBackup(string caseDir, string regionName, bool ensureLad, System.Text.StringBuilder log)
        {
            // A blank region name would point at the 0 folder itself, so it is skipped.
            if (string.IsNullOrWhiteSpace(regionName)) return;
            var regionDir = Path.Combine(caseDir, "0", regionName);
            if (!Directory.Exists(regionDir))
            {
                log?.AppendLine($"Backup skipped: '{regionDir}' not found.");
                return;
            }

            var backupDir = Path.Combine(caseDir, "0", regionName + ".bckp");
            // An existing backup is never overwritten, so it keeps the fields as they were on the
            // first call and not the result of a later run.
            if (!Directory.Exists(backupDir))
            {
                CopyDirectory(regionDir, backupDir);
                log?.AppendLine($"Created backup: {backupDir}");
            }
            else
            {
                log?.AppendLine($"Backup exists: {backupDir}");
            }

            // Only the air backup needs LAD. It is checked even when the backup already existed,
            // because an older backup may lack the file.
            if (ensureLad)
            {
                if (EnsureLadFile(regionDir, backupDir))
                    log?.AppendLine("Ensured LAD in air backup.");
                else
                    log?.AppendLine("LAD not found in air backup or source.");
            }
        }

        /// <summary>
        /// The lookup order is a plain LAD in the backup, then a compressed one in the backup, then
        /// the source folder. The first match wins, and any compressed copy is expanded into a
        /// plain LAD.
        /// </summary>
        private static bool EnsureLadFile(string srcDir, string backupDir)
        {
            var lad = Path.Combine(backupDir, "LAD");
            if (File.Exists(lad)) return true;

            var ladGz = Path.Combine(backupDir, "LAD.gz");
            if (File.Exists(ladGz))
            {
                DecompressGzip(ladGz, lad);
                return true;
            }

            // Fallback: copy from source if present
            var srcLad = Path.Combine(srcDir, "LAD");
            if (File.Exists(srcLad))
            {
                File.Copy(srcLad, lad, true);
                return true;
            }
            var srcGz = Path.Combine(srcDir, "LAD.gz");
            if (File.Exists(srcGz))
            {
                DecompressGzip(srcGz, lad);
                return true;
            }

            return false;
        }

        private static void DecompressGzip(string gzPath, string outPath)
        {
            // GetDirectoryName returns null for a root path; "." keeps CreateDirectory from
            // receiving null.
            Directory.CreateDirectory(Path.GetDirectoryName(outPath) ?? ".");
            using (var input = File.OpenRead(gzPath))
            using (var gz = new System.IO.Compression.GZipStream(input, System.IO.Compression.CompressionMode.Decompress))
            using (var output = File.Create(outPath))
                gz.CopyTo(output);
        }

        /// <summary>
        /// Copies recursively and overwrites existing files, so re-running it merges into an
        /// existing destination.
        /// </summary>
        private static void CopyDirectory(string sourceDir, string destDir)
        {
            Directory.CreateDirectory(destDir);
            foreach (var file in Directory.GetFiles(sourceDir))
            {
                var dest = Path.Combine(destDir, Path.GetFileName(file));
                File.Copy(file, dest, true);
            }
            foreach (var dir in Directory.GetDirectories(sourceDir))
            {
                var dest = Path.Combine(destDir, Path.GetFileName(dir));
                CopyDirectory(dir, dest);
            }
        }

        // Shared body of RunMeshingBlueCFD (interactive) and
        // RunMeshingBlueCFDHeadless. interactive=true adds a read pause
        // after "MESHING DONE" so the user can review before closing.
        // includeTerrainExtraction inlines the terrain extraction steps
        // when a terrain region is configured.
        //
        // Returns the multi-line command list without running it.
        private List<string> BuildMeshingBlueCFDCommands(bool parallel, bool interactive, bool includeTerrainExtraction = true)
        {
            var found = TryGetFileContainer(new Address(TopFolder.SYSTEM, "decomposeParDict"), out var decomposeParDict, out _);
            if (!found) throw new Exception("File decomposeParDict was not found in the case");

            // The dictionary value must be stored as a string. A non-numeric entry makes int.Parse
            // throw a FormatException rather than the message above.
            if (!decomposeParDict.Foamonary.TryGetValue("numberOfSubdomains", out object value) || value is not string numberOfSubdomains)
                throw new Exception("numberOfSubdomains value was not found in decomposeParDict");
            // This count becomes the -np value for every mpirun line, so it has to match the
            // decomposition that decomposePar produces.
            int noOfSubdoms = int.Parse(numberOfSubdomains);

            var command = new List<string>(BlueCfd.GetEnvPreamble(EngineContext));

            // Terrain extraction must finish before the main blockMesh, because it produces the
            // terrain.obj surface that later steps read.
            if (includeTerrainExtraction && TerrainRegion != null)
            {
                // Terrain extraction inline, ahead of the main meshing.
                command.Add("blockMesh 2>&1 | tee -a 00a_blockMesh.txt");
                command.Add("snappyHexMesh -dict system/snappyHexMeshDict.terrain -overwrite 2>&1 | tee -a 00b_snappyHexMesh.txt");
                command.Add("foamToSurface constant/triSurface/terrain.obj");
                // The refinement level fields left by the terrain snappyHexMesh pass are deleted
                // so they do not leak into the fields of the main mesh.
                command.Add("rm -f 0/cellLevel 0/pointLevel 0/cellLevel.gz 0/pointLevel.gz");
                // The terrain pass mesh is discarded so the following blockMesh starts from an
                // empty constant/polyMesh.
                command.Add("rm -rf constant/polyMesh");
            }

            command.Add("blockMesh 2>&1 | tee -a 01_blockMesh.txt");
            // Feature edges are extracted once here and reused by both the air and the vegetation
            // snappyHexMesh passes.
            command.Add("surfaceFeatures 2>&1 | tee -a 02_surfaceFeatures.txt");

            // run snappyHexMesh
            if (parallel)
            {
                // The background mesh is copied first because the air pass moves constant/polyMesh
                // away. The vegetation pass restores this copy so that both regions start from the
                // same blockMesh.
                var snappyHexMeshCmdsParallel = new List<string>
                {
                    "cp -r constant/polyMesh constant/polyMesh.bckp",
                    "cp system/snappyHexMeshDict.air system/snappyHexMeshDict",
                    "decomposePar -force 2>&1 | tee -a 03_snappyHexMesh_air.txt",
                    $"mpirun -np {noOfSubdoms} snappyHexMesh -overwrite -parallel 2>&1 | tee -a 03_snappyHexMesh_air.txt",
                    "reconstructPar -constant -latestTime -noFields 2>&1 | tee -a 03_snappyHexMesh_air.txt",
                    "rm -rf constant/air/polyMesh",
                    "mv constant/polyMesh constant/air/",
                    "changeDictionary -region air 2>&1 | tee -a 04_changeDictionary_air.txt"
                };
                // Reconstruction uses -noFields and -latestTime, so only the refined mesh is
                // brought back to constant before it is moved into the air region.
                command.AddRange(snappyHexMeshCmdsParallel);
            }
            else
            {
                var snappyHexMeshCmdsSerial = new List<string>
                {
                    "cp -r constant/polyMesh constant/polyMesh.bckp",
                    "cp system/snappyHexMeshDict.air system/snappyHexMeshDict",
                    "snappyHexMesh -overwrite 2>&1 | tee -a 03_snappyHexMesh_air.txt",
                    "rm -rf constant/air/polyMesh",
                    "mv constant/polyMesh constant/air/",
                    "changeDictionary -region air 2>&1 | tee -a 04_changeDictionary_air.txt"
                };
                command.AddRange(snappyHexMeshCmdsSerial);
            }

            // run snappyHexMesh for the vegetation region
            if (parallel)
            {
                // The restored background copy is the starting mesh for this pass. The copy is
                // deleted at the end, so this block must run after the air block.
                var snappyHexMeshCmdsParallel = new List<string>
                {
                    "cp -r constant/polyMesh.bckp constant/polyMesh",
                    "cp system/snappyHexMeshDict.veg system/snappyHexMeshDict",
                    "decomposePar -copyZero -force 2>&1 | tee -a 05_snappyHexMesh_veg.txt",
                    $"mpirun -np {noOfSubdoms} snappyHexMesh -overwrite -parallel 2>&1 | tee -a 05_snappyHexMesh_veg.txt",
                    "reconstructPar -constant -latestTime -noFields 2>&1 | tee -a 05_snappyHexMesh_veg.txt",
                    $"rm -rf constant/{VegetationRegion.Name}/polyMesh",
                    $"mv constant/polyMesh constant/{VegetationRegion.Name}/",
                    $"createPatch -region {VegetationRegion.Name} -overwrite 2>&1 | tee -a 06_createPatch_veg.txt",
                    $"changeDictionary -region {VegetationRegion.Name} 2>&1 | tee -a 07_changeDictionary_veg.txt",
                    $"rm -rf constant/polyMesh.bckp"
                };
                command.AddRange(snappyHexMeshCmdsParallel);
            }
            else
            {
                var snappyHexMeshCmdsSerial = new List<string>
                {
                    "cp -r constant/polyMesh.bckp constant/polyMesh",
                    "cp system/snappyHexMeshDict.veg system/snappyHexMeshDict",
                    "snappyHexMesh -overwrite 2>&1 | tee -a 05_snappyHexMesh_veg.txt",
                    $"rm -rf constant/{VegetationRegion.Name}/polyMesh",
                    $"mv constant/polyMesh constant/{VegetationRegion.Name}/",
                    $"createPatch -region {VegetationRegion.Name} -overwrite 2>&1 | tee -a 06_createPatch_air.txt",
                    $"changeDictionary -region {VegetationRegion.Name} 2>&1 | tee -a 07_changeDictionary_air.txt",
                    $"rm -rf constant/polyMesh.bckp"
                };
                command.AddRange(snappyHexMeshCmdsSerial);
            }

            // extrude building mesh
            var extrudeMeshCmdsBuilding = new List<string>
            {
                $"rm -rf system/extrudeMeshDict",
                $"cp system/{BuildingRegion.Name}/extrudeMeshDict_buildings_layer1 system/extrudeMeshDict",
                $"extrudeMesh 2>&1 | tee -a 08a_extrudeMesh_{BuildingRegion.Name}.txt",
                $"cp system/{BuildingRegion.Name}/extrudeMeshDict_buildings_layer2 system/extrudeMeshDict",
                $"extrudeMesh 2>&1 | tee -a 08b_extrudeMesh_{BuildingRegion.Name}.txt",
                $"mv constant/polyMesh/sets/addedCells* constant/polyMesh/sets/addedCells_layer2",
                $"rm -rf constant/{BuildingRegion.Name}/polyMesh",
                $"mv constant/polyMesh constant/{BuildingRegion.Name}",
                $"createPatch -region {BuildingRegion.Name}  -overwrite 2>&1 | tee -a 09_createPatch_{BuildingRegion.Name}.txt",
                $"changeDictionary -region {BuildingRegion.Name} 2>&1 | tee -a 10_changeDictionary_{BuildingRegion.Name}.txt",
                $"topoSet -region {BuildingRegion.Name} 2>&1 | tee -a 11_topoSet_{BuildingRegion.Name}.txt"
            };
            command.AddRange(extrudeMeshCmdsBuilding);

            // extrude terrain mesh (optional)
            if (TerrainRegion != null)
            {
                var extrudeMeshCmdsTerrain = new List<string>
                {
                    $"cp system/{TerrainRegion.Name}/extrudeMeshDict_terrain_layer1 system/extrudeMeshDict",
                    $"extrudeMesh 2>&1 | tee -a 12_extrudeMesh_{TerrainRegion.Name}_layer1.txt",
                    $"cp system/{TerrainRegion.Name}/extrudeMeshDict_terrain_layer2 system/extrudeMeshDict",
                    $"extrudeMesh 2>&1 | tee -a 13_extrudeMesh_{TerrainRegion.Name}_layer2.txt",
                    $"mv constant/polyMesh/sets/addedCells* constant/polyMesh/sets/addedCells_layer2",
                    $"rm -rf constant/{TerrainRegion.Name}/polyMesh",
                    $"mv constant/polyMesh constant/{TerrainRegion.Name}",
                    $"createPatch -region {TerrainRegion.Name} -overwrite 2>&1 | tee -a 14_createPatch_{TerrainRegion.Name}.txt",
                    $"changeDictionary -region {TerrainRegion.Name} 2>&1 | tee -a 15_changeDictionary_{TerrainRegion.Name}.txt",
                    $"topoSet -region {TerrainRegion.Name} 2>&1 | tee -a 16_topoSet_{TerrainRegion.Name}.txt"
                };
                command.AddRange(extrudeMeshCmdsTerrain);
            }

            // Cell sets and initial fields for air are applied only after every region mesh
            // exists. checkMesh then covers every region that was built.
            var finalCmds = new List<string>
            {
                "topoSet -region air 2>&1 | tee -a 17_topoSet_air.txt",
                "setFields -region air 2>&1 | tee -a 18_setFields_air.txt",
                "echo \"=== Running checkMesh for all regions ===\"",
                "checkMesh -region air 2>&1 | tee -a checkMesh_air.txt",
                $"checkMesh -region {VegetationRegion.Name} 2>&1 | tee -a checkMesh_{VegetationRegion.Name}.txt",
                $"checkMesh -region {BuildingRegion.Name} 2>&1 | tee -a checkMesh_{BuildingRegion.Name}.txt"
            };
            if (TerrainRegion != null)
                finalCmds.Add($"checkMesh -region {TerrainRegion.Name} 2>&1 | tee -a checkMesh_{TerrainRegion.Name}.txt");
            // interactive=true: keep the "MESHING DONE" + read pause to let
            // the user see a complete mesh before closing.
            // interactive=false: headless caller binds stdout/stderr and needs
            // the bat to exit naturally; we drop the wait so the timeout
            // semantic stays meaningful and the pipe closes cleanly.
            finalCmds.Add(interactive ? "echo \"MESHING DONE\" && read _" : "echo \"MESHING DONE\"");

            command.AddRange(finalCmds);
            return command;
        }

        // ===== IRunnableCase implementation =====

        string IRunnableCase.RunMeshing(OpenFoamEngine engine, bool parallel, bool headless, int timeoutMinutes)
        {
            // Any engine value other than BlueCFD or WSL falls through to the interactive Docker
            // run; the headless flag and the timeout are not used there.
            return engine switch
            {
                OpenFoamEngine.BlueCFD => headless
                                               ? RunMeshingBlueCFDHeadless(parallel, timeoutMinutes)
                                               : RunMeshingBlueCFD(parallel),
                OpenFoamEngine.WSL => headless
                                               ? RunMeshingWSLHeadless(parallel, timeoutMinutes)
                                               : RunMeshingWSL(parallel),
                _ => RunMeshingDocker(parallel),
            };
        }

        /// <summary>
        /// directionIndex is not used, since one case holds a single direction.
        /// </summary>
        string IRunnableCase.RunSimulation(OpenFoamEngine engine, bool parallel, int directionIndex, bool headless, int timeoutMinutes)
        {
            return engine switch
            {
                OpenFoamEngine.BlueCFD => headless
                    ? RunSimulationBlueCFDHeadless(parallel, timeoutMinutes)
                    : RunSimulationBlueCFD(parallel),
                OpenFoamEngine.WSL => headless
                    ? RunSimulationWSLHeadless(parallel, timeoutMinutes)
                    : RunSimulationWSL(parallel),
                _ => RunSimulationDocker(parallel),
            };
        }

        /// <summary>
        /// Starts empty so the engine only has to fill it in when it reports that it is
        /// unavailable.
        /// </summary>
        bool IRunnableCase.IsEngineAvailable(OpenFoamEngine engine, out string reason)
        {
            reason = "";
            return engine switch
            {
                OpenFoamEngine.BlueCFD => BlueCfd.IsAvailable(ref reason),
                OpenFoamEngine.WSL => Wsl.IsAvailable(ref reason),
                _ => Docker.IsAvailable(ref reason),
            };
        }

        // ===== Legacy bool-signature methods — preserved for direct callers =====

        public string RunMeshingBlueCFD(bool parallel)
        {
            Util.ValidateIdentifier(Name);
            string message = string.Empty;

            // Terrain extraction runs as its own script before meshing, so the meshing commands
            // below are built without it.
            if (TerrainRegion != null)
            {
                // We sperated to meshing and terrain extraction because foamToSurface fails in snappHexMesh
                message += RunTerrainExtractionBlueCFD();
            }
            // includeTerrainExtraction is false because extraction has already run above;
            // including it would run blockMesh and snappyHexMesh for the terrain twice.
            var command = BuildMeshingBlueCFDCommands(parallel, interactive: true, includeTerrainExtraction: false);
            return message + BlueCfd.RunInteractive(EngineContext, command, "Meshing.bat");
        }

        /// <summary>IRunnableCase.RunMeshing headless wrapper — the message
        /// log bubbles all the way back to result.message. Terrain extraction
        /// (only when a terrain region is configured) runs as a
        /// non-interactive RunTerrainExtractionBlueCFD prelude; the final
        /// stage uses a headless command body.</summary>
        public string RunMeshingBlueCFDHeadless(bool parallel, int timeoutMinutes = 120)
        {
            Util.ValidateIdentifier(Name);

            string preMessage = string.Empty;
            if (TerrainRegion != null)
                preMessage += RunTerrainExtractionBlueCFD(interactive: false);

            var command = BuildMeshingBlueCFDCommands(parallel, interactive: false, includeTerrainExtraction: false);
            return preMessage + BlueCfd.RunHeadless(EngineContext, command, timeoutMinutes, fileName: "Meshing_headless.bat");
        }

        public string RunTerrainExtractionBlueCFD(bool interactive = true)
        {
            Util.ValidateIdentifier(Name);

            var terrainCmds = new List<string>(BlueCfd.GetEnvPreamble(EngineContext));
            // The step numbers are only consumed by the step list; the script runs the commands in
            // list order.
            int stepIdx = 1;

            foreach (var step in GetTerrainExtractionSteps(ref stepIdx))
            {
                terrainCmds.AddRange(step.Commands);
            }

            // Only the interactive run ends with a pause; otherwise cmd exits as soon as the last
            // command returns.
            if (interactive)
                terrainCmds.Add("echo \"Terrain extraction complete\" && read _");

            // The console window is only shown for interactive runs.
            var batPath = Path.Combine(CaseDir, "Meshing_terrain.bat");
            // The script is rewritten on every call, so any edit made to it on disk is lost.
            File.WriteAllLines(batPath, terrainCmds);
            var psi = new ProcessStartInfo
            {
                FileName = "cmd.exe",
                RedirectStandardOutput = false,
                UseShellExecute = false,
                CreateNoWindow = !interactive
            };
            // ArgumentList quotes each entry, so a case directory containing spaces still reaches
            // cmd as one argument.
            psi.ArgumentList.Add("/C");
            psi.ArgumentList.Add(batPath);
            // Blocks until the script has finished, so terrain.obj exists before it is finalised
            // on the next line.
            using (var process = Process.Start(psi)) process?.WaitForExit();

            FinalizeTerrainExtraction("terrain.obj", "terrain");
            return "Terrain extraction complete";
        }

        // Shared simulation body for Interactive (RunSimulationBlueCFD)
        // and Headless (RunSimulationBlueCFDHeadless) variants. interactive
        // only controls the closing "SIMULATION DONE" + pause line; the
        // OpenFOAM body is identical. Bat wrapper and flush policy
        // are picked by the caller via RunInteractive / RunHeadless.
        private List<string> BuildSimulationBlueCFDCommands(bool parallel, bool interactive)
        {
            // The same decomposeParDict lookup as in meshing; the subdomain count must match the
            // one the mesh was decomposed with.
            var result = TryGetFileContainer(new Address(TopFolder.SYSTEM, "decomposeParDict"), out FileContainer decomposeParDict, out _);
            if (!result) throw new Exception("File decomposeParDict was not found in the case");

            if (!decomposeParDict.Foamonary.TryGetValue("numberOfSubdomains", out object value) || value is not string numberOfSubdomains)
                throw new Exception("numberOfSubdomains value was not found in decomposeParDict");
            int noOfSubdoms = int.Parse(numberOfSubdomains);

            var commands = new List<string>();
            string closingLine = interactive
                ? "echo \"SIMULATION DONE\" && read _"
                : "echo \"SIMULATION DONE\"";

            // In parallel, every region is decomposed once up front. Each tool is then run under
            // mpirun with the same process count, and all regions are reconstructed at the end.
            if (parallel)
            {
                var simulationsCmdParallel = new List<string>(BlueCfd.GetEnvPreamble(EngineContext))
                {
                    $"decomposePar -force -allRegions 2>&1 | tee -a run_01_decomposePar.txt",
                    $"mpirun -np {noOfSubdoms} faceAgglomerate -region {VegetationRegion.Name} -parallel 2>&1 | tee run_02_faceAgglomerateLog.txt",
                    $"mpirun -np {noOfSubdoms} calcLAI -region air -parallel 2>&1 | tee run_03_calcLAILog.txt",
                    $"mpirun -np {noOfSubdoms} viewFactorsGen -region {VegetationRegion.Name} -parallel 2>&1 | tee run_04_viewFactorsGenLog.txt",
                    $"mpirun -np {noOfSubdoms} solarRayTracingGen -region {VegetationRegion.Name} -parallel 2>&1 | tee run_05_solarRayTracingGen.txt",
                    $"mpirun -np {noOfSubdoms} urbanMicroclimateFoam -parallel 2>&1 | tee 23_urbanMicroClimateFoamLog.txt",
                    $"reconstructPar -allRegions | tee run_24_reconstructParLog.txt",
                    closingLine
                };
                commands.AddRange(simulationsCmdParallel);
            }
            else
            {
                // The serial sequence runs the same preprocessing tools in the same order, without
                // decomposition or reconstruction.
                var simulationsCmdSerial = new List<string>(BlueCfd.GetEnvPreamble(EngineContext))
                {
                    $"faceAgglomerate -region {VegetationRegion.Name} 2>&1 | tee run_01_faceAgglomerate.txt",
                    $"calcLAI -region air 2>&1 | tee run_02_calcLAI.txt",
                    $"viewFactorsGen -region {VegetationRegion.Name} 2>&1 | tee run_03_viewFactors.txt",
                    $"solarRayTracingGen -region {VegetationRegion.Name} 2>&1 | tee run_04_solarRayTracing.txt",
                    $"urbanMicroclimateFoam 2>&1 | tee run_05_urbanMicroclimateFoam.txt",
                    closingLine
                };
                commands.AddRange(simulationsCmdSerial);
            }
            return commands;
        }

        public string RunSimulationBlueCFD(bool parallel)
        {
            Util.ValidateIdentifier(Name);

            var commands = BuildSimulationBlueCFDCommands(parallel, interactive: true);
            return BlueCfd.RunInteractive(EngineContext, commands, "Running.bat");
        }

        /// <summary>Headless BlueCFD simulation. Default timeout 120 min
        /// (2h); pass a higher value for long production runs.
        /// All solver tools run inside the same bat so stdout/stderr
        /// from each phase shows up on the captured pipe.</summary>
        public string RunSimulationBlueCFDHeadless(bool parallel, int timeoutMinutes = 120)
        {
            Util.ValidateIdentifier(Name);

            var commands = BuildSimulationBlueCFDCommands(parallel, interactive: false);
            return BlueCfd.RunHeadless(EngineContext, commands, timeoutMinutes, fileName: "Running_headless.bat");
        }

        // ---- Direct-engine methods: available on both platforms ---------
        // Run one engine headless for a single phase, bypassing the
        // IRunnableCase abstraction.

        /// <summary>Serial checkMesh through the given engine with captured
        /// output. Without regionName the default region is checked.</summary>
        public string RunCheckMesh(OpenFoamEngine engine, string regionName = null, int timeoutMinutes = 10)
        {
            if (!string.IsNullOrEmpty(regionName)) Util.ValidateIdentifier(regionName);
            // Unlike the runner methods, an unknown engine value throws here instead of falling
            // back to Docker.
            IOpenFoamEngine e = engine switch
            {
                OpenFoamEngine.BlueCFD => BlueCfd,
                OpenFoamEngine.WSL    => Wsl,
                OpenFoamEngine.Docker => Docker,
                _ => throw new ArgumentOutOfRangeException(nameof(engine))
            };
            var commands = new List<string>(e.GetEnvPreamble(EngineContext))
            {
                string.IsNullOrEmpty(regionName) ? "checkMesh" : $"checkMesh -region {regionName}"
            };
            // A null file name leaves the script naming to the engine.
            return e.RunHeadless(EngineContext, commands, timeoutMinutes, fileName: null);
        }

        // ===== Docker methods =====

        /// <summary>Docker + Moby: terrain extraction (if enabled) then meshing.</summary>
        public string RunMeshingDocker(bool parallel)
        {
            Util.ValidateIdentifier(Name);
            var message = new System.Text.StringBuilder();

            // 1. Terrain extraction (Pre-Stage)
            if (TerrainRegion != null)
            {
                // Each stage is stamped with local time so that long runs can be followed in the
                // returned log.
                message.AppendLine($"{DateTime.Now:HH:mm:ss} Starting terrain extraction in Docker...");
                var terrainCmds = new List<string>(Docker.GetEnvPreamble(EngineContext));
                int stepIdx = 1;
                foreach (var step in GetTerrainExtractionSteps(ref stepIdx))
                {
                    terrainCmds.AddRange(step.Commands);
                }

                // Extraction errors are captured here, and the finalisation and main meshing below
                // still run.
                try
                {
                    message.AppendLine(Docker.RunHeadless(EngineContext, terrainCmds, 120));
                }
                catch (Exception ex)
                {
                    // Terrain extraction errors are logged rather than thrown
                    // to avoid breaking the full pipeline for minor extraction issues,
                    // but they are captured in the message buffer.
                    message.AppendLine(ex.Message);
                }

                message.AppendLine($"{DateTime.Now:HH:mm:ss} Finalizing terrain extraction...");
                FinalizeTerrainExtraction("terrain.obj", "terrain");
                message.AppendLine($"{DateTime.Now:HH:mm:ss} Terrain extraction complete.");
            }

            // 2. Main Meshing
            var commands = new List<string>(Docker.GetEnvPreamble(EngineContext));
            // Terrain extraction is excluded because it already ran in the stage above.
            var meshingSteps = GetMeshingSteps(parallel, includeTerrainExtraction: false);

            foreach (var step in meshingSteps)
            {
                commands.AddRange(step.Commands);
            }

            commands.Add("echo \"MESHING DONE\"");
            // The Docker runs always end with a pause, because they go through RunInteractive.
            commands.Add("read -p 'Press Enter to close...'");
            message.AppendLine(Docker.RunInteractive(EngineContext, commands, "Meshing.sh"));
            return message.ToString();
        }

        /// <summary>Docker + Moby: simulation pipeline from the shared
        /// simulation steps, wrapped for container bash.</summary>
        public string RunSimulationDocker(bool parallel)
        {
            Util.ValidateIdentifier(Name);

            var commands = new List<string>(Docker.GetEnvPreamble(EngineContext));
            var simSteps = GetSimulationSteps(parallel, interactive: true);

            foreach (var step in simSteps)
            {
                commands.AddRange(step.Commands);
            }

            commands.Add("echo \"SIMULATION DONE\"");
            commands.Add("read -p 'Press Enter to close...'");
            return Docker.RunInteractive(EngineContext, commands, "Running.sh");
        }

        #region WSL

        // Shared body used by both interactive and headless meshing runs.
        // interactive controls whether we tack on a `read _` pause at the
        // end; everything else (env preamble, step list) is identical.
        private List<string> BuildMeshingWSLCommands(bool parallel, bool interactive, bool includeTerrainExtraction = true)
        {
            var commands = new List<string>(Wsl.GetEnvPreamble(EngineContext));
            // The terrain flag is passed through; both WSL callers pass false, because they run
            // ExtractTerrainSrf beforehand.
            var meshingSteps = GetMeshingSteps(parallel, includeTerrainExtraction);

            foreach (var step in meshingSteps)
            {
                commands.AddRange(step.Commands);
            }

            commands.Add(interactive ? "echo \"MESHING DONE\" && read _" : "echo \"MESHING DONE\"");
            return commands;
        }

        // Single source of truth for the terrain extraction command sequence.
        // WSL, Docker and BlueCFD share the same command list;
        // only the wrapper differs, and that's handled in the caller.
        private List<OpenFoamStep> GetTerrainExtractionSteps(ref int order)
        {
            // The ref counter advances once per step. A caller starting at 1 ends at 3, so
            // numbering continues after these two steps.
            return new List<OpenFoamStep>
            {
                new OpenFoamStep(order++, "00a_blockMesh", "00a_blockMesh.txt",
                                 new List<string> { "blockMesh 2>&1 | tee -a 00a_blockMesh.txt" }, false, ""),
                new OpenFoamStep(order++, "00b_snappyHexMesh", "00b_snappyHexMesh.txt",
                                 new List<string>
                                 {
                                     "snappyHexMesh -dict system/snappyHexMeshDict.terrain -overwrite 2>&1 | tee -a 00b_snappyHexMesh.txt",
                                     "foamToSurface constant/triSurface/terrain.obj",
                                     "rm -f 0/cellLevel 0/pointLevel 0/cellLevel.gz 0/pointLevel.gz",
                                     "rm -rf constant/polyMesh"
                                 }, true, "terrain.obj")
            };
        }

        public string RunMeshingWSL(bool parallel)
        {
            Util.ValidateIdentifier(Name);
            string message = string.Empty;

            // 1. Optional Terrain Extraction (C# orchestrated)
            if (TerrainRegion != null)
            {
                message += ExtractTerrainSrf();
            }

            // 2. Main Meshing (Single WSL call)
            var meshingCmd = BuildMeshingWSLCommands(parallel, interactive: true, includeTerrainExtraction: false);
            return message + Wsl.RunInteractive(EngineContext, meshingCmd, "Meshing.bat");
        }

        /// <summary>Headless WSL meshing. Default timeout matches the local
        /// BlueCFD headless (120 min) — snappyHexMesh on real OutdoorPlus
        /// cases can run for a long time, so pass a higher value
        /// where needed.</summary>
        public string RunMeshingWSLHeadless(bool parallel, int timeoutMinutes = 120)
        {
            Util.ValidateIdentifier(Name);
            string message = string.Empty;

            if (TerrainRegion != null)
            {
                message += ExtractTerrainSrf();
            }

            var commands = BuildMeshingWSLCommands(parallel, interactive: false, includeTerrainExtraction: false);
            return message + Wsl.RunHeadless(EngineContext, commands, timeoutMinutes, "Meshing.bat");
        }

        private List<string> BuildSimulationWSLCommands(bool parallel, bool interactive)
        {
            var commands = new List<string>(Wsl.GetEnvPreamble(EngineContext));
            // The step list is always requested with interactive set to true; only the closing
            // line added below depends on the caller's flag.
            var simSteps = GetSimulationSteps(parallel, true);

            foreach (var step in simSteps)
            {
                commands.AddRange(step.Commands);
            }

            commands.Add(interactive ? "echo \"SIMULATION DONE\" && read _" : "echo \"SIMULATION DONE\"");
            return commands;
        }

        public string RunSimulationWSL(bool parallel)
        {
            Util.ValidateIdentifier(Name);

            var commands = BuildSimulationWSLCommands(parallel, true);
            return Wsl.RunInteractive(EngineContext, commands, "Running.bat");
        }
        public string RunSimulationWSLHeadless(bool parallel, int timeoutMinutes = 120)
        {
            Util.ValidateIdentifier(Name);

            var commands = BuildSimulationWSLCommands(parallel, false);
            return Wsl.RunHeadless(EngineContext, commands, timeoutMinutes, "Running.bat");
        }

        public string ExtractTerrainSrf()
        {
            Util.ValidateIdentifier(Name);
            string message = "";
            // Most reliable native way to find the WSL executable regardless of process bitwidth
            var wslPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "System32", "wsl.exe");
            // A 32-bit process is redirected away from System32 by Windows, so it reaches the
            // 64-bit wsl.exe through the Sysnative alias instead.
            if (!File.Exists(wslPath))
            {
                wslPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Sysnative", "wsl.exe");
                message += $"{DateTime.Now:HH:mm:ss}  Detected 32-bit host, using Sysnative path: {wslPath}\n";
            }
            else
            {
                message += $"{DateTime.Now:HH:mm:ss}  Using WSL path: {wslPath}\n";
            }

            // The step numbers are discarded, because this method joins the commands directly.
            int dummyOrder = 1;
            var terrainSteps = GetTerrainExtractionSteps(ref dummyOrder);

            // Single foreground WSL execution with WaitForExit.
            var allCommandsList = new System.Text.StringBuilder();
            bool first = true;

            var preamble = Wsl.GetEnvPreamble(EngineContext);
            foreach (var cmd in preamble) {
                // Joining with && makes the shell stop at the first command that fails, so later
                // extraction steps do not run on a broken result.
                if (!first) allCommandsList.Append(" && ");
                allCommandsList.Append(cmd);
                first = false;
            }

            foreach (var step in terrainSteps) {
                foreach (var cmd in step.Commands) {
                    if (!first) allCommandsList.Append(" && ");
                    allCommandsList.Append(cmd);
                    first = false;
                }
            }

            string linuxCmd = allCommandsList.ToString();
            message += $"{DateTime.Now:HH:mm:ss}  Launching WSL with command: {linuxCmd}\n";

            var psi = new ProcessStartInfo
            {
                FileName = wslPath,
                UseShellExecute = false,
                CreateNoWindow = false
            };
            psi.ArgumentList.Add("-d");
            psi.ArgumentList.Add("Ubuntu-20.04");
            psi.ArgumentList.Add("--");
            psi.ArgumentList.Add("bash");
            // Using -lc starts a login shell, so the distribution's profile is loaded before the
            // joined command runs.
            psi.ArgumentList.Add("-lc");
            psi.ArgumentList.Add(linuxCmd);
            using var wslProcess = Process.Start(psi);

            // Blocks until WSL exits, so the extracted surface is finalised only after the command
            // chain has ended.
            wslProcess?.WaitForExit();

            // Called after every extraction run, with the same surface and region names that the
            // command list produces.
            FinalizeTerrainExtraction("terrain.obj", "terrain");
            return message;
        }


        #endregion
    }
}
