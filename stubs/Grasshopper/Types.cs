// Stand-in for Grasshopper's goo types (Grasshopper.Kernel.Types) and the casting rules between them.
using System;
using System.Collections;
using System.Globalization;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    /// <summary>
    /// Grasshopper's IGH_Goo also carries TypeDescription, IsValidWhyNot, EmitProxy and the read
    /// and write members for saving. This stub has only these six members.
    /// </summary>
    public interface IGH_Goo
    {
        bool IsValid { get; }
        string TypeName { get; }
        object ScriptVariable();
        bool CastTo<Q>(out Q target);
        bool CastFrom(object source);
        IGH_Goo Duplicate();
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected T m_value;
        protected GH_Goo() { }
        protected GH_Goo(T value) { m_value = value; }
        public virtual T Value { get => m_value; set => m_value = value; }
        /// <summary>
        /// Grasshopper leaves IsValid abstract, so each goo type supplies its own test. Here the
        /// default is only a null check, so a goo holding any value type, such as Interval or Line,
        /// always counts as valid.
        /// </summary>
        public virtual bool IsValid => m_value != null;
        public virtual string TypeName => typeof(T).Name;
        public virtual string TypeDescription => TypeName;
        public virtual object ScriptVariable() => m_value;
        public virtual bool CastTo<Q>(out Q target) => GH_Convert.TryConvert(m_value, out target);
        public virtual bool CastFrom(object source)
        {
            if (GH_Convert.TryConvert(source, out T v)) { m_value = v; return true; }
            return false;
        }
        /// <summary>
        /// MemberwiseClone is shallow, so a duplicated GH_Mesh, GH_Brep or GH_Curve here shares the
        /// same geometry object as the original. Grasshopper's geometric goo duplicates the
        /// geometry itself.
        /// </summary>
        public virtual IGH_Goo Duplicate() => (IGH_Goo)MemberwiseClone();
        public override string ToString() => GH_Convert.Describe(m_value);
    }

    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper() { }
        public GH_ObjectWrapper(object value) : base(value is IGH_Goo g ? g.ScriptVariable() : value) { }
    }

    public class GH_Number : GH_Goo<double> { public GH_Number() { } public GH_Number(double v) : base(v) { } public override bool IsValid => true; }
    public class GH_Integer : GH_Goo<int> { public GH_Integer() { } public GH_Integer(int v) : base(v) { } public override bool IsValid => true; }
    public class GH_Boolean : GH_Goo<bool> { public GH_Boolean() { } public GH_Boolean(bool v) : base(v) { } public override bool IsValid => true; }
    public class GH_String : GH_Goo<string> { public GH_String() { } public GH_String(string v) : base(v) { } }
    public class GH_Point : GH_Goo<Point3d> { public GH_Point() { } public GH_Point(Point3d v) : base(v) { } public override bool IsValid => m_value.IsValid; }
    public class GH_Vector : GH_Goo<Vector3d> { public GH_Vector() { } public GH_Vector(Vector3d v) : base(v) { } public override bool IsValid => m_value.IsValid; }
    public class GH_Box : GH_Goo<Box> { public GH_Box() { } public GH_Box(Box v) : base(v) { } public override bool IsValid => m_value.IsValid; }
    public class GH_Mesh : GH_Goo<Mesh> { public GH_Mesh() { } public GH_Mesh(Mesh v) : base(v) { } }
    public class GH_Brep : GH_Goo<Brep> { public GH_Brep() { } public GH_Brep(Brep v) : base(v) { } }
    public class GH_Curve : GH_Goo<Curve> { public GH_Curve() { } public GH_Curve(Curve v) : base(v) { } }
    public class GH_Line : GH_Goo<Line> { public GH_Line() { } public GH_Line(Line v) : base(v) { } }
    public class GH_Colour : GH_Goo<System.Drawing.Color> { public GH_Colour() { } public GH_Colour(System.Drawing.Color v) : base(v) { } }
    public class GH_Interval : GH_Goo<Interval> { public GH_Interval() { } public GH_Interval(Interval v) : base(v) { } }
    public class GH_Plane : GH_Goo<Plane> { public GH_Plane() { } public GH_Plane(Plane v) : base(v) { } }
}

namespace Grasshopper.Kernel
{
    using Grasshopper.Kernel.Types;

    /// <summary>Grasshopper's conversions: unwraps goo, converts numbers, text and geometry.</summary>
    public static partial class GH_Convert
    {
        public static object Unwrap(object o) => o is IGH_Goo g ? g.ScriptVariable() : o;

        public static bool TryConvert<T>(object source, out T target)
        {
            target = default;
            if (source is T direct) { target = direct; return true; }
            var raw = Unwrap(source);
            if (raw is T t) { target = t; return true; }
            if (raw == null) return false;
            var type = typeof(T);
            if (typeof(IGH_Goo).IsAssignableFrom(type))
            {
                if (type.IsAbstract || type.IsInterface) { target = (T)ToGoo(raw); return true; }
                var goo = (IGH_Goo)Activator.CreateInstance(type);
                if (!goo.CastFrom(raw)) return false;
                target = (T)goo; return true;
            }
            if (!TryConvertRaw(raw, type, out var r)) return false;
            target = (T)r; return true;
        }

