using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using MetaFOAM;
using Rhino.Geometry;

namespace OutdoorPlus;

/// <summary>
/// Represents a mesh in the OpenFOAM format. This class manages the handling of mesh data,
/// including points, faces, and cells, and supports operations such as coordinate transformation,
/// data loading, and mesh generation.
/// </summary>
public class UMFMesh
{
    /// <summary> 
    /// Stores the mesh points. 
    /// </summary> 
    public List<Point3d> Vertices { get; private set; }

    /// <summary>
    /// Stores the indices of each mesh face.
    /// </summary>
    public GH_Structure<GH_Integer> FaceIndices { get; private set; }

    /// <summary> 
    /// Maps the faces to a numeric index. 
    /// </summary> 
    public Dictionary<int, List<int>> CellIndices { get; }

    /// <summary>
    /// Maps cell zone names to a list of face indices.
    /// </summary>
    public Dictionary<string, List<int>> CellZones { get; }

    /// <summary> 
    /// Stores the cell zone names. 
    /// </summary> 
    public List<string> CellZonesNames { get; private set; }

    /// <summary> 
    /// Points to the root directory of the UMF case. 
    /// </summary> 
    public string CaseDir { get; }


    /// <summary> 
    /// Defines a folder's name. 
    /// </summary> 
    public string CurrentRegion { get; private set; }

