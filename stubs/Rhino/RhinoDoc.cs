// Stand-in for Rhino's document and scripted commands (RhinoDoc, its object table, units,
// RhinoApp.RunScript): one document in metres with a 0.001 tolerance that keeps a list of added
// objects with a selected flag. RunScript runs `_-Export "<file>.step" ...` by writing the selected
// Breps' planar faces as an AP214 STEP file (in the model's metres); other commands are not
// available here and return false.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
    /// <summary>
    /// This enum has fewer members than RhinoCommon's UnitSystem, so Inches and Feet carry other
    /// numeric values here than in Rhino, where Microinches and Mils come before them.
    /// </summary>
    public enum UnitSystem { None, Microns, Millimeters, Centimeters, Meters, Kilometers, Inches, Feet }

    public static partial class RhinoMath
    {
        static double Metres(UnitSystem u) => u switch
        {
            UnitSystem.Microns => 1e-6, UnitSystem.Millimeters => 1e-3, UnitSystem.Centimeters => 1e-2, UnitSystem.Kilometers => 1e3,
            UnitSystem.Inches => 0.0254, UnitSystem.Feet => 0.3048, _ => 1.0,
        };
        /// <summary>The factor that turns a length in one unit into the other.</summary>
        public static double UnitScale(UnitSystem from, UnitSystem to) => Metres(from) / Metres(to);
    }

    public class RhinoDoc
    {
        /// <summary>
        /// This is one document for the whole process and is never null here. In Rhino the active
        /// document can be null and changes as documents are opened and closed.
        /// </summary>
        public static RhinoDoc ActiveDoc { get; } = new RhinoDoc();
        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Meters;
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
        public ObjectTable Objects { get; } = new ObjectTable();
    }

    public static partial class RhinoApp
    {
        /// <summary>Runs a scripted command; true when it ran. Only `_-Export "<path>.step"` is available here.</summary>
        public static bool RunScript(string script, bool echo)
        {
            var export = Regex.Match(script ?? "", "^\\s*_-Export\\s+\"([^\"]+\\.stp|[^\"]+\\.step)\"", RegexOptions.IgnoreCase);
            if (export.Success)
            {
                var breps = RhinoDoc.ActiveDoc.Objects.Where(o => o.IsSelected).Select(o => o.Geometry).OfType<Brep>().ToList();
                if (breps.Count == 0) return false;
                StepFile.Write(export.Groups[1].Value, breps);
                return true;
            }
            return false;
        }
    }

    /// <summary>Writes Breps of planar faces as an AP214 STEP shell model: shared corners and edges, one open shell a Brep.</summary>
    internal static class StepFile
    {
        /// <summary>
        /// Rhino's own STEP export also writes curved surfaces and solids. Here each face becomes a
        /// plane bounded by straight line edges. A face is dropped when it has fewer than three
        /// distinct corners or no usable normal, and a Brep left with no faces gives no shell.
        /// </summary>
        public static void Write(string path, IEnumerable<Brep> breps)
        {
            var data = new List<string>();
            int E(string s) { data.Add(s); return data.Count; }
            string R(double v)
            {
                var s = v.ToString("R", CultureInfo.InvariantCulture);
                if (s.IndexOf('.') < 0) { int e = s.IndexOf('E'); s = e < 0 ? s + "." : s.Insert(e, "."); }
                return s;
            }
            string P(Point3d p) => $"CARTESIAN_POINT('',({R(p.X)},{R(p.Y)},{R(p.Z)}))";
            string D(Vector3d v) => $"DIRECTION('',({R(v.X)},{R(v.Y)},{R(v.Z)}))";
            string L(IEnumerable<int> ids) => "(" + string.Join(",", ids.Select(i => "#" + i)) + ")";

            int app = E("APPLICATION_CONTEXT('automotive design')");
            E($"APPLICATION_PROTOCOL_DEFINITION('international standard','automotive_design',2000,#{app})");
            int prod = E($"PRODUCT('Part','Part','',(#{E($"PRODUCT_CONTEXT('',#{app},'mechanical')")}))");
            int form = E($"PRODUCT_DEFINITION_FORMATION('','',#{prod})");
            int def = E($"PRODUCT_DEFINITION('design','',#{form},#{E($"PRODUCT_DEFINITION_CONTEXT('part definition',#{app},'design')")})");
            int shape = E($"PRODUCT_DEFINITION_SHAPE('','',#{def})");
            int len = E("(LENGTH_UNIT()NAMED_UNIT(*)SI_UNIT($,.METRE.))");
            int ang = E("(NAMED_UNIT(*)PLANE_ANGLE_UNIT()SI_UNIT($,.RADIAN.))");
            int sol = E("(NAMED_UNIT(*)SI_UNIT($,.STERADIAN.)SOLID_ANGLE_UNIT())");
            int unc = E($"UNCERTAINTY_MEASURE_WITH_UNIT(LENGTH_MEASURE({R(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)}),#{len},'distance_accuracy_value','confusion accuracy')");
            int ctx = E($"(GEOMETRIC_REPRESENTATION_CONTEXT(3)GLOBAL_UNCERTAINTY_ASSIGNED_CONTEXT((#{unc}))GLOBAL_UNIT_ASSIGNED_CONTEXT((#{len},#{ang},#{sol}))REPRESENTATION_CONTEXT('',''))");
            int world = E($"AXIS2_PLACEMENT_3D('',#{E(P(Point3d.Origin))},#{E(D(Vector3d.ZAxis))},#{E(D(Vector3d.XAxis))})");

            var shells = new List<int>();
            foreach (var brep in breps)
            {
                var vertices = new Dictionary<Point3d, int>(); var edges = new Dictionary<(int, int), int>(); var faces = new List<int>();
                int V(Point3d p) { if (!vertices.TryGetValue(p, out var id)) vertices[p] = id = E($"VERTEX_POINT('',#{E(P(p))})"); return id; }
                foreach (var face in brep.Faces)
                {
                    var loop = face.Loop.Where((p, i) => p != face.Loop[(i + 1) % face.Loop.Count]).ToList();
                    var n = face.NormalAt();
                    if (loop.Count < 3 || !n.IsValid || n.IsTiny()) continue;
                    var oriented = new List<int>();
                    for (int i = 0; i < loop.Count; i++)
                    {
                        Point3d a = loop[i], b = loop[(i + 1) % loop.Count]; int va = V(a), vb = V(b);
                        if (!edges.TryGetValue((vb, va), out var edge))
                        {
                            if (!edges.TryGetValue((va, vb), out edge))
                            {
                                var d = b - a; var l = d.Length; d.Unitize();
                                int line = E($"LINE('',#{E(P(a))},#{E($"VECTOR('',#{E(D(d))},{R(l)})")})");
                                edges[(va, vb)] = edge = E($"EDGE_CURVE('',#{va},#{vb},#{line},.T.)");
                            }
                            oriented.Add(E($"ORIENTED_EDGE('',*,*,#{edge},.T.)"));
                        }
                        else oriented.Add(E($"ORIENTED_EDGE('',*,*,#{edge},.F.)"));
                    }
                    var x = loop[1] - loop[0]; x -= n * (x * n); x.Unitize();
                    int plane = E($"PLANE('',#{E($"AXIS2_PLACEMENT_3D('',#{E(P(loop[0]))},#{E(D(n))},#{E(D(x))})")})");
                    int bound = E($"FACE_OUTER_BOUND('',#{E($"EDGE_LOOP('',{L(oriented)})")},.T.)");
                    faces.Add(E($"ADVANCED_FACE('',(#{bound}),#{plane},.T.)"));
                }
                if (faces.Count > 0) shells.Add(E($"OPEN_SHELL('',{L(faces)})"));
            }
            int model = E($"SHELL_BASED_SURFACE_MODEL('',{L(shells)})");
            int rep = E($"MANIFOLD_SURFACE_SHAPE_REPRESENTATION('',(#{world},#{model}),#{ctx})");
            E($"SHAPE_DEFINITION_REPRESENTATION(#{shape},#{rep})");

            var sb = new StringBuilder();
            sb.Append("ISO-10303-21;\nHEADER;\nFILE_DESCRIPTION(('planar faces'),'2;1');\n");
            sb.Append($"FILE_NAME('{Path.GetFileName(path).Replace("'", "''")}','{DateTime.UtcNow:yyyy-MM-ddTHH:mm:ss}',(''),(''),'','','');\n");
            sb.Append("FILE_SCHEMA(('AUTOMOTIVE_DESIGN { 1 0 10303 214 1 1 1 1 }'));\nENDSEC;\nDATA;\n");
            for (int i = 0; i < data.Count; i++) sb.Append('#').Append(i + 1).Append('=').Append(data[i]).Append(";\n");
            sb.Append("ENDSEC;\nEND-ISO-10303-21;\n");
            File.WriteAllText(path, sb.ToString());
        }
    }
}

namespace Rhino.DocObjects
{
    public class RhinoObject
    {
        internal RhinoObject(GeometryBase geometry) { Geometry = geometry; }
        public Guid Id { get; } = Guid.NewGuid();
        public GeometryBase Geometry { get; }
        /// <summary>
        /// This is a bool property with an internal setter here. RhinoCommon's RhinoObject reports
        /// selection through IsSelected(checkSubObjects), which returns an int, and selects through
        /// its own methods.
        /// </summary>
        public bool IsSelected { get; internal set; }
    }
}

namespace Rhino.DocObjects.Tables
{
    /// <summary>The document's objects, in the order added.</summary>
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        readonly List<RhinoObject> _objects = new List<RhinoObject>();
        public int Count => _objects.Count;
        public Guid AddBrep(Brep brep) { if (brep == null) return Guid.Empty; var o = new RhinoObject(brep.DuplicateBrep()); _objects.Add(o); return o.Id; }
        public int UnselectAll() { int n = _objects.Count(o => o.IsSelected); foreach (var o in _objects) o.IsSelected = false; return n; }
        public int Select(IEnumerable<Guid> objectIds)
        {
            var ids = new HashSet<Guid>(objectIds); int n = 0;
            foreach (var o in _objects.Where(o => ids.Contains(o.Id))) { o.IsSelected = true; n++; }
            return n;
        }
        public bool Delete(Guid objectId, bool quiet) => _objects.RemoveAll(o => o.Id == objectId) > 0;
        public IEnumerator<RhinoObject> GetEnumerator() => _objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