        static bool TryConvertRaw(object raw, Type type, out object result)
        {
            result = null;
            var inv = CultureInfo.InvariantCulture;
            try
            {
                if (type == typeof(string)) { result = Describe(raw); return true; }
                if (type == typeof(double) || type == typeof(int) || type == typeof(float) || type == typeof(long))
                {
                    double d;
                    if (raw is string s) { if (!double.TryParse(s.Trim(), NumberStyles.Float, inv, out d)) return false; }
                    else if (raw is bool b) d = b ? 1 : 0;
                    else if (raw is IConvertible) d = Convert.ToDouble(raw, inv);
                    else return false;
                    result = type == typeof(double) ? d : type == typeof(float) ? (float)d : type == typeof(long) ? (object)(long)Math.Round(d) : (int)Math.Round(d);
                    return true;
                }
                if (type == typeof(bool))
                {
                    if (raw is string s) { if (bool.TryParse(s.Trim(), out var bb)) { result = bb; return true; } if (double.TryParse(s, NumberStyles.Float, inv, out var dd)) { result = dd != 0; return true; } return false; }
                    if (raw is IConvertible) { result = Convert.ToDouble(raw, inv) != 0; return true; }
                    return false;
                }
                if (type == typeof(Vector3d) && raw is Point3d p) { result = new Vector3d(p); return true; }
                if (type == typeof(Point3d) && raw is Vector3d v) { result = new Point3d(v); return true; }
                if (type == typeof(Brep) && raw is Box bx) { result = Brep.CreateFromBox(bx); return true; }
                if (type == typeof(Brep) && raw is Mesh m) { result = Brep.CreateFromMesh(m, true); return true; }
                if (type == typeof(Mesh) && raw is Box mb) { result = Mesh.CreateFromBox(mb, 1, 1, 1); return true; }
                if (type == typeof(Mesh) && raw is Brep br) { result = Mesh.CreateFromBrep(br)?[0]; return result != null; }
                if ((type == typeof(GeometryBase)) && raw is Box gb) { result = Brep.CreateFromBox(gb); return true; }
                if (type == typeof(Curve) && raw is Line ln) { result = new LineCurve(ln); return true; }
                if (type == typeof(Box) && raw is BoundingBox bb2) { result = new Box(bb2); return true; }
                if (type.IsEnum && raw is string es) { result = Enum.Parse(type, es, true); return true; }
                if (type.IsEnum && raw is IConvertible) { result = Enum.ToObject(type, Convert.ToInt32(raw, inv)); return true; }
            }
            catch (Exception) { return false; }
            return false;
        }

        /// <summary>Wraps a raw value in the goo that Grasshopper would give it.</summary>
        public static IGH_Goo ToGoo(object o)
        {
            switch (o)
            {
                case null: return null;
                case IGH_Goo g: return g;
                case double d: return new GH_Number(d);
                case float f: return new GH_Number(f);
                case int i: return new GH_Integer(i);
                case bool b: return new GH_Boolean(b);
                case string s: return new GH_String(s);
                case Point3d p: return new GH_Point(p);
                case Vector3d v: return new GH_Vector(v);
                case Box bx: return new GH_Box(bx);
                case Mesh m: return new GH_Mesh(m);
                case Brep br: return new GH_Brep(br);
                case Curve c: return new GH_Curve(c);
                case Line l: return new GH_Line(l);
                default: return new GH_ObjectWrapper(o);
            }
        }

        /// <summary>Text for a value: its own ToString, or its public properties when it has none.</summary>
        public static string Describe(object o)
        {
            if (o == null) return "<null>";
            if (o is string s) return s;
            if (o is double d) return d.ToString("R", CultureInfo.InvariantCulture);
            if (o is float f) return f.ToString("R", CultureInfo.InvariantCulture);
            if (o is IFormattable fm) return fm.ToString(null, CultureInfo.InvariantCulture);
            var t = o.GetType();
            var own = t.GetMethod("ToString", Type.EmptyTypes);
            if (own != null && own.DeclaringType != typeof(object) && own.DeclaringType != typeof(ValueType)) return o.ToString();
            var parts = new System.Collections.Generic.List<string>();
            foreach (var prop in t.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
            {
                if (prop.GetIndexParameters().Length > 0) continue;
                object v; try { v = prop.GetValue(o); } catch { continue; }
                string text = v is IEnumerable e && !(v is string) ? "[" + string.Join(", ", Items(e)) + "]" : Describe(v);
                parts.Add(prop.Name + "=" + text);
            }
            return t.Name + " { " + string.Join(", ", parts) + " }";
        }

        static System.Collections.Generic.IEnumerable<string> Items(IEnumerable e)
        {
            int n = 0;
            foreach (var x in e) { if (n++ == 12) { yield return "…"; yield break; } yield return Describe(x); }
        }
    }
}
