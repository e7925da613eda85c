/*
 * Finds the face indices reported in a case's prepareLog.txt and shows those faces of a supplied
 * Rhino mesh. ReadFaceWarningIndices opens the log under CaseDir and passes its lines to
 * ParseFaceWarningIndices. That method takes the integer after each "No base point for face" text.
 * ExtractMeshFacesByIndices then copies those faces into a new mesh. A missing log or a read error
 * gives an error message and an empty index list, which still yields an empty mesh and an empty
 * list.
 */
using Grasshopper;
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
    public class ReadTetWarningsCMP : GH_Component
    {
        /// <summary>
        /// The text is matched case-sensitively and may appear anywhere in a log line.
        /// </summary>
        private const string FaceWarningPrefix = "No base point for face";

        public ReadTetWarningsCMP()
          : base("Face Warnings", "Face Warning",
              "Visualize faces that fail tet decomposition during topoSet.\n" +
              "OutdoorPlus", "Eddy3D", "14 | Post")
        {
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("6F3249F8-8F79-46AA-8939-61340F444EFF"); }
        }

      protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(Resources.facewarning);
      public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Case", "Case", "UMF case containing the prepare log.", GH_ParamAccess.item);
            // The log's face indices are applied to this mesh's face list as they stand.
            pManager.AddMeshParameter("Mesh", "Mesh", "Simulation domain mesh.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Warning Faces", "Faces", "Mesh faces flagged in warning logs.", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Face Indices", "Indices", "Face indices with no base point found for a valid tet decomposition.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            OutdoorPlusCase ouCase = null;
            Mesh mesh = null;

            if (!DA.GetData(0, ref ouCase)) return;
            if (!DA.GetData(1, ref mesh)) return;

            // GetData can succeed yet give null, so both values are checked again here.
            if (ouCase == null || mesh == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Eddy3D Case and Mesh must be provided.");
                return;
            }

            // Read face indices using prepareLog.txt from the case directory
            var faceIndices = ReadFaceWarningIndices(ouCase);

            // Extract Mesh from faces
            Mesh warningFaces = ExtractMeshFacesByIndices(mesh, faceIndices);

            // Output custom warning data
            DA.SetData(0, warningFaces);
            // Indices are output in log order, with duplicates and out-of-range values kept. The
            // mesh holds only the in-range faces.
            DA.SetDataList(1, faceIndices);
        }

        /// <summary>
        /// Returns an empty list, never null, when the log is missing or reading fails.
        /// </summary>
        private List<int> ReadFaceWarningIndices(OutdoorPlusCase ouCase)
        {
            try
            {
                var caseDir = ouCase.CaseDir;
                string logPath = Path.Combine(caseDir, "prepareLog.txt");
                if (!File.Exists(logPath))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Log file not found: {logPath}");
                    return new List<int>();
                }

                // ReadLines reads lazily while the lines are parsed, so I/O errors during parsing
                // are also caught below.
                var lines = File.ReadLines(logPath);
                var indices = ParseFaceWarningIndices(lines);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"Face indices found: {indices.Count}");
                return indices;
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            }

            // Fail gracefully
            return new List<int>();
        }

        /// <summary>
        /// Works on any sequence of lines and uses only the first occurrence of the text in each
        /// line. For example, "No base point for face   42, fc" trims to "42, fc", counts two
        /// digits and adds 42.
        /// </summary>
        internal static List<int> ParseFaceWarningIndices(IEnumerable<string> lines)
        {
            var indices = new List<int>();

            foreach (var line in lines)
            {
                int idx = line.IndexOf(FaceWarningPrefix, StringComparison.Ordinal);
                if (idx < 0)
                    continue;

                // Leading whitespace after the text is skipped. A sign is never accepted, so
                // negative numbers are never read.
                var numberSpan = line.AsSpan(idx + FaceWarningPrefix.Length).TrimStart();
                int digitCount = 0;
                // Only the run of digits right after the text is counted, and parsing stops at the
                // first non-digit character.
                while (digitCount < numberSpan.Length && char.IsDigit(numberSpan[digitCount]))
                    digitCount++;

                // A line with no digits is skipped, and so is a run too long for an int, because
                // TryParse fails on it.
                if (digitCount > 0 && int.TryParse(numberSpan.Slice(0, digitCount), out int number))
                    indices.Add(number);
            }

            return indices;
        }

        /// <summary>
        /// Extracts a mesh from the original mesh using a list of face indices.
        /// </summary>
        private Mesh ExtractMeshFacesByIndices(Mesh inputMesh, List<int> faceIndices)
        {
            // Faces are copied with their original vertex indices. The whole vertex list is then
            // appended to this empty mesh, so those indices point at the same vertices again.
            var extractedMesh = new Mesh();

            foreach (var index in faceIndices)
            {
                // Indices below zero or at or past the face count are skipped, and a repeated
                // index copies the face again.
                if (index >= 0 && index < inputMesh.Faces.Count)
                {
                    extractedMesh.Faces.AddFace(inputMesh.Faces[index]);
                }
            }

            // The mesh needs all the vertices from the original
            extractedMesh.Vertices.AddVertices(inputMesh.Vertices);
            // Compact removes the vertices no copied face uses and renumbers the faces to match.
            extractedMesh.Compact();

            // Compute vertex normals
            extractedMesh.Normals.ComputeNormals();

            return extractedMesh;
        }
    }
}
