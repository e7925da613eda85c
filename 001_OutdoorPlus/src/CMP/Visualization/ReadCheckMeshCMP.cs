/*
 * Reads the set files that checkMesh writes in a region's sets folder and turns each into
 * geometry: face and cell sets become sub-meshes, and point sets become point lists. No outputs
 * exist at first. On the first solve that finds the sets folder, SetupOutputs adds one output per
 * recognised set file, named after it, and schedules another solve. Later solves go through the
 * outputs by name, read each file's indices and fill that output. SetupOutputs and SolveInstance
 * share the outputsInitialized flag and the three name sets.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OutdoorPlus.CMP.Visualization;
using OutdoorPlus.Properties;
using System.Drawing;
using Grasshopper.Kernel.Parameters;

namespace OutdoorPlus.CMP.Visualization
{
    public class ReadCheckMeshCMP : GH_Component
    {
        /// <summary>
        /// This flag is set true only after outputs have been registered, and nothing here clears
        /// it. Outputs are therefore built once per component instance.
        /// </summary>
        private bool outputsInitialized = false;

        /// <summary>
        /// Holds the names of the outputs SetupOutputs has added.
        /// </summary>
        private readonly HashSet<string> existingOutputParams = new HashSet<string>();

        /// <summary>
        /// Each name is both a set file name without extension and the name of an output.
        /// Membership in this set means the file's indices are mesh face indices.
        /// </summary>
        private readonly HashSet<string> facesFields = new HashSet<string>()
        {
            "concaveFaces",
            "edgeFaces",
            "layerFaces",
            "lowQualityTetFaces",
            "warpedFaces",
            "wrongFaces",
            "wrongOrientedFaces",
            "lowWeightFaces",
            "skewFaces",
            "nonOrthoFaces"
        };

        /// <summary>
        /// Entries here are cell indices. Each cell is expanded into its faces through the mesh's
        /// cell-to-face map.
        /// </summary>
        private readonly HashSet<string> cellsFields = new HashSet<string>()
        {
            "addedCells",
            "concaveCells",
            "twoInternalFacesCells",
            "undeterminedCells",
            "highAspectRatioCells"
        };

        /// <summary>
        /// Entries here are vertex indices, which are output as points.
        /// </summary>
        private readonly HashSet<string> pointsFields = new HashSet<string>()
        {
            "nearPoints",
            "nonManifoldPoints"
        };

        public ReadCheckMeshCMP()
          : base("Read checkMesh",
            "ReadCM",
            "Read and visualize sets produced by checkMesh.\n" +
                    "OutdoorPlus", "Eddy3D", "14 | Post")
        {
        }

        public override Guid ComponentGuid
        {
            // The GUID must stay fixed so that saved definitions reload this component.
            get { return new Guid("C47C8B79-4056-4858-9EAB-3424C9D8674A"); }
        }

      protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(Resources.readcheckmesh);
      public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Case", "Case", "UMF case containing checkMesh set files.", GH_ParamAccess.item);

            // The mesh data supplies the current region, the sets path, the geometry and the
            // vertices used below.
            pManager.AddGenericParameter("Mesh Data", "Mesh", "UMF mesh data used to extract faces and points.", GH_ParamAccess.item);
        }

        /// <summary>
        /// No outputs are registered here. SetupOutputs adds them at runtime from the set files it
        /// finds.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        /// <summary>
        /// Only file names found in one of the three sets become outputs. For example, a folder
        /// with skewFaces, nearPoints and foo gives a mesh output skewFaces and a point output
        /// nearPoints, and foo is ignored.
        /// </summary>
        private void SetupOutputs(string setsPath)
        {
            // Run once only
            if (outputsInitialized)
                return;

            // Get all the current output (and potential new output) parameters
            HashSet<string> allCurrentParams = new HashSet<string>(facesFields.Union(cellsFields).Union(pointsFields));

            // Find the corresponding output parameters
            var validFiles = new HashSet<string>(Directory.GetFiles(setsPath).Select(filePath => Path.GetFileNameWithoutExtension(filePath)).Where(allCurrentParams.Contains));
            // With no matching files the flag stays false, so every later solve calls this method
            // again until matching files appear.
            if (validFiles.Count == 0)
                return;

            //Register the output parameters
            RecordUndoEvent("Initializing Output Params");

            // iterate through each fields
            foreach (var file in validFiles)
            {
                IGH_Param outputParam;
                // Face and cell sets both produce meshes. validFiles holds only names from the
                // three sets, so anything else here is a point set.
                if (facesFields.Contains(file) || cellsFields.Contains(file))
                {
                    outputParam = new Param_Mesh
                    {
                        Name = file,
                        NickName = file,
                        Description = $"checkMesh mesh set: {file}"
                    };
                }
                else
                {
                    outputParam = new Param_Point
                    {
                        Name = file,
                        NickName = file,
                        Description = $"checkMesh point set: {file}"
                    };
                }
                // Outputs are numbered in the order they are registered, and SolveInstance pairs
                // each index with the output's Name.
                Params.RegisterOutputParam(outputParam);
                existingOutputParams.Add(file);
            }

            // Notify Grasshopper of the changes
            Params.OnParametersChanged();
            // The flag is set before the scheduled solve runs, so that solve fills the outputs
            // instead of registering them again.
            outputsInitialized = true;
            // A component can't expire itself while it solves: the solution that fills the new
            // outputs is scheduled after this one.
            OnPingDocument()?.ScheduleSolution(1, _ => ExpireSolution(false));
        }

        /// <summary>
        /// Builds a new mesh from the listed faces of MeshGeometry and adds each shared vertex only
        /// once. For example, triangle (10,11,12) and quad (11,12,13,14) give five vertices, with
        /// faces (0,1,2) and (1,2,3,4).
        /// </summary>
        private Mesh ProcessFacesField(List<int> indices, UMFMesh mesh)
        {
            Mesh subMesh = new Mesh();

            // Map from original vertex index to new index in subMesh
            Dictionary<int, int> vertexMap = new Dictionary<int, int>();

            foreach (int i in indices)
            {
                // Indices at or past the face count are skipped. A repeated index adds the same
                // face again.
                if (i < mesh.MeshGeometry.Faces.Count)
                {
                    MeshFace face = mesh.MeshGeometry.Faces[i];

                    // Prepare an array to hold new vertex indices for this face
                    int[] newFaceIndices = new int[face.IsTriangle ? 3 : 4];

                    for (int j = 0; j < (face.IsTriangle ? 3 : 4); j++)
                    {
                        int originalVertexIndex = face[j];

                        // Only add the vertex if it hasn’t been added yet
                        if (!vertexMap.TryGetValue(originalVertexIndex, out int newVertexIndex))
                        {
                            Point3f vertex = mesh.MeshGeometry.Vertices[originalVertexIndex];
                            // Vertices.Add returns the new vertex's index, which the map stores
                            // for any later face that shares the vertex.
                            newVertexIndex = subMesh.Vertices.Add(vertex);
                            vertexMap[originalVertexIndex] = newVertexIndex;
                        }

                        newFaceIndices[j] = newVertexIndex;
                    }

                    // Add the face using the remapped vertex indices
                    if (face.IsTriangle)
                    {
                        subMesh.Faces.AddFace(newFaceIndices[0], newFaceIndices[1], newFaceIndices[2]);
                    }
                    else
                    {
                        subMesh.Faces.AddFace(newFaceIndices[0], newFaceIndices[1], newFaceIndices[2], newFaceIndices[3]);
                    }
                }
            }

            // Compact removes unreferenced items and shrinks the mesh arrays to their needed size.
            subMesh.Compact();

            return subMesh;
        }

        /// <summary>
        /// Turns the cell-to-face map into a tree with one branch {cell} per key, holding that
        /// cell's face indices.
        /// </summary>
        private static DataTree<GH_Integer> BuildCellFacesTree(UMFMesh mesh)
        {
            var cellsTree = new DataTree<GH_Integer>();
            foreach (var kvp in mesh.CellIndices)
            {
                var path = new GH_Path(kvp.Key);
                var items = new List<GH_Integer>(kvp.Value.Count);
                foreach (int value in kvp.Value)
                    items.Add(new GH_Integer(value));
                cellsTree.AddRange(items, path);
            }
            return cellsTree;
        }

        /// <summary>
        /// Gathers the faces of every listed cell, drops duplicates and builds one mesh from them.
        /// </summary>
        private Mesh ProcessCellsField(List<int> cellIndices, UMFMesh mesh)
        {
            List<int> faceIndices = new List<int>();
            foreach (var item in cellIndices)
            {
                // Cells missing from the map add no faces.
                if (mesh.CellIndices.TryGetValue(item, out var faces))
                    faceIndices.AddRange(faces);
            }

            // A face shared by two listed cells is kept once. For example, cells with faces
            // {3,4,5} and {5,6} give 3, 4, 5, 6.
            faceIndices = faceIndices.Distinct().ToList();

            return ProcessFacesField(faceIndices, mesh);
        }

        /// <summary>
        /// Indices at or past the vertex count are skipped. Duplicate indices give duplicate
        /// points.
        /// </summary>
        private List<Point3d> ProcessPointsField(List<int> indices, UMFMesh mesh)
        {
            List<Point3d> points = new List<Point3d>();
            foreach (int i in indices)
            {
                if (i < mesh.Vertices.Count)
                {
                    points.Add(mesh.Vertices[i]);
                }
            }

            return points;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            OutdoorPlusCase ouCase = null;
            UMFMesh mesh = null;

            // Both inputs must be present. The case is only checked here, and region, paths and
            // geometry all come from the mesh data.
            if (!DA.GetData(0, ref ouCase))
                return;

            if (!DA.GetData(1, ref mesh))
                return;

            if (mesh == null)
                return;

            // The region comes from the mesh data, so the sets folder always matches the mesh
            // being shown.
            string regionName = mesh.CurrentRegion;

            var setsPath = mesh.GetSetsPath(regionName);
            if (!Directory.Exists(setsPath))
                return;

            // The first solve that finds the folder only registers outputs and returns without
            // setting data. The solve scheduled by SetupOutputs then fills them.
            if (!outputsInitialized)
            {
                SetupOutputs(setsPath);
                return;
            }

            for (int i = 0; i < Params.Output.Count; i++)
            {
                string fieldName = Params.Output[i].Name;
                // The path is the output name with no extension, the same bare name SetupOutputs
                // matched.
                string filePath = Path.Combine(setsPath, fieldName);
                if (File.Exists(filePath))
                {
                    // The file's indices are read as plain integers. How each one is used depends
                    // on which name set the output belongs to.
                    List<int> indices = UMFMesh.ReadValuesBetweenParentheses(filePath);
                    if (facesFields.Contains(fieldName))
                    {
                        Mesh subMesh = ProcessFacesField(indices, mesh);
                        DA.SetData(i, subMesh);
                    }
                    else if (cellsFields.Contains(fieldName))
                    {
                        // The cell-face map is read once, when the first cell output needs it.
                        if (mesh.CellIndices.Count == 0) mesh.LoadCellsData(regionName, int.MaxValue, 0);
                        Mesh cellMesh = ProcessCellsField(indices, mesh);
                        DA.SetData(i, cellMesh);
                    }
                    else if (pointsFields.Contains(fieldName))
                    {
                        List<Point3d> points = ProcessPointsField(indices, mesh);
                        // Point sets fill a list output, while face and cell sets fill a single
                        // mesh.
                        DA.SetDataList(i, points);
                    }
                }
            }
        }
    }
}
