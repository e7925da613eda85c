// Stand-in for Grasshopper's kernel: document objects, components, the document that solves them,
// the component server and the plug-in load classes. Grasshopper's data rules hold here: an empty
// non-optional input means no solve, GetData leaves its ref untouched when there is no data, and
// expired components and scheduled work run after the current solution.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public enum GH_Exposure { hidden = 0, primary = 2, secondary = 4, tertiary = 8, quarternary = 16, quinary = 32, senary = 64, septenary = 128, obscure = 65536 }
    public enum GH_RuntimeMessageLevel { Blank, Remark, Warning, Error }
    public enum GH_LoadingInstruction { Proceed, Abort }
    public enum GH_ObjectResponse { Ignore, Capture, Release, Handled }
    public enum GH_ObjectEventType { NickName, Icon, IconDisplayMode, Layout, Options, Sources, Enabled, Preview, Selected, PersistentData, DataMapping }
    public enum GH_SolutionState { Unknown, Solving, Completed }

    public interface IGH_DocumentObject
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        string Category { get; set; }
        string SubCategory { get; set; }
        Guid InstanceGuid { get; }
        Guid ComponentGuid { get; }
        GH_Document OnPingDocument();
    }

    public abstract class GH_InstanceDescription
    {
        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
    }

    public abstract class GH_DocumentObject : GH_InstanceDescription, IGH_DocumentObject
    {
        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name; NickName = nickname; Description = description; Category = category; SubCategory = subCategory;
        }
        public Guid InstanceGuid { get; internal set; } = Guid.NewGuid();
        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;
        public Bitmap Icon_24x24 => Icon;
        internal GH_Document Document;
        public virtual GH_Document OnPingDocument() => Document ?? (this is IGH_Param p && p.Owner is GH_DocumentObject o ? o.OnPingDocument() : null);
        protected IGH_Attributes m_attributes;
        public IGH_Attributes Attributes { get { if (m_attributes == null) CreateAttributes(); return m_attributes; } set => m_attributes = value; }
        public virtual void CreateAttributes() { m_attributes = new GH_Attributes<GH_DocumentObject>(this); }
        public virtual void AddedToDocument(GH_Document document) { }
        public virtual void OnDisplayExpired(bool redraw) { }
        /// <summary>
        /// This stub does nothing here, while Grasshopper records an undo event in the owning
        /// document.
        /// </summary>
        public void RecordUndoEvent(string name) { }
        public virtual void OnAttributesChanged() { }
        public virtual void OnObjectChanged(GH_ObjectEventType eventType) { }
        public virtual void RemovedFromDocument(GH_Document document) { }
        public virtual void ExpireSolution(bool recompute)
        {
            var doc = OnPingDocument();
            if (doc == null) return;
            doc.Expire(this);
            if (recompute) doc.ScheduleSolution(1);
        }
        /// <summary>
        /// This stub writes and reads nothing here, while Grasshopper's document objects store
        /// their names and instance Guid in the chunk.
        /// </summary>
        public virtual bool Write(GH_IWriter writer) => true;
        public virtual bool Read(GH_IReader reader) => true;
        /// <summary>
        /// Only the additional items are added here, while Grasshopper first adds its standard
        /// items, such as the preview and enable toggles.
        /// </summary>
        public virtual bool AppendMenuItems(ToolStripDropDown menu) { AppendAdditionalMenuItems(menu); return true; }
        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text) => Menu_AppendItem(menu, text, null, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click) => Menu_AppendItem(menu, text, click, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled) => Menu_AppendItem(menu, text, click, enabled, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled, bool @checked)
        {
            var item = new ToolStripMenuItem(text) { Enabled = enabled, Checked = @checked };
            if (click != null) item.Click += click;
            menu?.Items.Add(item);
            return item;
        }
        /// <summary>
        /// This stub ignores the icon, while Grasshopper sets it as the item's image.
        /// </summary>
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, Image icon, bool enabled, bool @checked)
            => Menu_AppendItem(menu, text, click, enabled, @checked);
        public static ToolStripSeparator Menu_AppendSeparator(ToolStrip menu) { var s = new ToolStripSeparator(); menu?.Items.Add(s); return s; }
        public override string ToString() => Name;
    }

    public abstract class GH_ActiveObject : GH_DocumentObject
    {
        readonly List<(GH_RuntimeMessageLevel Level, string Text)> _messages = new List<(GH_RuntimeMessageLevel, string)>();
        protected GH_ActiveObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }
        public bool Locked { get; set; }
        public bool Hidden { get; set; }
        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) { lock (_messages) _messages.Add((level, text)); }
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) { lock (_messages) return _messages.Where(m => m.Level == level).Select(m => m.Text).ToList(); }
        public GH_RuntimeMessageLevel RuntimeMessageLevel { get { lock (_messages) return _messages.Count == 0 ? GH_RuntimeMessageLevel.Blank : _messages.Max(m => m.Level); } }
        public virtual void ClearRuntimeMessages() { lock (_messages) _messages.Clear(); }
    }

    public partial interface IGH_Component : IGH_DocumentObject { }

    public class GH_ComponentParamServer
    {
        readonly GH_Component _owner;
        internal GH_ComponentParamServer(GH_Component owner) { _owner = owner; }
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
        public bool RegisterInputParam(IGH_Param p) { p.Owner = _owner; Input.Add(p); return true; }
        public bool RegisterInputParam(IGH_Param p, int index) { p.Owner = _owner; Input.Insert(Math.Min(index, Input.Count), p); return true; }
        public bool RegisterOutputParam(IGH_Param p) { p.Owner = _owner; Output.Add(p); return true; }
        public bool RegisterOutputParam(IGH_Param p, int index) { p.Owner = _owner; Output.Insert(Math.Min(index, Output.Count), p); return true; }
        public bool UnregisterInputParameter(IGH_Param p) => UnregisterInputParameter(p, true);
        public bool UnregisterInputParameter(IGH_Param p, bool isolate) { if (isolate) p.RemoveAllSources(); return Input.Remove(p); }
        public bool UnregisterOutputParameter(IGH_Param p) => UnregisterOutputParameter(p, true);
        public bool UnregisterOutputParameter(IGH_Param p, bool isolate)
        {
            if (isolate) _owner.OnPingDocument()?.Isolate(p);
            return Output.Remove(p);
        }
        public void OnParametersChanged() { }
        public int IndexOfInputParam(string name) => Input.FindIndex(p => p.Name == name);
        public int IndexOfOutputParam(string name) => Output.FindIndex(p => p.Name == name);
        public IEnumerable<IGH_Param> this[GH_ParameterSide side] => side == GH_ParameterSide.Input ? Input : Output;
    }

    public interface IGH_VariableParameterComponent
    {
        bool CanInsertParameter(GH_ParameterSide side, int index);
        bool CanRemoveParameter(GH_ParameterSide side, int index);
        IGH_Param CreateParameter(GH_ParameterSide side, int index);
        bool DestroyParameter(GH_ParameterSide side, int index);
        void VariableParameterMaintenance();
    }

    public interface IGH_PreviewArgs { Rhino.Display.DisplayPipeline Display { get; } }

    public abstract partial class GH_Component : GH_ActiveObject, IGH_Component
    {
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            Params = new GH_ComponentParamServer(this);
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }
        public GH_ComponentParamServer Params { get; }
        public string Message { get; set; }
        public int RunCount { get; private set; }
        protected internal abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected internal abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);
        protected virtual void BeforeSolveInstance() { }
        protected virtual void AfterSolveInstance() { }
        public virtual void ComputeData() => GH_Solver.Compute(this);
        internal void RunSolveInstance(IGH_DataAccess da) => SolveInstance(da);
        internal void RunBefore() { RunCount = 0; BeforeSolveInstance(); }
        internal void RunAfter() => AfterSolveInstance();
        internal void CountRun() => RunCount++;
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu) => AppendAdditionalComponentMenuItems(menu);
        protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) { }
        /// <summary>
        /// This stub draws nothing, while Grasshopper's default draws a preview of the component's
        /// output data.
        /// </summary>
        public virtual void DrawViewportMeshes(IGH_PreviewArgs args) { }
        public virtual void DrawViewportWires(IGH_PreviewArgs args) { }
        public virtual Rhino.Geometry.BoundingBox ClippingBox => Rhino.Geometry.BoundingBox.Empty;
        public override void CreateAttributes() { m_attributes = new Attributes.GH_ComponentAttributes(this); }
        /// <summary>Stores the inputs' persistent data by position, as the document keeps it.</summary>
        public override bool Write(GH_IWriter writer)
        {
            // Each persistent input is saved as one text item keyed by its position, so two number
            // inputs give input0 and input1, whereas Grasshopper writes a child chunk per
            // parameter. Even an input with no persistent data is written, as empty text.
            for (int i = 0; i < Params.Input.Count; i++)
                if (Params.Input[i] is IGH_PersistentData p) writer.SetString("input" + i, p.SaveData());
            return true;
        }
        public override bool Read(GH_IReader reader)
        {
            // Items are read back by the same position key, and positions with no stored item are
            // skipped, so those inputs keep their registered defaults. An item saved as empty text
            // clears the input's persistent data.
            for (int i = 0; i < Params.Input.Count; i++)
                if (Params.Input[i] is IGH_PersistentData p && reader.ItemExists("input" + i)) p.LoadData(reader.GetString("input" + i));
            return true;
        }
    }

    public interface IGH_DataAccess
    {
        int Iteration { get; }
        bool GetData<T>(int index, ref T destination);
        bool GetData<T>(string name, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataList<T>(string name, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool GetDataTree<T>(string name, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int index, object data);
        bool SetData(string name, object data);
        bool SetDataList(int index, System.Collections.IEnumerable data);
        bool SetDataList(string name, System.Collections.IEnumerable data);
        bool SetDataTree(int index, IGH_Structure tree);
        bool SetDataTree(int index, IGH_DataTree tree);
        void AbortComponentSolution();
    }
}
