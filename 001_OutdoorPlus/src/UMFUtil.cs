/*
 * Static helpers for a Rhino and Grasshopper plugin that parse vectors, merge embedded Grasshopper
 * templates into the active canvas, trim and remesh meshes, build a quad grid on a box's base,
 * read and write STL and OBJ data, read embedded resources, and offer small generic utilities. The
 * methods share no fields, so any can be called on its own and in any order. Many mesh helpers
 * finish by calling Triangulate, which converts quads in place and returns the same instance.
 * Several exporters and converters also convert the caller's mesh to triangles in place, so
 * callers see the change afterwards.
 */
using Grasshopper;
using Grasshopper.Kernel;
using MetaFOAM;
using System;
using Newtonsoft.Json;
using Rhino;
using Rhino.Geometry;
using System.Diagnostics;
using System.IO;
using System.Collections;
using Eto.Forms;

using static MetaFOAM.Util;
using System.Threading.Tasks;
using System.Dynamic;
using Rhino.NodeInCode;
using System.Text;
using Rhino.Render.DataSources;
using MathNet.Numerics.LinearAlgebra;
using System.Data;
using Rhino.Display;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using Rhino.FileIO;
using System.Reflection;
using Rhino.Geometry.Collections;

namespace OutdoorPlus
{
    public static class UMFUtil
    {
        #region vector

        /// <summary>
        /// Wraps TryParseVector and turns its false result into an exception, so callers that
        /// cannot go on without a vector fail at once.
        /// </summary>
        public static Vector3d ParseVector(string stringVec)
        {
            if (TryParseVector(stringVec, out Vector3d vec))return vec;

            throw new Exception("Parsing vector from string failed");
        }

        /// <summary>
        /// Parsing the text is left to MetaFOAM.Util.TryParseVector; this method only packs the
        /// three numbers into a Vector3d.
        /// </summary>
        public static bool TryParseVector(string stringVec, out Vector3d vec)
        {   
            if(MetaFOAM.Util.TryParseVector(stringVec, out double x, out double y, out double z))
            {
                vec = new Vector3d(x, y, z);
                return true;
            }

            // Vector3d.Unset is the out value on failure, so a caller that ignores the return
            // value still gets a recognisable sentinel rather than a zero vector.
            vec = Vector3d.Unset;
            return false;
        }

