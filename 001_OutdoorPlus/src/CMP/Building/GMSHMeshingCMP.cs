/*
 * Meshes a list of Breps into one Grasshopper mesh by running the external gmsh executable on a
 * temporary STEP file. Solve copies and tidies each Brep, converts the size limits to millimetres,
 * and exports the copies through a scripted Rhino command. It then launches gmsh with a 2D
 * surface-meshing command line, streaming its output into a text log while polling for the ESC
 * key. ExportToStep briefly adds the copies to the active document and removes them again, and
 * LoadStlManually reads the binary or ASCII STL back, drops faces lying flat on Z=0 and rebuilds
 * normals. The mesh is scaled back to model units, and a finally block deletes the per-run temp
 * folder and resets the Run toggle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;
using Rhino.FileIO;
using System.Linq;

namespace OutdoorPlus.CMP.Building
{
    public class GMSHMeshingCMP : GUI.GH_BeautifulComponent
    {
        public GMSHMeshingCMP() : base("Gmsh Mesh", "GMSH", "Creates a STL mesh from geometry using the gmsh application. Useful to create healthy mesh topologies for building elements.", "Eddy3D", "01 | Outdoor · Setup") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Solve reads inputs by index (0 Breps, 1 Max, 2 Min, 3 Run), so reordering these
            // registrations means changing those indices too.
            pManager.AddBrepParameter("Brep", "B", "Brep geometry to mesh", GH_ParamAccess.list);
            // Sizes are entered in model units and converted to millimetres before reaching gmsh;
            // with the defaults and a model in metres, gmsh receives 1000 and 500.
            pManager.AddNumberParameter("Max Size", "Max", "Maximum element size. Default value: 1.0.", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Min Size", "Min", "Minimum element size. Default value: 0.5.", GH_ParamAccess.item, 0.5);
            // Run starts off; the finally block in Solve calls ResetToggle on it after each
            // meshing attempt.
            pManager.AddParameter(new GUI.GH_ToggleParam("Run", "Run", "Run the gmsh process", this, false));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output 0 only receives a mesh on success. Output 1 receives the log on each path
            // through the meshing code, or the "Set Run to True" hint when the toggle is off.
            pManager.AddMeshParameter("Mesh", "M", "The resulting STL mesh", GH_ParamAccess.item);
            pManager.AddTextParameter("Logs", "L", "Execution logs from gmsh", GH_ParamAccess.item);
        }

        protected override void Solve(IGH_DataAccess DA)
        {
            // The locals start at the same defaults as the registered inputs; GetData leaves them
            // unchanged when nothing is supplied.
            var breps = new List<Brep>();
            double maxSize = 1.0;
            double minSize = 0.5;
            bool run = false;

            // A failed list read stops here with no output at all. An empty list with Run on also
            // returns silently, while Run off only posts the hint to the log output.
            if (!DA.GetDataList(0, breps)) return;
            DA.GetData(1, ref maxSize);
            DA.GetData(2, ref minSize);
            DA.GetData(3, ref run);

            if (breps.Count == 0 || !run)
            {
                if (!run) DA.SetData(1, "Set Run to True");
                return;
            }

            // 1. Setup paths
            // Use a unique temp directory for this run
            string tempDir = Path.Combine(Path.GetTempPath(), "gmsh_" + Guid.NewGuid().ToString());
            // Both the STEP input and the STL output live in this folder, which the finally block
            // deletes recursively, so any new file must stay inside tempDir.
            Directory.CreateDirectory(tempDir);
            
            string pathInStep = Path.Combine(tempDir, "input.step");
            string pathOutStl = Path.Combine(tempDir, "output.stl");
            var logOutput = new System.Text.StringBuilder();

            try
            {
                // Kill any lingering Gmsh instances from previous runs
                GmshManager.KillAllGmsh();

                string gmshExe;
                try
                {
                    // GetGmshPath reports progress through this callback, which puts the text on
                    // the component message and redraws the canvas so it shows during the call. If
                    // it throws, the message becomes a runtime error and the method returns, with
                    // the finally block still running.
                    gmshExe = GmshManager.GetGmshPath(status =>
                    {
                        Message = status;
                        Grasshopper.Instances.ActiveCanvas?.Invalidate();
                    });
                }
                catch (Exception ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                    return;
                }

                // Log start
                logOutput.AppendLine("========================================");
                logOutput.AppendLine("       GMSH MESHING COMPONENT");
                logOutput.AppendLine("========================================");
                logOutput.AppendLine("");
                logOutput.AppendLine($"Timestamp: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                logOutput.AppendLine($"GMSH Exe: {gmshExe}");
                logOutput.AppendLine($"Temp Folder: {tempDir}");
                logOutput.AppendLine("");

                // 1. Handle Unit Scaling
                // The STEP file is read in millimeters, so the sizing parameters are converted
                // to MM and the resulting mesh is scaled back to the model units.

                double scaleToMm = 1.0;
                double scaleToModel = 1.0;
                // When no document is active both factors stay at 1.0, so sizes and the mesh pass
                // through unscaled.
                var doc = RhinoDoc.ActiveDoc;

                if (doc != null)
                {
                    // Get scale from Rhino document to MM and Back
                    scaleToMm = RhinoMath.UnitScale(doc.ModelUnitSystem, UnitSystem.Millimeters);
                    // The two factors are reciprocal: for a model in centimetres scaleToMm is 10
                    // and scaleToModel is 0.1, so a Max of 2.0 becomes 20 mm and the returned mesh
                    // is multiplied by 0.1.
                    scaleToModel = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.ModelUnitSystem);
                    
                    logOutput.AppendLine("UNIT CONVERSION:");
                    logOutput.AppendLine($"  Rhino Document Units: {doc.ModelUnitSystem}");
                    logOutput.AppendLine($"  STEP Export Units: Millimeters (always)");
                    logOutput.AppendLine($"  Scale {doc.ModelUnitSystem} → MM: {scaleToMm}");
                    logOutput.AppendLine($"  Scale MM → {doc.ModelUnitSystem}: {scaleToModel}");
                    logOutput.AppendLine("");
                }

                // Scale sizing parameters to MM
                double effectiveMaxSize = maxSize * scaleToMm;
                double effectiveMinSize = minSize * scaleToMm;

                logOutput.AppendLine("MESH PARAMETERS:");
                logOutput.AppendLine($"  Input MaxSize: {maxSize} {doc.ModelUnitSystem}");
                logOutput.AppendLine($"  Input MinSize: {minSize} {doc.ModelUnitSystem}");
                logOutput.AppendLine($"  Converted MaxSize: {effectiveMaxSize} mm");
                logOutput.AppendLine($"  Converted MinSize: {effectiveMinSize} mm");
                logOutput.AppendLine("  Algorithm: Frontal-Delaunay (6)");
                logOutput.AppendLine("");

                // 2. Prepare Geometry
                logOutput.AppendLine("GEOMETRY PROCESSING:");
                logOutput.AppendLine($"  Input Breps: {breps.Count}");
                
                var safeBreps = new List<Brep>();
                foreach (var b in breps)
                {
                    if (b == null) continue;
                    // The copy is what gets split, merged and exported, so the caller's Brep
                    // objects are left untouched; null entries are skipped and not counted.
                    var dup = b.DuplicateBrep();
                    
                    // Split kinky faces at creases (1 degree angle tolerance).
                    dup.Faces.SplitKinkyFaces(RhinoMath.ToRadians(1.0), true);
                    
                    // Merge coplanar faces to remove internal seams.
                    dup.MergeCoplanarFaces(doc.ModelAbsoluteTolerance);
                    
                    dup.Standardize();
                    
                    // Clean up
                    dup.Compact();

                    safeBreps.Add(dup);
                    logOutput.AppendLine($"  - Brep: {dup.Faces.Count} faces, {dup.Edges.Count} edges");
                }
                logOutput.AppendLine("");

                // Export using Rhino
                logOutput.AppendLine("STEP EXPORT:");
                // A false result means no active document, no Brep to add, or the scripted export
                // reporting failure; in each case the partial log is still returned on output 1.
                if (!ExportToStep(safeBreps, pathInStep))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to export STEP file");
                    logOutput.AppendLine("  ERROR: Export failed");
                    DA.SetData(1, logOutput.ToString());
                    return;
                }

                // Get file size for diagnostics
                var stepInfo = new FileInfo(pathInStep);
                logOutput.AppendLine($"  File: {pathInStep}");
                logOutput.AppendLine($"  Size: {stepInfo.Length:N0} bytes");
                logOutput.AppendLine("");

                // 3. Run Gmsh
                Message = "Meshing...";
                logOutput.AppendLine("========================================");
                logOutput.AppendLine("       GMSH EXECUTION LOG");
                logOutput.AppendLine("========================================");
                logOutput.AppendLine("");
                
                var psi = new ProcessStartInfo();
                psi.FileName = gmshExe;
                // ArgumentList passes each entry as a separate argument with quoting handled by
                // .NET, so temp paths containing spaces reach gmsh intact.
                psi.ArgumentList.Add(pathInStep);
                psi.ArgumentList.Add("-2"); // 2D mesh
                psi.ArgumentList.Add("-format"); psi.ArgumentList.Add("stl");
                psi.ArgumentList.Add("-o"); psi.ArgumentList.Add(pathOutStl);
                
                // Mesh algorithm: Frontal-Delaunay (6)
                psi.ArgumentList.Add("-setnumber"); psi.ArgumentList.Add("Mesh.Algorithm"); psi.ArgumentList.Add("6");
                // Mesh sizing (converted to MM for STEP compatibility)
                psi.ArgumentList.Add("-setnumber"); psi.ArgumentList.Add("Mesh.CharacteristicLengthMax"); 
                // Invariant culture keeps a dot as the decimal separator, giving 0.5 rather than
                // "0,5" under a comma locale, so gmsh reads the number correctly.
                psi.ArgumentList.Add(effectiveMaxSize.ToString(System.Globalization.CultureInfo.InvariantCulture));
                psi.ArgumentList.Add("-setnumber"); psi.ArgumentList.Add("Mesh.CharacteristicLengthMin"); 
                psi.ArgumentList.Add(effectiveMinSize.ToString(System.Globalization.CultureInfo.InvariantCulture));
                
                // Each -setnumber pair assigns a gmsh option by name. The random factor is fixed,
                // and -v 5 raises verbosity so the detailed output ends up in the log.
                psi.ArgumentList.Add("-setnumber"); psi.ArgumentList.Add("Mesh.RandomFactor"); psi.ArgumentList.Add("1.0e-7");
                psi.ArgumentList.Add("-v"); psi.ArgumentList.Add("5");

                psi.CreateNoWindow = true;
                // UseShellExecute must be false for output redirection and for the
                // EnvironmentVariables entries below to reach the child process.
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                psi.RedirectStandardError = true;
                psi.WorkingDirectory = tempDir;
                
                // Environment variables for stability
                psi.EnvironmentVariables["LC_ALL"] = "C";
                // OMP_NUM_THREADS=1 limits OpenMP in gmsh to a single thread, and LC_ALL=C fixes
                // the child's locale.
                psi.EnvironmentVariables["OMP_NUM_THREADS"] = "1";
                
                // Set library path so Gmsh can find bundled dylibs
                string gmshAssetDir = Path.GetDirectoryName(gmshExe);
                psi.EnvironmentVariables["DYLD_LIBRARY_PATH"] = gmshAssetDir;
                
                logOutput.AppendLine($"Command: {gmshExe}");
                logOutput.AppendLine($"Arguments: {string.Join(" ", psi.ArgumentList)}");
                logOutput.AppendLine("");
                logOutput.AppendLine("--- GMSH Output ---");
                logOutput.AppendLine("");

                // Capture gmsh output in real-time
                using var proc = new Process();
                proc.StartInfo = psi;
                
                // The output and error handlers run on thread-pool threads and can fire
                // concurrently, and StringBuilder is not thread-safe, so both append under this
                // one shared lock.
                var lockObj = new object();
                proc.OutputDataReceived += (s, e) =>
                {
                    if (e.Data != null)
                    {
                        lock (lockObj)
                        {
                            logOutput.AppendLine(e.Data);
                        }
                    }
                };
                proc.ErrorDataReceived += (s, e) =>
                {
                    if (e.Data != null)
                    {
                        lock (lockObj)
                        {
                            logOutput.AppendLine($"[ERROR] {e.Data}");
                        }
                    }
                };

                var sw = Stopwatch.StartNew();
                // The handlers are attached before Start, and the asynchronous reads begin right
                // after it, so the handlers receive every output line.
                proc.Start();
                proc.BeginOutputReadLine();
                proc.BeginErrorReadLine();

                // Wait with ESC cancellation support
                while (!proc.WaitForExit(100))
                {
                    if (Grasshopper.Kernel.GH_Document.IsEscapeKeyDown())
                    {
                        // Errors from Kill, such as the process having already exited, are ignored
                        // so the cancellation path still writes its log.
                        try { proc.Kill(); } catch { }
                        // Waits until the output handlers have delivered their last lines, so none
                        // appends while the log below is written.
                        proc.WaitForExit();
                        sw.Stop();
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Meshing cancelled by user (ESC).");
                        Message = "Canceled";
                        logOutput.AppendLine("");
                        logOutput.AppendLine("========================================");
                        logOutput.AppendLine($"CANCELLED BY USER (ESC) after {sw.Elapsed.TotalSeconds:F2}s");
                        logOutput.AppendLine("========================================");
                        DA.SetData(1, logOutput.ToString());
                        return;
                    }
                }
                // The untimed wait returns once the output handlers have delivered their last
                // lines, so none appends while the log below is written.
                proc.WaitForExit();
                sw.Stop();
                
                logOutput.AppendLine("");
                logOutput.AppendLine("--- End GMSH Output ---");
                logOutput.AppendLine("");

                // 4. Load Result & Scale Back
                if (File.Exists(pathOutStl))
                {
                    var outInfo = new FileInfo(pathOutStl);
                    logOutput.AppendLine("STL OUTPUT:");
                    logOutput.AppendLine($"  File: {pathOutStl}");
                    logOutput.AppendLine($"  Size: {outInfo.Length:N0} bytes");
                    logOutput.AppendLine("");
                    
                    // A null return means the file was shorter than the 84-byte binary header; an
                    // STL with no triangles yields an empty mesh instead.
                    var resultMesh = LoadStlManually(pathOutStl);
                    if (resultMesh != null)
                    {
                        // Scale mesh back to original Rhino model units
                        var xform = Transform.Scale(Point3d.Origin, scaleToModel);
                        resultMesh.Transform(xform);
                        
                        logOutput.AppendLine($"RESULT MESH:");
                        logOutput.AppendLine($"  Vertices: {resultMesh.Vertices.Count:N0}");
                        logOutput.AppendLine($"  Faces: {resultMesh.Faces.Count:N0}");
                        logOutput.AppendLine($"  Scaled to {doc.ModelUnitSystem} units");
                        logOutput.AppendLine("");
                        logOutput.AppendLine("========================================");
                        logOutput.AppendLine($"SUCCESS - Completed in {sw.Elapsed.TotalSeconds:F2}s");
                        logOutput.AppendLine("========================================");
                        
                        DA.SetData(0, resultMesh);
                        DA.SetData(1, logOutput.ToString());
                        Message = "Done";
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid STL.");
                        logOutput.AppendLine("ERROR: Could not parse STL file");
                        DA.SetData(1, logOutput.ToString());
                    }
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No Output (Process finished but no file).");
                    logOutput.AppendLine("");
                    logOutput.AppendLine("========================================");
                    logOutput.AppendLine("ERROR: No output file generated");
                    logOutput.AppendLine("========================================");
                    DA.SetData(1, logOutput.ToString());
                }
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                logOutput.AppendLine("");
                logOutput.AppendLine("========================================");
                logOutput.AppendLine("EXCEPTION:");
                logOutput.AppendLine($"  {ex.Message}");
                logOutput.AppendLine($"  {ex.StackTrace}");
                logOutput.AppendLine("========================================");
                DA.SetData(1, logOutput.ToString());
            }
            finally
            {
                // Deletion failures, such as a file still being locked, are swallowed so cleanup
                // never replaces the result or exception already reported.
                try { if (Directory.Exists(tempDir)) Directory.Delete(tempDir, true); } catch { }
                // Always clean up Gmsh processes after meshing completes (success or failure)
                GmshManager.KillAllGmsh();
                // Runs on every exit from the try block, including the early returns for a missing
                // gmsh path, a failed export or ESC.
                ResetToggle("Run");
            }
        }

        /// <summary>
        /// Writes the Breps to a STEP file by temporarily adding them to the active document,
        /// selecting only them and running the scripted Export command. Returns false when there is
        /// no document or no Brep was added, and otherwise returns the RunScript result.
        /// </summary>
        private bool ExportToStep(List<Brep> breps, string path)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return false;

            var guids = new List<Guid>();
            try
            {
                // Add temp objects to the document for export
                foreach (var b in breps)
                {
                    if (b != null) guids.Add(doc.Objects.AddBrep(b));
                }
                
                if (guids.Count == 0) return false;

                // Select ONLY our temp objects for export
                doc.Objects.UnselectAll();
                doc.Objects.Select(guids);

                // Run command
                // _-Export "{path}" (Headless-friendly: no dialogs)
                string cmd = $"_-Export \"{path}\" _Schema _AP214AutomotiveDesign _Enter _Enter";
                return RhinoApp.RunScript(cmd, false);
            }
            finally
            {
                // Cleanup
                foreach (var g in guids) doc.Objects.Delete(g, true);
            }
        }        
        /// <summary>
        /// Parses an STL into a triangle mesh without welding, so each triangle gets its own three
        /// vertices and n faces start with 3n vertices. It detects binary versus ASCII from the
        /// file size, then removes faces lying in the Z=0 plane.
        /// </summary>
        private Mesh LoadStlManually(string pathSTL)
        {
            if (!File.Exists(pathSTL)) return null;
            var mesh = new Mesh();
            
            using (var fs = new FileStream(pathSTL, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // 84 bytes is the 80-byte header plus the 4-byte triangle count, the smallest
                // possible binary STL.
                if (fs.Length < 84)
                    return null; // File too small to be valid STL

                // Check if it's Binary STL by comparing file size with header count
                bool isBinary = false;
                // leaveOpen keeps fs usable for the second reader; disposing this reader without
                // it would close the stream.
                using (var br = new BinaryReader(fs, Encoding.ASCII, leaveOpen: true))
                {
                    br.BaseStream.Seek(80, SeekOrigin.Begin);
                    uint count = br.ReadUInt32();
                    // Each binary record is 50 bytes (12 normal, 36 coordinates, 2 attribute), so
                    // a file with 2 triangles must be exactly 184 bytes. The long cast keeps the
                    // product from overflowing for large counts, and any other size is treated as
                    // ASCII.
                    long expected = 84 + ((long)count * 50);
                    if (fs.Length == expected) isBinary = true;
                    br.BaseStream.Seek(0, SeekOrigin.Begin);
                }

                if (isBinary)
                {
                    using (var br = new BinaryReader(fs))
                    {
                        br.ReadBytes(80);
                        uint count = br.ReadUInt32();
                        for (int i = 0; i < count; i++) {
                            // The stored facet normal is skipped because normals are recomputed
                            // from the vertices at the end.
                            br.ReadBytes(12);
                            var v1 = new Point3f(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                            var v2 = new Point3f(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                            var v3 = new Point3f(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                            mesh.Faces.AddFace(mesh.Vertices.Add(v1), mesh.Vertices.Add(v2), mesh.Vertices.Add(v3));
                            // The attribute byte count is read only to advance to the next record.
                            br.ReadUInt16();
                        }
                    }
                }
                else
                {
                    fs.Seek(0, SeekOrigin.Begin);
                    using (var sr = new StreamReader(fs))
                    {
                        string? line;
                        var pts = new Point3f[3];
                        int idx = 0;
                        while ((line = sr.ReadLine()) != null)
                        {
                            string t = line.Trim();
                            // Only vertex lines are used; facet, loop and endsolid lines are
                            // ignored, and every three parsed vertices close one triangle.
                            if (t.StartsWith("vertex", StringComparison.OrdinalIgnoreCase))
                            {
                                 var parts = t.Split(new[]{' ', '\t'}, StringSplitOptions.RemoveEmptyEntries);
                                 // A vertex line that fails to parse is skipped without advancing
                                 // idx, and one or two vertices left over at the end of the file
                                 // form no face.
                                 if (parts.Length >= 4
                                     && float.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float x)
                                     && float.TryParse(parts[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float y)
                                     && float.TryParse(parts[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float z))
                                 {
                                     pts[idx++] = new Point3f(x, y, z);
                                     if (idx == 3)
                                     {
                                         mesh.Faces.AddFace(mesh.Vertices.Add(pts[0]), mesh.Vertices.Add(pts[1]), mesh.Vertices.Add(pts[2]));
                                         idx = 0;
                                     }
                                 }
                            }
                        }
                    }
                }
            }
            
            // --- Post-Process: Remove faces lying in the plane Z=0 ---

            // The STL is in millimetres, so the model tolerance is converted to millimetres.
            double tolerance = RhinoDoc.ActiveDoc != null ? RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * RhinoMath.UnitScale(RhinoDoc.ActiveDoc.ModelUnitSystem, UnitSystem.Millimeters) : 0.001;
            var facesToDelete = new List<int>();
            
            for (int i = 0; i < mesh.Faces.Count; i++) 
            {
                var f = mesh.Faces[i];
                var v1 = mesh.Vertices[f.A];
                var v2 = mesh.Vertices[f.B];
                var v3 = mesh.Vertices[f.C];
                
                // A face is removed only when every corner lies strictly within the tolerance of
                // Z=0; a triangle touching that plane with one corner is kept.
                bool v1Zero = Math.Abs(v1.Z) < tolerance;
                bool v2Zero = Math.Abs(v2.Z) < tolerance;
                bool v3Zero = Math.Abs(v3.Z) < tolerance;
                
                if (f.IsQuad)
                {
                    var v4 = mesh.Vertices[f.D];
                    bool v4Zero = Math.Abs(v4.Z) < tolerance;
                    
                    if (v1Zero && v2Zero && v3Zero && v4Zero)
                        facesToDelete.Add(i);
                }
                else
                {
                    if (v1Zero && v2Zero && v3Zero)
                        facesToDelete.Add(i);
                }
            }
            
            if (facesToDelete.Count > 0)
            {
                mesh.Faces.DeleteFaces(facesToDelete);
                // Deleting faces leaves their vertices behind, and CullUnused removes those that
                // no face references anymore.
                mesh.Vertices.CullUnused();
            }
            
            // Normals are rebuilt here because binary facet normals were skipped and ASCII normal
            // lines were never read.
            mesh.Normals.ComputeNormals();
            mesh.Compact();
            
            return mesh;
        }

        protected override System.Drawing.Bitmap Icon => OutdoorPlus.Properties.Resources.gmsh.FromResource();

        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        /// <summary>
        /// Grasshopper identifies the component in saved definitions by this GUID, so changing it
        /// stops existing files from finding it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("C101F842-EE70-4A21-A31F-01A06A675906");
    }
}
