// Stand-in for Grasshopper's parameters (Grasshopper.Kernel.Parameters) and the parameter managers.
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list, tree }
    public enum GH_ParameterSide { Input, Output }

    public interface IGH_Param : IGH_DocumentObject
    {
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
        IList<IGH_Param> Sources { get; }
        int SourceCount { get; }
        IGH_Structure VolatileData { get; }
        int VolatileDataCount { get; }
        Type Type { get; }
        IGH_DocumentObject Owner { get; set; }
        void AddSource(IGH_Param source);
        void RemoveAllSources();
        void ClearData();
        void AddVolatileData(GH_Path path, object data);
        bool HasPersistentData { get; }
        void CollectData();
    }

    public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param where T : class, IGH_Goo
    {
        protected GH_Structure<T> m_data = new GH_Structure<T>();
        protected GH_Param(string name, string nickname, string description, string category, string subcategory, GH_ParamAccess access)
            : base(name, nickname, description, category, subcategory) { Access = access; }
        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }
        public IList<IGH_Param> Sources { get; } = new List<IGH_Param>();
        public int SourceCount => Sources.Count;
        public GH_Structure<T> VolatileData => m_data;
        IGH_Structure IGH_Param.VolatileData => m_data;
        public int VolatileDataCount => m_data.DataCount;
        public Type Type => typeof(T);
        public IGH_DocumentObject Owner { get; set; }
        public virtual bool HasPersistentData => false;
        public void AddSource(IGH_Param source) { if (!Sources.Contains(source)) Sources.Add(source); }
        public void RemoveAllSources() => Sources.Clear();
        public void ClearData() => m_data.Clear();
        public void AddVolatileData(GH_Path path, object data)
        {
            if (data == null) { m_data.Append(null, path); return; }
            if (GH_Convert.TryConvert(data, out T goo)) m_data.Append(goo, path);
            else AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {data.GetType().Name} to {typeof(T).Name}");
        }
        /// <summary>Gathers the wired sources' data, or the persistent data when nothing is wired.</summary>
        public virtual void CollectData()
        {
            m_data.Clear();
            // Source data is carried across with its paths unchanged, while Grasshopper also
            // applies the parameter's data mapping, such as flatten and graft, at this step.
            if (Sources.Count > 0)
            {
                foreach (var s in Sources)
                    foreach (var p in s.VolatileData.Paths)
                        foreach (var item in s.VolatileData.get_Branch(p)) AddVolatileData(p, item);
            }
            else CollectPersistentData();
        }
        protected virtual void CollectPersistentData() { }
        /// <summary>
        /// In this stub the Guid comes from the .NET type's GUID, while each of Grasshopper's
        /// built-in parameters returns its own fixed Guid.
        /// </summary>
        public override Guid ComponentGuid => GetType().GUID;
    }

    /// <summary>An input whose persistent data is stored with the document.</summary>
    public interface IGH_PersistentData
    {
        void SetPersistentData(params object[] values);
        /// <summary>
        /// SaveData and LoadData use this stub's own text format, with one described value per
        /// line, while Grasshopper keeps persistent data as typed items in the parameter's chunk.
        /// </summary>
        string SaveData();
        void LoadData(string data);
    }

    public abstract class GH_PersistentParam<T> : GH_Param<T>, IGH_PersistentData where T : class, IGH_Goo
    {
        public virtual string SaveData() => string.Join("\n", PersistentData.AllData(true).Select(g => GH_Convert.Describe(g.ScriptVariable())));
        /// <summary>
        /// Empty text loads as no values and so clears the persistent data. Otherwise each line
        /// becomes one value, so text with two line breaks gives three values.
        /// </summary>
        public virtual void LoadData(string data) => SetPersistentData(data.Length == 0 ? new object[0] : data.Split('\n'));
        protected GH_PersistentParam(string name, string nickname, string description, string category, string subcategory, GH_ParamAccess access = GH_ParamAccess.item)
            : base(name, nickname, description, category, subcategory, access) { }
        public GH_Structure<T> PersistentData { get; } = new GH_Structure<T>();
        public override bool HasPersistentData => !PersistentData.IsEmpty;
        public void SetPersistentData(params object[] values)
        {
            PersistentData.Clear();
            foreach (var v in values)
            {
                if (v is System.Collections.IEnumerable e && !(v is string)) { foreach (var x in e) Add(x); }
                else Add(v);
            }
            void Add(object o) { if (GH_Convert.TryConvert(o, out T g)) PersistentData.Append(g, new GH_Path(0)); }
        }
        public void ClearPersistentData() => PersistentData.Clear();
        protected override void CollectPersistentData()
        {
            foreach (var p in PersistentData.Paths) m_data.AppendRange(PersistentData.get_Branch(p).Select(g => (T)g?.Duplicate()), p);
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    using Grasshopper.Kernel;

    public class Param_Number : GH_PersistentParam<GH_Number> { public Param_Number() : base("Number", "Num", "Numbers", "Params", "Primitive") { } }
    public class Param_Integer : GH_PersistentParam<GH_Integer> { public Param_Integer() : base("Integer", "Int", "Integers", "Params", "Primitive") { } }
    public class Param_Boolean : GH_PersistentParam<GH_Boolean> { public Param_Boolean() : base("Boolean", "Bool", "Booleans", "Params", "Primitive") { } }
    public class Param_String : GH_PersistentParam<GH_String> { public Param_String() : base("Text", "Txt", "Text", "Params", "Primitive") { } }
    public class Param_FilePath : GH_PersistentParam<GH_String> { public Param_FilePath() : base("File Path", "File", "File paths", "Params", "Primitive") { } }
    public class Param_Point : GH_PersistentParam<GH_Point> { public Param_Point() : base("Point", "Pt", "Points", "Params", "Geometry") { } }
    public class Param_Vector : GH_PersistentParam<GH_Vector> { public Param_Vector() : base("Vector", "Vec", "Vectors", "Params", "Geometry") { } }
    public class Param_Box : GH_PersistentParam<GH_Box> { public Param_Box() : base("Box", "Box", "Boxes", "Params", "Geometry") { } }
    public class Param_Mesh : GH_PersistentParam<GH_Mesh> { public Param_Mesh() : base("Mesh", "M", "Meshes", "Params", "Geometry") { } }
    public class Param_Brep : GH_PersistentParam<GH_Brep> { public Param_Brep() : base("Brep", "B", "Breps", "Params", "Geometry") { } }
    public class Param_Curve : GH_PersistentParam<GH_Curve> { public Param_Curve() : base("Curve", "Crv", "Curves", "Params", "Geometry") { } }
    public class Param_Line : GH_PersistentParam<GH_Line> { public Param_Line() : base("Line", "Ln", "Lines", "Params", "Geometry") { } }
    public class Param_Plane : GH_PersistentParam<GH_Plane> { public Param_Plane() : base("Plane", "Pln", "Planes", "Params", "Geometry") { } }
    public class Param_Interval : GH_PersistentParam<GH_Interval> { public Param_Interval() : base("Domain", "Dom", "Domains", "Params", "Primitive") { } }
    public class Param_Colour : GH_PersistentParam<GH_Colour> { public Param_Colour() : base("Colour", "Col", "Colours", "Params", "Primitive") { } }
    /// <summary>
    /// This parameter is typed on IGH_Goo here, while Grasshopper's Param_Geometry holds
    /// IGH_GeometricGoo.
    /// </summary>
    public class Param_Geometry : GH_PersistentParam<IGH_Goo> { public Param_Geometry() : base("Geometry", "Geo", "Geometry", "Params", "Geometry") { } }
    public class Param_GenericObject : GH_PersistentParam<IGH_Goo> { public Param_GenericObject() : base("Data", "D", "Data", "Params", "Primitive") { } }
}

namespace Grasshopper.Kernel
{
    public abstract class GH_ParamManager
    {
        protected readonly GH_Component Owner;
        protected readonly List<IGH_Param> List;
        internal GH_ParamManager(GH_Component owner, List<IGH_Param> list) { Owner = owner; List = list; }
        public int ParamCount => List.Count;
        public IGH_Param this[int i] => List[i];
        public int AddParameter(IGH_Param p) { p.Owner = Owner; List.Add(p); return List.Count - 1; }
        public int AddParameter(IGH_Param p, string name, string nick, string desc, GH_ParamAccess access)
        {
            p.Name = name; p.NickName = nick; p.Description = desc; p.Access = access; return AddParameter(p);
        }
        protected int Add<P>(string name, string nick, string desc, GH_ParamAccess access, object[] defaults) where P : IGH_Param, new()
        {
            var p = new P(); int i = AddParameter(p, name, nick, desc, access);
            if (defaults != null) ((IGH_PersistentData)p).SetPersistentData(defaults);
            return i;
        }
        /// <summary>
        /// Only these types have Add methods here, while Grasshopper's managers can also add
        /// colour, plane, line, domain and other parameters.
        /// </summary>
        public int AddNumberParameter(string n, string k, string d, GH_ParamAccess a) => Add<Parameters.Param_Number>(n, k, d, a, null);
        public int AddIntegerParameter(string n, string k, string d, GH_ParamAccess a) => Add<Parameters.Param_Integer>(n, k, d, a, null);
        public int AddBooleanParameter(string n, string k, string d, GH_ParamAccess a) => Add<Parameters.Param_Boolean>(n, k, d, a, null);
        public int AddTextParameter(string n, string k, string d, GH_ParamAccess a) => Add<Parameters.Param_String>(n, k, d, a, null);
        public int AddPointParameter(string n, string k, string d, GH_ParamAccess a) => Add<Parameters.Param_Point>(n, k, d, a, null);
        public int AddVectorParameter(string n, string k, string d, GH_ParamAccess a) => Add<Parameters.Param_Vector>(n, k, d, a, null);
        public int AddBoxParameter(string n, string k, string d, GH_ParamAccess a) => Add<Parameters.Param_Box>(n, k, d, a, null);
        public int AddMeshParameter(string n, string k, string d, GH_ParamAccess a) => Add<Parameters.Param_Mesh>(n, k, d, a, null);
        public int AddBrepParameter(string n, string k, string d, GH_ParamAccess a) => Add<Parameters.Param_Brep>(n, k, d, a, null);
        public int AddCurveParameter(string n, string k, string d, GH_ParamAccess a) => Add<Parameters.Param_Curve>(n, k, d, a, null);
        public int AddGenericParameter(string n, string k, string d, GH_ParamAccess a) => Add<Parameters.Param_GenericObject>(n, k, d, a, null);
    }

    // Grasshopper nests the two managers in GH_Component (GH_Component.GH_InputParamManager).
    public abstract partial class GH_Component
    {
    public class GH_InputParamManager : GH_ParamManager
    {
        internal GH_InputParamManager(GH_Component owner) : base(owner, owner.Params.Input) { }
        static object[] D(object v) => new[] { v };
        public int AddNumberParameter(string n, string k, string d, GH_ParamAccess a, double v) => Add<Parameters.Param_Number>(n, k, d, a, D(v));
        public int AddNumberParameter(string n, string k, string d, GH_ParamAccess a, IEnumerable<double> v) => Add<Parameters.Param_Number>(n, k, d, a, v.Cast<object>().ToArray());
        public int AddIntegerParameter(string n, string k, string d, GH_ParamAccess a, int v) => Add<Parameters.Param_Integer>(n, k, d, a, D(v));
        public int AddIntegerParameter(string n, string k, string d, GH_ParamAccess a, IEnumerable<int> v) => Add<Parameters.Param_Integer>(n, k, d, a, v.Cast<object>().ToArray());
        public int AddBooleanParameter(string n, string k, string d, GH_ParamAccess a, bool v) => Add<Parameters.Param_Boolean>(n, k, d, a, D(v));
        public int AddTextParameter(string n, string k, string d, GH_ParamAccess a, string v) => Add<Parameters.Param_String>(n, k, d, a, D(v));
        public int AddPointParameter(string n, string k, string d, GH_ParamAccess a, Rhino.Geometry.Point3d v) => Add<Parameters.Param_Point>(n, k, d, a, D(v));
        public int AddVectorParameter(string n, string k, string d, GH_ParamAccess a, Rhino.Geometry.Vector3d v) => Add<Parameters.Param_Vector>(n, k, d, a, D(v));
    }

    public class GH_OutputParamManager : GH_ParamManager
    {
        internal GH_OutputParamManager(GH_Component owner) : base(owner, owner.Params.Output) { }
    }
    }
}
