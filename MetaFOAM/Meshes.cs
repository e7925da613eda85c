using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MetaFOAM
{
    public enum StlFormat { ASCII, BINARY, UNRECOGNIZED }

    /// <summary>A triangle surface as an STL file holds it: vertices (x, y, z) and faces (three vertex indices).</summary>
    public class STLMesh
    {
        public STLMesh(StlFormat format, List<double[]> vertices, List<int[]> faces)
        {
            Format = format;
            Vertices = vertices;
            Faces = faces;
        }

        public StlFormat Format { get; }
        public List<double[]> Vertices { get; }
        public List<int[]> Faces { get; }

        /// <summary>ASCII when the file starts with "solid" and holds facets; binary when its size matches its triangle count.</summary>
        public static StlFormat STLGetFormat(string path)
        {
            if (!File.Exists(path)) return StlFormat.UNRECOGNIZED;
            var bytes = File.ReadAllBytes(path);
            string head = Encoding.ASCII.GetString(bytes, 0, System.Math.Min(bytes.Length, 1024)).TrimStart();
            if (head.StartsWith("solid") && (head.Contains("facet") || head.Contains("endsolid"))) return StlFormat.ASCII;
            if (bytes.Length >= 84 && 84 + 50L * System.BitConverter.ToUInt32(bytes, 80) == bytes.Length) return StlFormat.BINARY;
            return StlFormat.UNRECOGNIZED;
        }

        public override string ToString() => $"STLMesh ({Faces.Count} triangles, {Vertices.Count} vertices)";
    }

    /// <summary>A triangle surface as a Wavefront OBJ file holds it.</summary>
    public class OBJMesh
    {
        public OBJMesh(List<double[]> vertices, List<int[]> faces)
        {
            Vertices = vertices;
            Faces = faces;
        }

        public List<double[]> Vertices { get; }
        public List<int[]> Faces { get; }

        public override string ToString() => $"OBJMesh ({Faces.Count} faces, {Vertices.Count} vertices)";
    }
}