    /// <summary>
    /// The mesh data stored as a Rhino mesh.
    /// </summary>
    public Mesh MeshGeometry { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="UMFMesh"/> class.
    /// </summary>
    /// <param name="name">Name of the mesh.</param>
    /// <param name="caseDir">Directory of the case data.</param>
    public UMFMesh(string name, string caseDir)
    {
        // Every collection starts empty so callers can read them before any Load method has run.
        CaseDir = caseDir;

        Vertices = new List<Point3d>();
        FaceIndices = new GH_Structure<GH_Integer>();
        CellIndices = new Dictionary<int, List<int>>();
        CellZones = new Dictionary<string, List<int>>();
        CellZonesNames = new List<string>();
        CurrentRegion = string.Empty;

        MeshGeometry = new Mesh();
    }


    /// <summary>
    /// Define a folder name in advance before running the method.
    /// </summary>
    /// <param name="region">folder name</param>
    /// <returns>void</returns>
    public void DefineCurrentRegion(string region)
    {
        CurrentRegion = region;
    }


    /// <summary>
    /// Gets the path to the sets for a given region.
    /// </summary>
    /// <param name="region">The region for which to get the sets path.</param>
    /// <returns>The path to the sets.</returns>
    public string GetSetsPath(string region)
    {
        // The path follows the case layout constant/region/polyMesh/sets, so an empty region drops
        // that segment, since Path.Combine skips empty parts.
        return Path.Combine(CaseDir, "constant", region, "polyMesh", "sets");
    }

    /// <summary> 
    /// Loads the mesh points. 
    /// </summary> 
    public void LoadPointsData(string region)
    {
        var filePath = Path.Combine(CaseDir, "constant", region, "polyMesh", "points");
        // This replaces the whole vertex list, so face indices loaded earlier only stay valid when
        // both come from the same region.
        Vertices = ReadPts(filePath);

    }


    /// <summary> 
    /// Loads the mesh faces.
    /// </summary> 
    public void LoadFacesData(string region)
    {
        var filePath = Path.Combine(CaseDir, "constant", region, "polyMesh", "faces");
        // Branch i of the tree holds the vertex indices of face i, and CreateMesh looks faces up
        // by that path number.
        FaceIndices = ReadFcs(filePath);

    }



    /// <summary>
    /// Maps the mesh faces to the cells.
    /// </summary>
    public void LoadCellsData(string region, int chunkSize, int offset)
    {
        var ownerFile = Path.Combine(CaseDir, "constant", region, "polyMesh", "owner");
        var neighbourFile = Path.Combine(CaseDir, "constant", region, "polyMesh", "neighbour");

        // Both files are read with the same chunkSize and offset, so position i in each list is
        // face offset + i in both.
        var owners = ReadValuesBetweenParentheses(ownerFile, chunkSize, offset);
        var neighbours = ReadValuesBetweenParentheses(neighbourFile, chunkSize, offset);

        //cell index based on the position on the list.
        for (var i = 0; i < owners.Count; i++)
        {
            var cellId = owners[i];
            if (!CellIndices.TryGetValue(cellId, out var faceIds))
            {
                faceIds = new List<int>();
                CellIndices[cellId] = faceIds;
            }
            // The stored face id is the absolute face index, offset + i.
            faceIds.Add(offset + i);
        }

        // Neighbour lists cover internal faces only, so they are shorter than owner lists, and the
        // face ids they add are appended after the owner ids.
        for (var i = 0; i < neighbours.Count; i++)
        {
            var cellId = neighbours[i];
            if (!CellIndices.TryGetValue(cellId, out var faceIds))
            {
                faceIds = new List<int>();
                CellIndices[cellId] = faceIds;
            }
            faceIds.Add(offset + i);
        }
    }

    /// <summary>
    /// Creates a mesh geometry based on the provided face indices.
    /// </summary>
    /// <param name="selectedFaceIndices">The indices of faces to include in the mesh. Including all if null.</param>
    /// <returns>A Mesh object representing the geometry constructed from the selected faces.</returns>
    public Mesh CreateMesh(List<int> selectedFaceIndices = null)
    {
        var mesh = new Mesh();
        var vertices = Vertices;

        List<System.Collections.IList> faces;
        // A null or empty selection falls back to every face in the structure.
        if (selectedFaceIndices is { Count: > 0 })
        {
            faces = new List<System.Collections.IList>(selectedFaceIndices.Count);
            foreach (var index in selectedFaceIndices)
            {
                // get_Branch on a path that is not in the structure yields null, and the count
                // loop below reads its Count.
                faces.Add(FaceIndices.get_Branch(new GH_Path(index)));
            }
        }
        else
        {
            var branches = FaceIndices.Branches;
            faces = new List<System.Collections.IList>(branches.Count);
            foreach (var branch in branches)
                faces.Add(branch);
        }

        var estimatedVertexCount = 0;
        var estimatedFaceCount = 0;
        foreach (var faceIndices in faces)
        {
            var count = faceIndices.Count;
            // Counting with the same skip rule as the build loop keeps both capacities exact, for
            // example a pentagon adds 5 vertices and 3 triangles.
            if (count < 3) continue; // Skip degenerate faces.

            estimatedVertexCount += count;
            estimatedFaceCount += count - 2; // Triangulating a convex polygon: n-2 triangles.
        }

        mesh.Vertices.Capacity = estimatedVertexCount;
        mesh.Faces.Capacity = estimatedFaceCount;

        var allVertices = new List<Point3d>(estimatedVertexCount);
        var allFaces = new List<MeshFace>(estimatedFaceCount);
        foreach (var faceIndices in faces)
        {
            var count = faceIndices.Count;
            if (count < 3) continue;  // Skip faces with less than 3 vertices (not valid)

            // Convert GH_Integer to Point3d
            for (var i = 0; i < count; i++)
            {
                var index = ((GH_Integer)faceIndices[i]).Value;
                // The vertices are copied per face instead of shared, so a point used by k faces
                // appears k times until Compact and the merge step run.
                allVertices.Add(vertices[index]);
            }

            // Since count vertices were just appended, this is the index of the face's first
            // vertex in allVertices.
            var startIndex = allVertices.Count - count;
            // Triangulate fan-style for convex polygons.
            if (count == 3)
            {
                allFaces.Add(new MeshFace(startIndex, startIndex + 1, startIndex + 2));
            }
            else if (count == 4)
            {
                // Quads stay quads because Rhino meshes hold four-vertex faces directly.
                allFaces.Add(new MeshFace(startIndex, startIndex + 1, startIndex + 2, startIndex + 3));
            }
            else
            {
                for (var i = 1; i < count - 1; i++)
                {
                    // A fan from vertex 0 gives count - 2 triangles, for example a hexagon gives
                    // (0,1,2), (0,2,3), (0,3,4), (0,4,5). This split is only correct for convex
                    // polygons.
                    allFaces.Add(new MeshFace(startIndex, startIndex + i, startIndex + i + 1));
                }
            }
        }

        mesh.Vertices.AddVertices(allVertices);
        mesh.Faces.AddFaces(allFaces);
        // Merging adjacent coplanar faces uses a tolerance of 0.1 and reduces the face count
        // shown. It runs before Compact, so the vertices it leaves unused are dropped there.
        mesh.MergeAllCoplanarFaces(0.1);
        mesh.Compact();

        MeshGeometry = mesh;
        return mesh;
    }

    /// <summary>
    /// Retrieves the cell zones.
    /// </summary>
    /// <returns>Collections of cell zone names, and faceIndices</returns>
    public (List<string>, List<int>) GetCellZones()
    {
        var faceIndices = new List<int>();
        // The names and indices come from the CellZones dictionary, which LoadCellZones fills.
        var cellZonesNames = new List<string>(CellZones.Keys);
        // Indices of all zones are concatenated, so the boundary between one zone and the next is
        // not kept.
        foreach (var (_, value) in CellZones)
            faceIndices.AddRange(value);

        return (cellZonesNames, faceIndices);
    }

    /// <summary>
    /// Loads cell zone data for a given region from the corresponding OpenFOAM case folder.
    /// </summary>
    /// <param name="region">The name of the region whose cell zones are to be loaded.</param>
    /// <returns>A tuple containing a list of cell zone names and a list of corresponding face indices.</returns>
    public (List<string>, List<int>) LoadCellZones(string region)
    {
        var cellZonesFile = Path.Combine(CaseDir, "constant", region, "polyMesh", "cellZones");
        var cellZoneNames = new List<string>();
        var faceIndices = new List<int>();

        if (!File.Exists(cellZonesFile))
            return (cellZoneNames, faceIndices);

        var current = string.Empty;
        var previous = string.Empty;
        List<int> currentFaceIndices = null;
        var linesPending = false;
        var readingFaceIndices = false;
        var expectedFaceIndicesCount = 0;

        foreach (var rawLine in File.ReadLines(cellZonesFile))
        {
            var line = rawLine.Trim();
            if (string.IsNullOrEmpty(line))
                continue;

            if (line == "type cellZone;")
            {
                // The line before "type cellZone;" is taken as the zone name, since in the file
                // the name precedes the opening brace of the zone's dictionary.
                cellZoneNames.Add(previous);
                linesPending = true;
                expectedFaceIndicesCount = 0;
            }
            else if (linesPending)
            {
                // An integer line before "(" is the element count and only presizes the list, so a
                // wrong count does not limit how many indices are read.
                if (int.TryParse(line, out int count))
                {
                    expectedFaceIndicesCount = count;
                }
                else if (line == "(")
                {
                    currentFaceIndices = expectedFaceIndicesCount > 0 ? new List<int>(expectedFaceIndicesCount) : new List<int>();
                    readingFaceIndices = true;
                    linesPending = false;
                }
            }
            else if (readingFaceIndices)
            {
                if (line == ")")
                {
                    // Indices from each zone are appended to one flat list, in the same order as
                    // cellZoneNames.
                    faceIndices.AddRange(currentFaceIndices);
                    CellZones[cellZoneNames[cellZoneNames.Count - 1]] = currentFaceIndices;
                    currentFaceIndices = null;
                    readingFaceIndices = false;
                }
                else if (int.TryParse(line, out int index))
                {
                    currentFaceIndices.Add(index);
                }
            }

            // Both names are tracked because the zone name sits two lines above the type line,
            // with the "{" line in between.
            previous = current;
            current = line;
        }

        CellZonesNames = new List<string>(cellZoneNames);
        return (cellZoneNames, faceIndices);
    }



    /// <summary>
    /// Reads coordinates from an OpenFOAM ASCII points file.
    /// </summary>
    /// <param name="filePath">Path to UMF points file.</param>
    /// <returns>List of Point3d.</returns>
    private List<Point3d> ReadPts(string filePath)
    {
        var pts = new List<Point3d>();
        var readingPoints = false;
        var last = string.Empty;

        foreach (var rawLine in File.ReadLines(filePath))
        {
            var line = rawLine.Trim();
            if (string.IsNullOrEmpty(line) || line.StartsWith("//"))
                continue;

            if (line == "(")
            {
                // The line just before "(" is usually the point count and presizes the list, but
                // any other line there is ignored.
                if (int.TryParse(last, out int npoints))
                {
                    pts.Capacity = npoints;
                }
                readingPoints = true;
                continue;
            }
            if (line == ")")
            {
                readingPoints = false;
                continue;
            }

            // Outside the parentheses, or when a line does not parse as a vector, nothing is
            // added, so the header and FoamFile block never become points.
            if (readingPoints && Util.TryParseVector(line, out double x, out double y, out double z))
            {
                pts.Add(new Point3d(x, y, z));
            }

            last = line;
        }

        return pts;
    }

    /// <summary>
    /// Reads an ASCII UMF faces file and returns a GH_Structure
    /// where each Branch(i) = the i-th face's vertex indices.
    /// </summary>
    private GH_Structure<GH_Integer> ReadFcs(string filePath)
    {
        var tree = new GH_Structure<GH_Integer>();
        var inFaceBlock = false;

        foreach (var raw in File.ReadLines(filePath))
        {
            var line = raw.Trim();
            if (string.IsNullOrEmpty(line) || line.StartsWith("//"))

                continue;
            // Enter/exit the "( … )" block
            if (line == "(")
            { inFaceBlock = true; continue; }
            if (line == ")")
            { inFaceBlock = false; }
            else if (inFaceBlock)
            {
                // parse a face line: “N(i0 i1 … )” 
                var parenIdx = line.IndexOf('(');
                // Lines without a count prefix, where "(" is the first character, are skipped
                // entirely, so they add no branch and later branch numbers shift down by one.
                if (parenIdx > 0)
                {
                    // parse the vertex‐count prefix
                    int.TryParse(line.AsSpan(0, parenIdx), out var count);

                    // If the prefix fails to parse, count stays 0 and the list just grows as
                    // numbers are found.
                    var verts = count > 0 ? new List<GH_Integer>(count) : new List<GH_Integer>();
                    // everything from parenIdx+1 to the line's end
                    var i = parenIdx + 1;
                    var num = 0;
                    var hasDigits = false;
                    var negative = false;
                    for (; i < line.Length; i++)
                    {
                        var c = line[i];

                        if (c == ')')
                        {
                            // closing paren → last number in the list
                            if (hasDigits)
                                verts.Add(new GH_Integer(negative ? -num : num));
                            // Characters after the first ")" on the line are ignored.
                            break;
                        }
                        if (c >= '0' && c <= '9')
                        {
                            // build up the current number
                            num = num * 10 + (c - '0');
                            hasDigits = true;
                        }
                        else if (c == '-')
                        {
                            // a negative index (rare in face files, but just in case)
                            negative = true;
                        }
                        else if (hasDigits)
                        {
                            // we just finished a number followed by space or comma
                            verts.Add(new GH_Integer(negative ? -num : num));
                            num = 0; hasDigits = false; negative = false;
                        }
                    }
                    // finally, append this face as its own branch
                    var path = new GH_Path(tree.PathCount);
                    tree.AppendRange(verts, path);
                }
            }
        }

        return tree;
    }


    /// <summary>
    /// Reads data between parentheses from a file.
    /// </summary>
    /// <param name="filePath">The file path.</param>
    /// <param name="chunkSize">The chunk size.</param>
    /// <param name="offset">The offset.</param>
    /// <returns>The list of integers read from the file.</returns>
    public static List<int> ReadValuesBetweenParentheses(string filePath, int chunkSize, int offset)
    {
        var values = new List<int>();
        var startRecording = false; // Tracks if reading after "("
        var lineCounter = -1;       // Counts how many lines have been read after "("
        var readCount = 0;          // Counts how many values have been read
        var last = string.Empty;    // Tracks the previous line

        using (var reader = new StreamReader(filePath))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                var trimmedLine = line.Trim();
                if (string.IsNullOrEmpty(trimmedLine) || trimmedLine.StartsWith("//")) continue;

                if (trimmedLine == "(")
                {
                    if (int.TryParse(last, out var npoints))
                    {
                        // Subtract offset to determine how much capacity is ACTUALLY needed
                        var adjustedNPoints = npoints - Math.Max(0, offset);
                        // With 100 entries, offset 30 and chunkSize 50, the capacity becomes
                        // min(70, 50) = 50, and a negative result is clamped to 0.
                        values.Capacity = Math.Max(0, Math.Min(adjustedNPoints, chunkSize));
                    }
                    else
                    {
                        values.Capacity = chunkSize;
                    }

                    startRecording = true; // Start reading after "("
                    lineCounter = 0;
                    continue;
                }
                if (trimmedLine == ")")
                {
                    startRecording = false; // Stop reading after ")"
                    // Only the first parenthesised list in the file is read, and reading stops at
                    // its ")".
                    break;                  // Exit loop since we've read the full chunk
                }

                if (startRecording)
                {
                    // Skip the first `offset` values
                    if (lineCounter >= offset)
                    {
                        // Every line inside the list has to be a single integer, because int.Parse
                        // throws on anything else.
                        values.Add(int.Parse(trimmedLine));
                        readCount++;
                    }

                    // Stop reading if we've collected enough values
                    if (readCount >= chunkSize)
                        break; // Exit loop early after reading chunkSize values
                }

                // The "(" line sets lineCounter to 0 and skips this increment, so lineCounter
                // counts values only from the first entry inside the list.
                lineCounter++;
                last = trimmedLine;
            }
        }

