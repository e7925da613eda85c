/*
 * Writes chosen faces of a UMFMesh to a Wavefront OBJ file when Write is true, and passes the mesh
 * through with a status message. A given file name is cut down to its bare name, validated, and
 * placed in the mesh's CaseDir. With no name, the file is CaseDir/mesh_export.obj. Only vertices
 * used by the chosen faces are written, renumbered from 1 as OBJ expects. Faces with fewer than
 * three vertices are left out.
 */
using Grasshopper.Kernel;
using MetaFOAM;
using OutdoorPlus.Properties;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace OutdoorPlus.CMP.Visualization
{
    /// <summary>
    /// Create an OBJ file from a UMFMesh.
    /// </summary>
    public class CreateOBJCMP : GH_Component
    {
        public CreateOBJCMP()
          : base("Create OBJ", "OBJ",
              "Export an OBJ mesh from a polyMesh description.\n" +
              "OutdoorPlus", "Eddy3D", "14 | Post")
        {
        }

        public override Guid ComponentGuid
        {
            // The GUID must stay fixed so that saved Grasshopper definitions can find this
            // component again.
            get { return new Guid("B71E003F-DE04-47CA-9F2A-04922BF30532"); }
        }
      protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(Resources.createobj);
      public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // SolveInstance reads the inputs by position (0 mesh, 1 file, 2 faces, 3 write), so
            // this order must not change.
            pManager.AddGenericParameter("Mesh Data", "Data", "Geometric and topological mesh data (UMFMesh).", GH_ParamAccess.item);
            pManager.AddTextParameter("File Name", "File", "Output OBJ file name or path.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Face Indices", "Faces", "Optional face indices to include in the OBJ.", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Write", "Write", "Write the OBJ file when true.", GH_ParamAccess.item, false);

            // File and Faces may be left empty, and Write falls back to its default of false.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Output Info", "Info", "OBJ export result message.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Mesh Data", "Data", "Geometric and topological mesh data.", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            UMFMesh mesh = null;
            string fullPath = string.Empty;
            bool write = false;
            List<int> selectedFaces = new List<int>();

            // The return value is ignored, so an unconnected mesh stays null. With Write on,
            // mesh.CaseDir then throws, and the catch below reports that as an error message.
            DA.GetData(0, ref mesh);
            DA.GetData(1, ref fullPath);
            DA.GetData(3, ref write);
            // The return value chooses below between the listed faces and every face of the mesh.
            bool hasSelectedFaces = DA.GetDataList(2, selectedFaces);

            // This message is kept when Write is false, and no file is touched.
            string resultMessage = "OBJ writing is disabled";
            if (write)
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(fullPath))
                    {
                        // A blank or whitespace-only name falls back to mesh_export.obj inside the
                        // case directory.
                        fullPath = Path.Combine(mesh.CaseDir, "mesh_export.obj");
                    }
                    else
                    {
                        // Ensure the filename is safe and appended with .obj
                        string fileName = Path.GetFileName(fullPath);
                        // Any folder in the input is dropped and a .obj ending is stripped in any
                        // letter case. For example, "C:\out\site.OBJ" becomes "site", which is
                        // validated and written as CaseDir\site.obj.
                        if (fileName.EndsWith(".obj", StringComparison.OrdinalIgnoreCase))
                        {
                            fileName = Path.GetFileNameWithoutExtension(fileName);
                        }
                        try
                        {
                            // A rejected name throws ArgumentException. The component then returns
                            // before any output is set, so both outputs stay empty.
                            Util.ValidateIdentifier(fileName);
                        }
                        catch (ArgumentException ex)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Security Error: {ex.Message}");
                            return;
                        }
                        fullPath = Path.Combine(mesh.CaseDir, fileName + ".obj");
                    }

                    // Ensure the directory exists
                    Directory.CreateDirectory(Path.GetDirectoryName(fullPath));

                    // Determine which faces to include
                    HashSet<int> faceIndicesToUse;
                    if (hasSelectedFaces)
                    {
                        // Duplicate indices collapse here. Indices outside 0 to branch count − 1
                        // never match the loops below, but they still count toward the Faces
                        // number in the message.
                        faceIndicesToUse = new HashSet<int>(selectedFaces);
                    }
                    else
                    {
                        // If no face indices given, include all faces
                        faceIndicesToUse = new HashSet<int>(Enumerable.Range(0, mesh.FaceIndices.Branches.Count));
                    }
                    // This map is filled by the vertex pass and must be complete before the face
                    // pass, which looks up every face vertex in it.
                    var vertexRemap = new Dictionary<int, int>(); // Original vertex index → OBJ index (1-based)
                    int objVertexIndex = 1; // OBJ vertices are 1-based

                    // StreamWriter(path) overwrites any existing file. The using block flushes and
                    // closes it even when an exception leaves the try.
                    using (StreamWriter writer = new StreamWriter(fullPath))
                    {
                        // Collect all vertex indices used by selected faces
                        var usedVertexIndices = new HashSet<int>();
                        // First pass: gather each vertex index used by a chosen face, so unused
                        // vertices are never written.
                        for (int i = 0; i < mesh.FaceIndices.Branches.Count; i++)
                        {
                            if (!faceIndicesToUse.Contains(i))
                                continue;

                            foreach (var item in mesh.FaceIndices.Branches[i])
                            {
                                usedVertexIndices.Add(item.Value);
                            }
                        }

                        // Write only used vertices and build remap
                        foreach (int originalVertexIndex in usedVertexIndices)
                        {
                            // Vertex lines follow the set's order of enumeration, and the map
                            // records that same order. For example, one face [4,7,9] gives v lines
                            // for 4, 7 and 9 numbered 1, 2, 3, and then "f 1 2 3".
                            Point3d pt = mesh.Vertices[originalVertexIndex];
                            // Invariant formatting always writes '.' as the decimal separator,
                            // whatever the machine's culture is.
                            writer.WriteLine(FormattableString.Invariant($"v {pt.X} {pt.Y} {pt.Z}"));
                            vertexRemap[originalVertexIndex] = objVertexIndex++;
                        }

                        // Write only selected faces with remapped vertex indices
                        for (int i = 0; i < mesh.FaceIndices.Branches.Count; i++)
                        {
                            if (!faceIndicesToUse.Contains(i))
                                continue;

                            var face = mesh.FaceIndices.Branches[i];
                            // A face with fewer than three vertices is skipped here, but its
                            // vertices were already written in the first pass.
                            if (face.Count < 3)
                                continue; // Skip degenerate faces

                            // Each lookup succeeds, because the first pass added every vertex of
                            // every chosen face to the map.
                            List<int> remappedFace = face
                                .Select(v => vertexRemap[v.Value])
                                .ToList();

                            writer.WriteLine("f " + string.Join(" ", remappedFace));
                        }

                        // Unique Vertices equals the number of v lines written. Faces is the size
                        // of the chosen set, not the number of f lines.
                        resultMessage = $"OBJ file written. Faces: {faceIndicesToUse.Count}, " +
                                        $"Unique Vertices: {usedVertexIndices.Count}";
                    }
                }
                catch (Exception ex)
                {
                    // Any failure becomes the message: a null mesh, an I/O error, or a vertex
                    // index outside mesh.Vertices.
                    resultMessage = "Error writing OBJ file: " + ex.Message;
                }
            }

            // Both outputs are set whether or not Write was on. Only the name-validation return
            // skips them.
            DA.SetData(0, resultMessage);
            DA.SetData(1, mesh);
        }
    }
}