        /// <summary>
        /// Loads a .gh template embedded in this assembly and merges all of its objects into the
        /// document on the active Grasshopper canvas, so Instances.ActiveCanvas must exist when
        /// this is called.
        /// </summary>
        public static void AddGHTemplate(string templateName)
        {
            ValidatePath(templateName);

            // Manifest resource names are the default namespace plus folder plus file name, joined
            // by dots, so a template must sit in the Templates folder under this exact name.
            string resourceName = "OutdoorPlus.Templates." + templateName;

            Assembly assembly = Assembly.GetExecutingAssembly();

            byte[] fileBytes = null;

            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException($"Resource {resourceName} not found.");
                }

                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    fileBytes = ms.ToArray();
                }
            }

            // GH_DocumentIO.Open reads from a path, so the resource bytes are first written to a
            // temp file named after the template; any existing file there is removed first.
            string tempFilePath = Path.Combine(Path.GetTempPath(), templateName);

            if (File.Exists(tempFilePath))
            {
                File.Delete(tempFilePath);
            }

            File.WriteAllBytes(tempFilePath, fileBytes);

            GH_DocumentIO docIO = new GH_DocumentIO();

            if(!docIO.Open(tempFilePath))
            {
                MessageBox.Show("Failed to open the template document. Please check if the file is valid and accessible.", "Template Load Error", MessageBoxButtons.OK, MessageBoxType.Error);
                return;
            }

            GH_Document loadedDocument = docIO.Document;

            // Selecting everything before the merge leaves only the merged objects selected in the
            // target, since the target is deselected just below.
            loadedDocument.SelectAll();
            // Fresh ids keep the merged objects from colliding with objects already in the active
            // document, for example when the same template is added twice.
            loadedDocument.MutateAllIds();

            GH_Document currentDocument = Instances.ActiveCanvas.Document;
           
            currentDocument.DeselectAll();
            currentDocument.MergeDocument(loadedDocument);

            // The temp copy is only needed while opening, so it is removed once the merge is done.
            if (File.Exists(tempFilePath))
            {
                File.Delete(tempFilePath);
            }

        }

        /// <summary>
        /// Reports the assembly version of this plugin, not the version of Rhino or Grasshopper.
        /// </summary>
        public static string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
        #endregion

        #region brep

        /// <summary>
        /// Returns the triangulated pieces of inputMesh inside the box and passes the remaining
        /// pieces back through outside; null is returned when the box mesh or the split yields
        /// nothing, in which case outside stays empty.
        /// </summary>
        public static Mesh TrimMeshWithBox(Mesh inputMesh, Box box, out Mesh outside)
        {
            outside = new Mesh();

            // Create a Closed mesh from the box
            Mesh cuttingMesh = Mesh.CreateFromBox(box, 1, 1, 1);

            if (cuttingMesh is null || cuttingMesh.Faces.Count == 0)
            {
                return null!;
            }

            // Split the input mesh with the closed mesh
            Mesh[] parts = inputMesh.Split(new List<Mesh> { cuttingMesh }, 0.001, true, new TextLog()
                , CancellationToken.None, new Progress<double>());

            // When Split has nothing to cut, a null or empty result also takes this branch, so the
            // caller gets null rather than the whole uncut mesh.
            if (parts == null || parts.Length == 0)
            {
                return null!;
            }

            List<Mesh> selectedParts = new List<Mesh>();

            foreach (Mesh part in parts)
            {
                // Each split piece is classified by the centre of its first face only; a piece
                // that straddles the box wall is treated as wholly inside or wholly outside by
                // that one point.
                if (box.Contains(part.Faces.GetFaceCenter(0)))
                {
                    selectedParts.Add(part);
                }
                else
                {
                    outside.Append(part);
                }
            }

            Mesh result = new Mesh();
            foreach (Mesh part in selectedParts)
            {
                result.Append(part);
            }

            // Both outputs are converted to triangles so the inside and outside meshes come back
            // in the same face form.
            outside = Triangulate(outside);
            result = Triangulate(result);

            return result;
        }

        /// <summary>
        /// Converts in place and returns the same instance, so the argument itself is changed as
        /// well.
        /// </summary>
        public static Mesh Triangulate(Mesh mesh)
        {
            mesh.Faces.ConvertQuadsToTriangles();
            return mesh;
        }

        /// <summary>
        /// Cuts toTrim with each disjoint closed piece of trimmers in turn and keeps only what lies
        /// outside all of them, welded and triangulated.
        /// </summary>
        public static Mesh TrimMeshWithClosedMesh(Mesh toTrim, Mesh trimmers)
        {
            // Run through this procedure for each disjoint trimmer
            Mesh[] trimmerParts = trimmers.SplitDisjointPieces();

            // Working on a copy leaves the caller's toTrim mesh untouched.
            Mesh toTrimPart = new Mesh();
            toTrimPart.Append(toTrim);

            for (int i = 0; i < trimmerParts.Length; i++)
            {
                Mesh trimmerPart = trimmerParts[i];

                // Each pass splits the result of the previous pass, so the pieces removed by
                // earlier trimmers never come back.
                Mesh[] parts = toTrimPart.Split(trimmerPart);

                toTrimPart = new Mesh();

                foreach (Mesh part in parts)
                {
                    // The first vertex of each piece stands in for the piece when deciding whether
                    // it lies inside the trimmer.
                    Point3d center = part.Vertices[0];

                    // With strictly inside set, a point lying within 0.01 of the trimmer surface
                    // counts as outside, so pieces touching the trimmer's boundary are kept.
                    if (!trimmerPart.IsPointInside(center, 0.01, true))
                    {
                        toTrimPart.Append(part);
                    }
                }
            }

            // Welding with a 90° angle merges coincident vertices along the cut seams wherever
            // neighbouring normals differ by less than that angle; Compact then drops unused
            // vertices.
            toTrimPart.Weld(Math.PI / 2);
            toTrimPart.Compact();

            toTrimPart = Triangulate(toTrimPart);

            return toTrimPart;
        }

        /// <summary>
        /// Keeps the parts of each disjoint piece of toTrim that lie above the terrain mesh, then
        /// welds and triangulates them into one new mesh.
        /// </summary>
        public static Mesh TrimMeshWithTerrain(Mesh toTrim, Mesh terrain)
        {
            Mesh temp = new Mesh();

            var trimmerParts = toTrim.SplitDisjointPieces();

            foreach (var part in trimmerParts)
            {
                Mesh[] parts = part.Split(terrain);

                foreach (Mesh p in parts)
                {
                    // The bounding box centre of a split piece is the sample point for deciding
                    // which side of the terrain it lies on.
                    Point3d center = p.GetBoundingBox(true).Center;

                    // The vector runs from the sample point down or up to its nearest terrain
                    // point.
                    Vector3d normalDirection = terrain.ClosestPoint(center) - center;

                    // A negative Z means the nearest terrain point is lower than the piece, so the
                    // piece is above ground and kept; for example a centre at Z 5 over terrain at
                    // Z 2 gives Z -3.
                    if (normalDirection.Z < 0)
                    {
                        temp.Append(p);
                    }
                }
            }

            temp.Weld(Math.PI / 2);
            temp.Compact();

            temp = Triangulate(temp);

            return temp;
        }

        #endregion

        #region mesh

        /// <summary>
        /// Meshes a Brep with edges between edgeLength/2 and edgeLength and returns all faces
        /// merged into one triangle mesh, or null when meshing yields nothing.
        /// </summary>
        public static Mesh CreateTriMeshFromSurface(Brep surface, double edgeLength)
        {
            // A grid aspect ratio of 1 with refinement aims at evenly sized faces, and simple
            // planes lets flat faces mesh with as few faces as possible.
            MeshingParameters parameters = new MeshingParameters()
            {
                MaximumEdgeLength = edgeLength,
                MinimumEdgeLength = edgeLength / 2,

                GridAspectRatio = 1,
                GridAngle = 0,

                RefineGrid = true,
                JaggedSeams = false,
                SimplePlanes = true,
            };

            Mesh[] meshes = Mesh.CreateFromBrep(surface, parameters); 

            if (meshes == null || meshes.Length == 0) return null!;

            Mesh result = new Mesh();

            foreach (Mesh item in meshes)
            {
                result.Append(item);
            }

            // CreateFromBrep may return quads, so they are split here to give a pure triangle
            // mesh.
            result.Faces.ConvertQuadsToTriangles();
            return result;
        }
       
        /// <summary>
        /// QuadRemesh is driven by target edge length here; the overload below takes a target quad
        /// count instead.
        /// </summary>
        public static Mesh RefineToQuadMesh(Mesh mesh, double edgeLength)
        {
            QuadRemeshParameters remeshparams = new QuadRemeshParameters
            {
                TargetEdgeLength = edgeLength,
            };

            return mesh.QuadRemesh(remeshparams);//#DON'T USE Quadremesh if source is in 3D
        }

        public static Mesh RefineToQuadMesh(Mesh mesh, int quadCount)
        {
            QuadRemeshParameters remeshparams = new QuadRemeshParameters
            {
                TargetQuadCount = quadCount,
            };

            return mesh.QuadRemesh(remeshparams);//#DON'T USE Quadremesh if source is in 3D
        }

        /// <summary>
        /// Runs the Kangaroo2 TriRemesh component through NodeInCode and returns its first output
        /// mesh; an invalid input mesh, a missing component or a non-mesh result all throw.
        /// </summary>
        public static Mesh RefineToTriMesh(Mesh mesh, double edgeLength, int iterations = 25)
        {
            // Validate the mesh
            if (!mesh.IsValidWithLog(out string valid))
                throw new ArgumentException($"Input mesh is not valid: {valid}");

            // The lookup fails when the Kangaroo2 plugin is not loaded, which throws here before
            // any remeshing.
            var triRemeshComponent = Components.FindComponent("Kangaroo2Component_TriRemesh");
            if (triRemeshComponent == null) throw new Exception("Error finding Kangaroo2Component_TriRemesh");

            // The component's delegate is called dynamically because its parameters are only known
            // at run time.
            dynamic component = triRemeshComponent.Delegate;

            // Create parameters for remeshing
            List<Point3d> controlPoints = new List<Point3d>();
            List<double> forces = new List<double>();

            // The arguments are passed by position; the two lists are left empty so no points or
            // values are supplied for them.
            dynamic result = component(mesh, controlPoints, true, forces, edgeLength, iterations);

            // The delegate returns one list per output, so [0][0] is the first item of the first
            // output.
            result = result[0][0];

            if (result is not Mesh newMesh) throw new Exception("Failed to refine with TriMesh");

            return newMesh;
        }

        /// <summary>
        /// Get Average Edge Length To find out Edge Length for the TriMesh, 
        /// where most of edges are already almost equal length
        /// </summary>
        public static double GetAverageEdgeLength(Mesh mesh, int maxCount = 100)
        {
            // Only a sample is measured: faces are read until at least maxCount edges are counted,
            // so with the default of 100 the loop stops after 34 faces, that is 102 edges.
            int edgeCount = 0;
            double totalEdge = 0;

            var vertices = mesh.Vertices;

            foreach (var face in mesh.Faces)
            {
                // Only corners A, B and C are used, so for a quad the diagonal B–C is measured
                // instead of the edges to D, and shared edges are counted once per face.
                double a = vertices[face.A].DistanceTo(vertices[face.B]);
                double b = vertices[face.A].DistanceTo(vertices[face.C]);
                double c = vertices[face.B].DistanceTo(vertices[face.C]);

                totalEdge += a;
                totalEdge += b;
                totalEdge += c;

                edgeCount += 3;

                if (edgeCount >= maxCount) break; 
            }

            // A mesh without faces gives 0/0 here, which for doubles is NaN.
            return totalEdge / edgeCount;
        }

        /// <summary>
        /// Builds a quad grid over the four lowest corners of the box, with the cell count per side
        /// being the side length divided by quadSize, rounded, and at least one.
        /// </summary>
        public static Mesh BottomBoxMesh(Box box, double quadSize)
        {
            // Sorting the eight corners by Z and taking four gives the bottom face of an
            // axis-aligned box.
            var baseCorners = box.GetCorners().OrderBy(p => p.Z).Take(4).ToList();

            var centroid = new Point3d(
                baseCorners.Average(p => p.X),
                baseCorners.Average(p => p.Y),
                baseCorners.Average(p => p.Z)
            );

            // Ordering by angle around the centroid puts the corners in counter-clockwise order
            // starting from angle -π, so p0–p1 and p0–p3 are adjacent sides, not a diagonal.
            var sortedCorners = baseCorners.OrderBy(p => Math.Atan2(p.Y - centroid.Y, p.X - centroid.X)).ToList();

            var p0 = sortedCorners[0];
            var p1 = sortedCorners[1];
            var p2 = sortedCorners[2];
            var p3 = sortedCorners[3];

            double width = p0.DistanceTo(p1);
            double height = p0.DistanceTo(p3);

            // For a 10 by 4 base with quadSize 3, width gives round(3.33) = 3 columns and height
            // gives round(1.33) = 1 row.
            int meshUCount = Math.Max(1, (int)Math.Round(width / quadSize));
            int meshVCount = Math.Max(1, (int)Math.Round(height / quadSize));

            var mesh = new Mesh();

            for (int v = 0; v <= meshVCount; v++)
            {
                double fracV = (double)v / meshVCount;

                // Each row interpolates linearly between side p0–p3 and side p1–p2, so the grid
                // also fits a base that is not a rectangle.
                var leftPoint = p0 * (1.0 - fracV) + p3 * fracV;
                var rightPoint = p1 * (1.0 - fracV) + p2 * fracV;

                for (int u = 0; u <= meshUCount; u++)
                {
                    double fracU = (double)u / meshUCount;

                    var point = leftPoint * (1.0 - fracU) + rightPoint * fracU;
                    mesh.Vertices.Add(point);
                }
            }

            for (int v = 0; v < meshVCount; v++)
            {
                for (int u = 0; u < meshUCount; u++)
                {
                    // Vertices are stored row by row with meshUCount + 1 per row; with 3 columns,
                    // the cell at u 0, v 0 uses A 0, B 1, C 5, D 4, going round the cell in order.
                    int A = v * (meshUCount + 1) + u;
                    int B = A + 1;
                    int C = A + meshUCount + 2;
                    int D = A + meshUCount + 1;

                    mesh.Faces.AddFace(A, B, C, D);
                }
            }

            // Normals are computed after all faces exist; Compact then drops any unused vertices.
            mesh.Normals.ComputeNormals();
            mesh.Compact();

            return mesh;
        }

        #endregion

        #region IO

        /// <summary>
        /// Returns true with a mesh for ASCII or binary STL and false with an empty mesh for any
        /// other format; read errors inside the readers throw rather than return false.
        /// </summary>
        public static bool TryReadSTL(string filePath, out Mesh mesh)
        {
            mesh = new Mesh();

            // STLMesh.STLGetFormat decides which reader runs.
            StlFormat format = STLMesh.STLGetFormat(filePath);

            if (format == StlFormat.UNRECOGNIZED) return false;

            if (format == StlFormat.ASCII)
            {
                mesh = STLReadASCII(filePath);
                return true;
            }
            else if (format == StlFormat.BINARY)
            {
                mesh = STLReadBinary(filePath);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes the mesh as ASCII STL, creating the target folder first if needed.
        /// </summary>
        public static void STLExportASCII(string filePath, Mesh m)
        {
            StringBuilder stlContent = new StringBuilder();

            stlContent.AppendLine("solid OBJECT");

            // The caller's mesh is changed in place: quads become triangles and face normals are
            // recomputed, since STL facets must be triangles with a normal.
            m.Faces.ConvertQuadsToTriangles();
            m.FaceNormals.ComputeFaceNormals();

            for (int i = 0; i < m.Faces.Count; i++)
            {
                Point3f v1 = m.Vertices[m.Faces[i].A];
                Point3f v2 = m.Vertices[m.Faces[i].B];
                Point3f v3 = m.Vertices[m.Faces[i].C];
                Vector3f normal = m.FaceNormals[i];

                // The 0.### format writes at most three decimals, so 1.23456 is written as 1.235
                // and 2 as 2.
                stlContent.AppendLine("\tfacet normal " + string.Format("{0:0.###} {1:0.###} {2:0.###}", normal.X, normal.Y, normal.Z));
                stlContent.AppendLine("\t\touter loop");
                stlContent.AppendLine("\t\t\tvertex " + string.Format("{0:0.###} {1:0.###} {2:0.###}", v1.X, v1.Y, v1.Z));
                stlContent.AppendLine("\t\t\tvertex " + string.Format("{0:0.###} {1:0.###} {2:0.###}", v2.X, v2.Y, v2.Z));
                stlContent.AppendLine("\t\t\tvertex " + string.Format("{0:0.###} {1:0.###} {2:0.###}", v3.X, v3.Y, v3.Z));
                stlContent.AppendLine("\t\tendloop");
                stlContent.AppendLine("\tendfacet");
            }

            stlContent.AppendLine("endsolid OBJECT");

            string dirpath = Path.GetDirectoryName(filePath);

            if(dirpath is not null && !Directory.Exists(dirpath))
            {
                Directory.CreateDirectory(dirpath);
            }

            File.WriteAllText(filePath, stlContent.ToString());
        }

        /// <summary>
        /// Reads ASCII STL by adding one vertex per vertex line and closing a triangle from the
        /// last three vertices at each endfacet; facet normal lines are ignored.
        /// </summary>
        public static Mesh STLReadASCII(string filePath)
        {
            Mesh m = new Mesh();

            using (StreamReader sr = new StreamReader(filePath))
            {
                string line;

                while ((line = sr.ReadLine()) != null)
                {
                    line = line.Trim();

                    if (line.StartsWith("vertex"))
                    {
                        string[] parts = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        double x = double.Parse(parts[1]);
                        double y = double.Parse(parts[2]);
                        double z = double.Parse(parts[3]);

                        m.Vertices.Add(new Point3d(x, y, z));
                    }
                    else if (line.StartsWith("endfacet"))
                    {
                        // Vertices are not shared between facets, so each face refers to the three
                        // vertices just added; a facet with fewer than three vertices so far is
                        // skipped.
                        int vertexCount = m.Vertices.Count;

                        if (vertexCount >= 3)
                        {
                            m.Faces.AddFace(vertexCount - 3, vertexCount - 2, vertexCount - 1);
                        }
                    }
                }

                // Normals are computed from the faces only when something was read, so an empty
                // file yields an empty mesh.
                if (m.Vertices.Count > 0)
                {
                    m.Normals.ComputeNormals();
                    m.Compact();
                }
            }

            return m;
        }

        /// <summary>
        /// Reads binary STL: an 80-byte header, a 32-bit triangle count, then one 50-byte record
        /// per triangle.
        /// </summary>
        public static Mesh STLReadBinary(string filePath)
        {
            Mesh m = new Mesh();

            using (BinaryReader br = new BinaryReader(File.Open(filePath, FileMode.Open)))
            {
                br.ReadBytes(80);

                uint triangleCount = br.ReadUInt32();

                for (uint i = 0; i < triangleCount; i++)
                {
                    // The three stored normal floats are read and discarded; normals are
                    // recomputed from the faces at the end.
                    br.ReadSingle();
                    br.ReadSingle();
                    br.ReadSingle();

                    float v1x = br.ReadSingle();
                    float v1y = br.ReadSingle();
                    float v1z = br.ReadSingle();

                    float v2x = br.ReadSingle();
                    float v2y = br.ReadSingle();
                    float v2z = br.ReadSingle();

                    float v3x = br.ReadSingle();
                    float v3y = br.ReadSingle();
                    float v3z = br.ReadSingle();

                    // Each triangle gets three new vertices, so shared corners appear once per
                    // triangle.
                    int index1 = m.Vertices.Add(new Point3d(v1x, v1y, v1z));
                    int index2 = m.Vertices.Add(new Point3d(v2x, v2y, v2z));
                    int index3 = m.Vertices.Add(new Point3d(v3x, v3y, v3z));

                    m.Faces.AddFace(index1, index2, index3);
                    // The two-byte attribute word ends each record and is skipped to reach the
                    // next one.
                    br.ReadUInt16();
                }

                if (m.Vertices.Count > 0)
                {
                    m.Normals.ComputeNormals();
                    m.Compact();
                }
            }

            return m;
        }

        /// <summary>
        /// Copies the vertex and face index lists of an STLMesh into a Rhino mesh one to one, then
        /// computes normals and compacts it.
        /// </summary>
        public static Mesh STLMeshToRhinoMesh(STLMesh stlMesh)
        {
            Mesh mesh = new Mesh();

            foreach (var vertex in stlMesh.Vertices)
            {
                mesh.Vertices.Add(new Point3d(vertex[0], vertex[1], vertex[2]));
            }

            foreach (var face in stlMesh.Faces)
            {
                mesh.Faces.AddFace(face[0], face[1], face[2]);
            }

            mesh.Normals.ComputeNormals();
            mesh.Compact();

            return mesh;
        }

        /// <summary>
        /// Converts the caller's mesh to triangles in place before copying, so every face fits a
        /// three-index entry.
        /// </summary>
        public static STLMesh RhinoMeshToSTLMesh(Mesh m)
        {
            m.Faces.ConvertQuadsToTriangles();

            Point3d[] pts = m.Vertices.ToPoint3dArray();
            var outverts = new List<double[]>(pts.Length);
            for (int i = 0; i < pts.Length; i++)
            {
                var p = pts[i];
                outverts.Add(new double[3] { p.X, p.Y, p.Z });
            }

            // With true, each quad would be written as two triangles; after the conversion above,
            // every face is already three indices.
            int[] faces = m.Faces.ToIntArray(true);
            var outfaces = new List<int[]>(faces.Length / 3);
            // The i + 2 bound stops at the last complete triple, so a trailing partial triple
            // would be dropped.
            for (int i = 0; i + 2 < faces.Length; i += 3)
            {
                outfaces.Add(new int[3] { faces[i], faces[i + 1], faces[i + 2] });
            }

            return new STLMesh(StlFormat.ASCII, outverts, outfaces);
        }

        /// <summary>
        /// Also converts the caller's mesh to triangles in place, so taking only A, B and C per
        /// face loses no area.
        /// </summary>
        public static OBJMesh RhinoMeshToOBJMesh(Mesh m)
        {
            m.Faces.ConvertQuadsToTriangles();

            var verts = m.Vertices;

            int count = verts.Count;
            var outverts = new List<double[]>(count);
            for (int i = 0; i < count; i++)
            {
                var p = verts[i];
                outverts.Add(new double[3] { p.X, p.Y, p.Z });
            }

            var faces = m.Faces;

            int faceCount = faces.Count;
            var outfaces = new List<int[]>(faceCount);
            for (int i = 0; i < faceCount; i++)
            {
                MeshFace face = faces[i];
                outfaces.Add(new int[3] { face.A, face.B, face.C });
            }

            return new OBJMesh(outverts, outfaces);
        }

        /// <summary>
        /// Writes an OBJ with one v line per vertex and f lines using 1-based indices as OBJ
        /// expects.
        /// </summary>
        public static void WriteOBJFromRhinoMesh(string filePath, Mesh mesh)
        {
            using (StreamWriter writer = new StreamWriter(filePath))
            {
                foreach (Point3f vertex in mesh.Vertices)
                {
                    Point3d p = (Point3d)vertex;
                    writer.WriteLine($"v {p.X} {p.Y} {p.Z}");
                }

                foreach (var face in mesh.Faces)
                {
                    // A quad is written as two triangles, A–B–C and C–D–A, which share the A–C
                    // diagonal.
                    if (face.IsQuad)
                    {
                         writer.WriteLine($"f {face.A + 1} {face.B + 1} {face.C + 1}");
                          writer.WriteLine($"f {face.C + 1} {face.D + 1} {face.A + 1}");
                    }
                    else if (face.IsTriangle)
                    {
                        writer.WriteLine($"f {face.A + 1} {face.B + 1} {face.C + 1}");
                    }
                }

                var sb = new StringBuilder();
                // Each n-gon is written as one more f line from its boundary vertices, shifted by
                // one like the faces, after the faces it is made of have already been written.
                foreach (var ngon in mesh.Ngons)
                {
                    sb.Clear();
                    sb.Append("f");

                    foreach (var v in ngon.BoundaryVertexIndexList())
                    {
                        sb.Append(" ").Append(v + 1);
                    }
                    writer.WriteLine(sb.ToString());
                }
            }
        }

        /// <summary>
        /// Prints the elapsed milliseconds under the given label, then starts timing again from
        /// zero so the next call measures the next step.
        /// </summary>
        public static void WriteTimeAndRestart(Stopwatch stopwatch, string processName = null)
        {
            stopwatch.Stop();

            long elapsedMs = stopwatch.ElapsedMilliseconds;

            if (processName == null) processName = string.Empty;

            Console.WriteLine("------------- {0} takes time : {1} milliseconds -------------", processName, elapsedMs.ToString());

            // Reset followed by Start clears the elapsed time, so each print covers only the step
            // since the last call.
            stopwatch.Reset();

            stopwatch.Start();
        }
        #endregion

        #region Resource File
        /// <summary>
        /// Returns null when no resource has this exact manifest name.
        /// </summary>
        public static Stream GetEmbeddedResourceStream(string resourceName)
        {
            var assembly = Assembly.GetExecutingAssembly();
            return assembly.GetManifestResourceStream(resourceName);
        }

        public static string[] GetEmbeddedResourceNames()
        {
            var assembly = Assembly.GetExecutingAssembly();
            return assembly.GetManifestResourceNames();
        }

        /// <summary>
        /// A missing resource gives a null stream, which makes the StreamReader constructor throw
        /// ArgumentNullException.
        /// </summary>
        public static string ReadResourceFiletoString(string resourceName)
        {
            using (var stream = GetEmbeddedResourceStream(resourceName))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        #endregion

        #region anything

        // Split List into sub lists based on size
        public static IEnumerable<List<T>> Partition<T>(this IList<T> source, int size)
        {
            // Yields ceil(count/size) lists; 10 items with size 4 give lists of 4, 4 and 2 items.
            for (int i = 0; i < Math.Ceiling(source.Count / (double)size); i++)
                yield return new List<T>(source.Skip((size * i)).Take(size));
        }

        /// <summary>
        /// The copy is shallow: reference-type values are shared with the original, only the
        /// dictionary itself is new.
        /// </summary>
        public static Dictionary<TKey, TValue> CloneDictionary<TKey, TValue>(Dictionary<TKey, TValue> original)
        {
            var clone = new Dictionary<TKey, TValue>();

            foreach (var kvp in original)
            {
                clone[kvp.Key] = kvp.Value;
            }

            return clone;
        }

        /// <summary>
        /// Runs the function on the thread pool with the source's token; if the token is already
        /// cancelled before the work starts, the await throws instead of running it.
        /// </summary>
        public static async Task<T> DoWorkAsync<T>(System.Threading.CancellationTokenSource cts, Func<CancellationToken, T> function)
        {
            CancellationToken token = cts.Token;
            return await Task.Run(function: () =>
            {
                return function(token);
            }
                , token);
        }

        /// <summary>
        /// Follows a dotted path such as "A.B" by reading property A of obj, then property B of
        /// that result, and returns the last value.
        /// </summary>
        public static object GetPropertyValue(object obj, string propertyName)
        {
            // Select is lazy and its lambda reads obj at each step, so each name is looked up on
            // the type of the object reached so far; an unknown name gives a null PropertyInfo and
            // then a NullReferenceException.
            foreach (PropertyInfo pi in propertyName.Split('.').Select(s => obj.GetType().GetProperty(s)))
                obj = pi.GetValue(obj, null);

            return obj;
        }

        /// <summary>
        /// Walks all but the last name of a dotted path the same lazy way, then sets the last
        /// property on the object reached.
        /// </summary>
        public static object SetPropertyValue(object obj, string propertyName, object value)
        {
            var arr = propertyName.Split('.').ToList();

            foreach (PropertyInfo pi in propertyName.Split('.').Take(arr.Count - 1).Select(s => obj.GetType().GetProperty(s)))
                obj = pi.GetValue(obj, null);

            // Setting on the reached object changes it in place, so a reference-type chain updates
            // what the root points to.
            obj.GetType().GetProperty(arr.Last()).SetValue(obj, value);

            // The object returned is the one that owns the property set, not the root; for "A.B"
            // it is obj.A.
            return obj;
        }

        /// <summary>
        /// Only writes the value to the console; this and UpdateEtoStepInfo drive no Eto control.
        /// </summary>
        public static void UpdateEtoProgressBar(double progressPercent)
        {
            Console.WriteLine(progressPercent.ToString());
        }

        public static void UpdateEtoStepInfo(string stepInfo)
        {
            Console.WriteLine(stepInfo);
        }

        /// <summary>
        /// Compares the lists as sets, so duplicates collapse and output order follows the sets;
        /// old [1,2,2,3] and new [2,4] give add [4], remove [1,3], keep [2].
        /// </summary>
        public static (List<T> add, List<T> remove, List<T> keep) CompareList<T>(List<T> oldList, List<T> newList) where T : notnull
        {
            var oldset = new HashSet<T>(oldList);
            var newset = new HashSet<T>(newList);
            var add = newset.Except(oldset).ToList();
            var remove = oldset.Except(newset).ToList();
            var keep = oldset.Intersect(newset).ToList();

            return (add, remove, keep);
        }

        #endregion
    }
}
