/*
 * Converts Rhino geometry into the radiation solver's inputs and writes Radiance scene files.
 * Meshes become RadPolygon surfaces or RadProbe sensors, one per face, each carrying a centroid, a
 * unit normal and an area. Breps are meshed face by face first, and BuildSkyDome builds a
 * hemisphere sky around an obstacle mesh. WriteSceneFiles turns each surface's occlusion mesh into
 * two matching .rad files, one with real materials and one all black, and WriteSensorsPts writes
 * probe positions and directions. The mesh converters recompute face normals on the mesh they are
 * given, so the caller's mesh is modified in place.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

namespace Radiance
{
    public static class RadIngest
    {
        /// <summary>
        /// These overloads copy Rhino points and vectors into the solver's vector type, component
        /// by component.
        /// </summary>
        public static MetaFOAM.Vec3 V(Point3d p) => new MetaFOAM.Vec3(p.X, p.Y, p.Z);
        public static MetaFOAM.Vec3 V(Point3f p) => new MetaFOAM.Vec3(p.X, p.Y, p.Z);
        public static MetaFOAM.Vec3 V(Vector3d v) => new MetaFOAM.Vec3(v.X, v.Y, v.Z);

        /// <summary>
        /// Produces one polygon per mesh face in face order, so list index i matches face index i;
        /// a null mesh gives an empty list. Every polygon shares the given reflectance, name,
        /// surface type and simulation type.
        /// </summary>
        public static List<RadPolygon> MeshToPolygons(Mesh mesh, RadiationSurfaceType type, string name, SimulationType sim, double refl = 0.5)
        {
            List<RadPolygon> polys = new List<RadPolygon>();
            if (mesh == null) return polys;

            // Refreshes face normals on the caller's mesh so the per-face normals read below are
            // current.
            mesh.FaceNormals.ComputeFaceNormals();

            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                MeshFace f = mesh.Faces[i];
                Vector3f nOrig = mesh.FaceNormals[i];
                nOrig.Unitize();

                Point3d v1 = mesh.Vertices[f.A];
                Point3d v2 = mesh.Vertices[f.B];
                Point3d v3 = mesh.Vertices[f.C];
                // Area sums triangle A-B-C and, for quads, triangle A-C-D, splitting along the A-C
                // diagonal; for a planar 2 by 1 rectangle each half is 1, giving 2.
                double area = Vector3d.CrossProduct(v2 - v1, v3 - v1).Length * 0.5;
                if (f.IsQuad)
                {
                    Point3d v4 = mesh.Vertices[f.D];
                    area += Vector3d.CrossProduct(v3 - v1, v4 - v1).Length * 0.5;
                }

                // Quads keep four vertices and triangles keep three, in the mesh's winding order.
                MetaFOAM.Vec3[] verts = f.IsQuad
                    ? new[] { V(v1), V(v2), V(v3), V(mesh.Vertices[f.D]) }
                    : new[] { V(v1), V(v2), V(v3) };

                polys.Add(new RadPolygon
                {
                    Centroid   = V(mesh.Faces.GetFaceCenter(i)),
                    Normal     = V((Vector3d)nOrig),
                    Area       = area,
                    Vertices   = verts,
                    refl       = refl,
                    Name       = name,
                    Type       = type,
                    SimulationType = sim,
                });
            }
            return polys;
        }

        /// <summary>
        /// Walks the faces the same way as MeshToPolygons, but yields sensor probes at the face
        /// centres carrying each face's normal and area.
        /// </summary>
        public static List<RadProbe> MeshToProbes(Mesh mesh)
        {
            List<RadProbe> probes = new List<RadProbe>();
            if (mesh == null) return probes;

            mesh.FaceNormals.ComputeFaceNormals();

            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                MeshFace f = mesh.Faces[i];
                Vector3f nOrig = mesh.FaceNormals[i];
                nOrig.Unitize();

                Point3d v1 = mesh.Vertices[f.A];
                Point3d v2 = mesh.Vertices[f.B];
                Point3d v3 = mesh.Vertices[f.C];
                double area = Vector3d.CrossProduct(v2 - v1, v3 - v1).Length * 0.5;
                if (f.IsQuad)
                {
                    Point3d v4 = mesh.Vertices[f.D];
                    area += Vector3d.CrossProduct(v3 - v1, v4 - v1).Length * 0.5;
                }

                probes.Add(new RadProbe
                {
                    Point  = V(mesh.Faces.GetFaceCenter(i)),
                    Normal = V((Vector3d)nOrig),
                    Area   = area,
                });
            }
            return probes;
        }

        /// <summary>
        /// Each point becomes a probe with unit area, since a bare point has none. All the probes
        /// share one normal, which defaults to world Z up.
        /// </summary>
        public static List<RadProbe> PointsToProbes(
            IEnumerable<Point3d> points,
            Vector3d? normal = null)
        {
            Vector3d n = normal ?? Vector3d.ZAxis;
            // Unitizing the normal once keeps every probe direction at unit length, whatever
            // length is passed in.
            n.Unitize();
            List<RadProbe> probes = new List<RadProbe>();
            foreach (Point3d p in points)
                probes.Add(new RadProbe { Point = V(p), Normal = V(n), Area = 1.0 });
            return probes;
        }

        /// <summary>
        /// Meshes each Brep face separately and appends the pieces into one mesh. Faces that cannot
        /// be duplicated, or whose area is under 0.1 square model units, are skipped.
        /// </summary>
        public static Mesh BrepToMesh(Brep brep, double patchSize)
        {
            MeshingParameters mp = new MeshingParameters();
            // A positive patch size pins both the minimum and the maximum edge length to it; zero
            // or a negative value keeps the default meshing parameters.
            if (patchSize > 0)
            {
                mp.MinimumEdgeLength = patchSize;
                mp.MaximumEdgeLength = patchSize;
            }

            Mesh outputMesh = new Mesh();

            foreach (BrepFace f in brep.Faces)
            {
                using (Brep b = f.DuplicateFace(duplicateMeshes: true))
                {
                    if (b == null)
                    {
                        continue;
                    }

                    if (b.GetArea() < 0.1)
                    {
                        continue;
                    }

                    Mesh[] fm = Mesh.CreateFromBrep(b, mp);
                    // A face that fails to mesh gives null and is skipped.
                    if (fm != null) foreach (Mesh m in fm) outputMesh.Append(m);
                }

            }

            return outputMesh;
        }

        /// <summary>
        /// Builds an inward-facing upper hemisphere around the obstacle and returns it both as SKY
        /// polygons and as the mesh itself. A null or vertex-less obstacle gives an empty list and
        /// an empty mesh.
        /// </summary>
        public static (List<RadPolygon> Polys, Mesh Mesh) BuildSkyDome(Mesh obstacle)
        {
            Mesh mesh = new Mesh();
            if (obstacle == null || obstacle.Vertices.Count == 0)
                return (new List<RadPolygon>(), mesh);

            BoundingBox bb = obstacle.GetBoundingBox(accurate: false);
            // The dome is centred on the footprint of the bounding box at its lowest Z. Its radius
            // is the full box diagonal, which is at least the distance from that base centre to
            // any box corner, so the dome encloses the whole obstacle.
            Point3d sphereCenter = new Point3d(bb.Center.X, bb.Center.Y, bb.Min.Z);
            double radius = bb.Diagonal.Length;
            Sphere sphere = new Sphere(sphereCenter, radius);

            Mesh skyMesh = Mesh.CreateQuadSphere(sphere, 4);
            if (skyMesh != null)
            {
                skyMesh.FaceNormals.ComputeFaceNormals();
                List<int> upward = new List<int>();
                for (int fi = 0; fi < skyMesh.Faces.Count; fi++)
                {
                    Vector3f n = skyMesh.FaceNormals[fi];
                    // Keeps faces whose normal has a Z component above -0.0001; the small negative
                    // tolerance retains faces lying on the equator.
                    if ((Vector3d)n * Vector3d.ZAxis > -1e-4)
                        upward.Add(fi);
                }
                mesh.Append(skyMesh.Faces.ExtractFaces(upward));
                mesh.FaceNormals.ComputeFaceNormals();
                // Flipping turns the outward sphere normals inward, so the sky patches face the
                // scene.
                mesh.Flip(true, true, true);
            }

            List<RadPolygon> polys = MeshToPolygons(mesh,
                RadiationSurfaceType.SKY, "SKY", SimulationType.Irradiance, 0.5);

            return (polys, mesh);
        }

        /// <summary>
        /// Supplies the fallback reflectance by surface type when a surface has no material
        /// reflectance; any unlisted type gets 0.30.
        /// </summary>
        private static double ReflFor(RadiationSurfaceType t) => t switch
        {
            RadiationSurfaceType.Building   => 0.20,
            RadiationSurfaceType.Ground     => 0.35,
            RadiationSurfaceType.Tree       => 0.20,
            RadiationSurfaceType.Vegetation => 0.20,
            _                        => 0.30,
        };

        /// <summary>Formats a <see cref="Point3f"/> as "X Y Z" with dot decimal separators for .rad files.</summary>
        private static string Pt(Point3f v) =>
            v.X.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " +
            v.Y.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " +
            v.Z.ToString(System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Emits Radiance polygon statements for every face of <paramref name="mesh"/>.
        /// Triangles use a 9-value vertex block; quads use 12.
        /// </summary>
        private static void AppendMeshPolygons(
            StringBuilder sb, Mesh mesh, string material, string id)
        {
            MeshVertexList verts = mesh.Vertices;
            for (int fi = 0; fi < mesh.Faces.Count; fi++)
            {
                MeshFace face = mesh.Faces[fi];
                if (face.IsTriangle)
                {
                    sb.Append(material).Append(" polygon ").Append(id)
                      .Append('_').Append(fi).Append('\n');
                    // Each polygon is named id_faceIndex, so the same mesh gives identical names
                    // in both scene files. The two zeros are the empty string and integer argument
                    // counts, followed by the count of real values.
                    sb.Append("0\n0\n9\n");
                    sb.Append(Pt(verts[face.A])).Append('\n');
                    sb.Append(Pt(verts[face.B])).Append('\n');
                    sb.Append(Pt(verts[face.C])).Append('\n');
                    sb.Append('\n');
                }
                else // quad
                {
                    sb.Append(material).Append(" polygon ").Append(id)
                      .Append('_').Append(fi).Append('\n');
                    sb.Append("0\n0\n12\n");
                    sb.Append(Pt(verts[face.A])).Append('\n');
                    sb.Append(Pt(verts[face.B])).Append('\n');
                    sb.Append(Pt(verts[face.C])).Append('\n');
                    sb.Append(Pt(verts[face.D])).Append('\n');
                    sb.Append('\n');
                }
            }
        }

        /// <summary>
        /// Writes scene.rad and sceneBlack.rad into radDir, creating the folder when it is missing.
        /// Surfaces that are null or have no occlusion faces are skipped but still use up their
        /// index, so each id stays tied to the surface's list position.
        /// </summary>
        public static void WriteSceneFiles(
            IReadOnlyList<MrtSurface> surfaces,
            string radDir)
        {
            Directory.CreateDirectory(radDir);

            StringBuilder sb       = new StringBuilder();
            StringBuilder sb_black = new StringBuilder();

            // Black material shared by every polygon of sceneBlack.rad.
            sb_black.Append("void plastic black_mat\n0\n0\n5 0 0 0 0 0\n\n");

            // Tracks the material names already written, so a material shared by several surfaces
            // is declared only once.
            HashSet<string> emittedMats = new HashSet<string>();

            for (int si = 0; si < surfaces.Count; si++)
            {
                MrtSurface s = surfaces[si];
                if (s?.OcclusionMesh == null || s.OcclusionMesh.Faces.Count == 0)
                    continue;

                // ---- material ----
                string mat;
                var rm = s.Material;
                // Custom Radiance material text is written verbatim and referenced as mat_s{si},
                // so that text has to declare a material under that name for the polygons to
                // resolve.
                if (rm != null && !string.IsNullOrWhiteSpace(rm.RadianceMaterial))
                {
                    mat = $"mat_s{si}";
                    if (emittedMats.Add(mat))
                        sb.Append(rm.RadianceMaterial.Trim()).Append("\n\n");
                }
                else
                {
                    // An explicit reflectance gets a per-surface material; otherwise surfaces
                    // share one material per type. For example, a Ground surface with no material
                    // becomes mat_ground with reflectance 0.35.
                    double rho = rm?.Reflectance ?? ReflFor(s.Type);
                    mat = rm?.Reflectance != null ? $"mat_s{si}" : $"mat_{s.Type}".ToLowerInvariant();
                    if (emittedMats.Add(mat))
                    {
                        string r = rho.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        sb.Append("void plastic ").Append(mat).Append('\n');
                        // Plastic takes a grey RGB equal to the reflectance, then zero specularity
                        // and zero roughness.
                        sb.Append("0\n0\n5 ").Append(r).Append(' ').Append(r).Append(' ').Append(r)
                          .Append(" 0 0\n\n");
                    }
                }

                string id = $"s{si}";
                AppendMeshPolygons(sb,       s.OcclusionMesh, mat,         id);
                // The black file repeats the same geometry under a zero-reflectance material.
                AppendMeshPolygons(sb_black, s.OcclusionMesh, "black_mat", id);
            }

            File.WriteAllText(Path.Combine(radDir, "scene.rad"),      sb.ToString());
            File.WriteAllText(Path.Combine(radDir, "sceneBlack.rad"), sb_black.ToString());
        }

        /// <summary>
        /// Writes a Radiance sensors.pts file: one row per probe, six columns "X Y Z Xd Yd Zd".
        /// Doubles are formatted with a dot decimal separator.
        /// </summary>
        public static void WriteSensorsPts(IReadOnlyList<RadProbe> probes, string ptsPath)
        {
            // Writes up to six decimals with trailing zeros dropped: 1.23456789 becomes 1.234568
            // and 2.0 becomes 2.
            static string N(double v) =>
                v.ToString("0.######", System.Globalization.CultureInfo.InvariantCulture);

            StringBuilder sb = new StringBuilder();
            // Probe area is not written; only position and direction reach the file.
            foreach (RadProbe p in probes)
            {
                sb.Append(N(p.Point.X)).Append(' ')
                  .Append(N(p.Point.Y)).Append(' ')
                  .Append(N(p.Point.Z)).Append(' ')
                  .Append(N(p.Normal.X)).Append(' ')
                  .Append(N(p.Normal.Y)).Append(' ')
                  .Append(N(p.Normal.Z)).Append('\n');
            }
            File.WriteAllText(ptsPath, sb.ToString());
        }
    }
}