        return values;
    }

    /// <summary>
    /// Reads the values between parentheses from a file.
    /// </summary>
    /// <param name="filePath">The path to the file.</param>
    /// <returns>A list of integer values between parentheses in the file.</returns>
    public static List<int> ReadValuesBetweenParentheses(string filePath)
    {
        var values = new List<int>();
        var startRecording = false; // Tracks if reading after "("
        var last = string.Empty;     // Tracks the previous line

        foreach (var rawLine in File.ReadLines(filePath))
        {
            var trimmedLine = rawLine.Trim();
            if (string.IsNullOrEmpty(trimmedLine) || trimmedLine.StartsWith("//")) continue;

            if (trimmedLine == "(")
            {
                if (int.TryParse(last, out var npoints))
                {
                    // A negative count is clamped to 0 because List capacity cannot be negative.
                    values.Capacity = Math.Max(0, npoints);
                }
                startRecording = true; // Start reading after "("
                continue;
            }

            if (trimmedLine == ")")
            {
                startRecording = false; // Stop reading after ")"
                break;                  // Exit loop since we've read the full chunk
            }

            if (startRecording)
            {
                // The whole list is read in one pass, with no offset or chunk limit.
                values.Add(int.Parse(trimmedLine));
            }

            last = trimmedLine;
        }

        return values;
    }
}
