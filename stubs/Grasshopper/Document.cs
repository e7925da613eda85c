// Stand-in for Grasshopper's document, canvas, attributes, component server and plug-in load
// classes. The document solves its objects in wire order; expired objects, scheduled solutions
// and RhinoApp.InvokeOnUiThread work run after the current solution, until nothing is left.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using Grasshopper.Kernel;

namespace Grasshopper.Kernel
{
    public partial class GH_Document
    {
        readonly List<IGH_DocumentObject> _objects = new List<IGH_DocumentObject>();
        readonly HashSet<IGH_DocumentObject> _expired = new HashSet<IGH_DocumentObject>();
        readonly List<GH_ScheduleDelegate> _callbacks = new List<GH_ScheduleDelegate>();
        int _scheduled;
        public delegate void GH_ScheduleDelegate(GH_Document doc);

        public IList<IGH_DocumentObject> Objects => _objects;
        public int ObjectCount => _objects.Count;
        public GH_SolutionState SolutionState { get; private set; } = GH_SolutionState.Completed;
        public string FilePath { get; set; }
        public bool Enabled { get; set; } = true;

        public bool AddObject(IGH_DocumentObject obj, bool update)
        {
            if (obj is GH_DocumentObject d) { d.Document = this; d.AddedToDocument(this); }
            _objects.Add(obj); lock (_expired) _expired.Add(obj);
            return true;
        }
        /// <summary>
        /// The index is ignored here and the object goes to the end of the list, unlike
        /// Grasshopper, which inserts it at that position.
        /// </summary>
        public bool AddObject(IGH_DocumentObject obj, bool update, int index) => AddObject(obj, update);
        public bool RemoveObject(IGH_DocumentObject obj, bool update)
        {
            if (obj is GH_DocumentObject d) { d.RemovedFromDocument(this); d.Document = null; }
            if (obj is GH_Component c) foreach (var o in c.Params.Output) Isolate(o);
            return _objects.Remove(obj);
        }
        /// <summary>
        /// topLevelOnly is ignored and only the top-level objects are searched, unlike Grasshopper,
        /// which with false also finds the parameters of components.
        /// </summary>
        public IGH_DocumentObject FindObject(Guid id, bool topLevelOnly) => _objects.FirstOrDefault(o => o.InstanceGuid == id);

        internal void Isolate(IGH_Param output)
        {
            foreach (var c in _objects.OfType<GH_Component>()) foreach (var i in c.Params.Input) i.Sources.Remove(output);
        }

        GH_Component _solving;

        /// <summary>
        /// Marks the object and everything downstream of it for the next solution. A component
        /// that expires itself while it solves is not solved again for that.
        /// </summary>
        public void Expire(IGH_DocumentObject obj)
        {
            if (obj == _solving) return;
            IEnumerable<IGH_DocumentObject> marked = obj is GH_Component c ? Downstream(c).Prepend(c) : new[] { obj };
            lock (_expired) _expired.UnionWith(marked);
        }

        IEnumerable<GH_Component> Downstream(GH_Component c)
        {
            var seen = new HashSet<GH_Component>(); var stack = new Stack<GH_Component>(); stack.Push(c);
            while (stack.Count > 0)
            {
                var x = stack.Pop();
                foreach (var d in _objects.OfType<GH_Component>())
                    if (!seen.Contains(d) && d.Params.Input.Any(i => i.Sources.Any(s => x.Params.Output.Contains(s)))) { seen.Add(d); stack.Push(d); }
            }
            return seen;
        }

        List<GH_Component> Ordered()
        {
            var comps = _objects.OfType<GH_Component>().ToList(); var done = new List<GH_Component>(); var mark = new HashSet<GH_Component>();
            void Visit(GH_Component c)
            {
                if (!mark.Add(c)) return;
                foreach (var i in c.Params.Input) foreach (var s in i.Sources) if (s.Owner is GH_Component up && comps.Contains(up)) Visit(up);
                done.Add(c);
            }
            foreach (var c in comps) Visit(c);
            return done;
        }

        public void NewSolution(bool expireAllObjects)
        {
            if (expireAllObjects) lock (_expired) foreach (var o in _objects) _expired.Add(o);
            SolutionState = GH_SolutionState.Solving;
            try
            {
                foreach (var c in Ordered())
                {
                    bool run; lock (_expired) run = _expired.Remove(c);
                    if (!run) continue;
                    _solving = c;
                    try { c.ComputeData(); } finally { _solving = null; }
                }
            }
            finally { SolutionState = GH_SolutionState.Completed; }
        }

        /// <summary>
        /// The delay is ignored here: the call only bumps a counter that RunPending consumes,
        /// whereas Grasshopper starts the solution after that many milliseconds.
        /// </summary>
        public void ScheduleSolution(int delay) => Interlocked.Increment(ref _scheduled);
        public void ScheduleSolution(int delay, GH_ScheduleDelegate callback)
        {
            lock (_callbacks) _callbacks.Add(callback);
            Interlocked.Increment(ref _scheduled);
        }
        public void ExpireSolution() => ScheduleSolution(1);

        /// <summary>Runs queued UI work, scheduled callbacks and solutions; true when anything ran.</summary>
        public bool RunPending()
        {
            bool any = Rhino.RhinoApp.RunQueuedUiWork();
            List<GH_ScheduleDelegate> cbs; lock (_callbacks) { cbs = _callbacks.ToList(); _callbacks.Clear(); }
            foreach (var cb in cbs) { cb(this); any = true; }
            bool expired; lock (_expired) expired = _expired.Count > 0;
            if (Interlocked.Exchange(ref _scheduled, 0) > 0 || expired) { any = true; NewSolution(false); }
            return any;
        }

        /// <summary>Solves, then runs what was queued until nothing is left and no more than `baseline` pool threads work.</summary>
        public void SolveUntilIdle(int baseline, int timeoutMs = 600000)
        {
            NewSolution(false);
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            int quiet = 0;
            while (DateTime.UtcNow < end)
            {
                if (RunPending()) { quiet = 0; continue; }
                if (BusyThreads() > baseline) { quiet = 0; Thread.Sleep(20); continue; }
                if (++quiet > 5) break;
                Thread.Sleep(20);
            }
        }

        /// <summary>Pool threads at work: the background tasks that components started.</summary>
        public static int BusyThreads()
        {
            ThreadPool.GetMaxThreads(out int maxW, out _); ThreadPool.GetAvailableThreads(out int availW, out _);
            return maxW - availW;
        }

        /// <summary>
        /// Always false here, unlike Grasshopper, which reports whether Escape is pressed, so a
        /// loop that polls this to abort never stops early.
        /// </summary>
        public static bool IsEscapeKeyDown() => false;
        public void MutateAllIds() { foreach (var o in _objects.OfType<GH_DocumentObject>()) o.InstanceGuid = Guid.NewGuid(); }
        /// <summary>Plain: adds the other document's objects to this one.</summary>
        public bool MergeDocument(GH_Document other) => MergeDocument(other, false, false);
        /// <summary>
        /// update and selectNewObjects are ignored here: the new objects are never selected, unlike
        /// Grasshopper, which selects them when asked.
        /// </summary>
        public bool MergeDocument(GH_Document other, bool update, bool selectNewObjects)
        {
            if (other == null) return false;
            foreach (var o in other.Objects.ToList()) AddObject(o, false);
            return true;
        }
        /// <summary>
        /// Selecting and deselecting do nothing here, unlike Grasshopper, which changes the
        /// objects' selection.
        /// </summary>
        public void DeselectAll() { }
        public void SelectAll() { }
        /// <summary>
        /// No undo record is kept here, unlike Grasshopper, which records the added objects so the
        /// addition can be undone.
        /// </summary>
        public void UndoUtil_RecordAddObjectEvent(string name, IEnumerable<IGH_DocumentObject> objs) { }
    }

    /// <summary>Plain stand-in: opens a definition file into an empty document.</summary>
    public class GH_DocumentIO
    {
        public GH_DocumentIO() { }
        public GH_DocumentIO(GH_Document doc) { Document = doc; }
        public GH_Document Document { get; private set; }
        /// <summary>
        /// Only checks that the file exists and gives an empty document; the file is never read,
        /// unlike Grasshopper, which loads the definition's objects from it.
        /// </summary>
        public bool Open(string path)
        {
            if (!System.IO.File.Exists(path)) return false;
            Document = new GH_Document { FilePath = path };
            return true;
        }
    }

    public interface IGH_Attributes
    {
        RectangleF Bounds { get; set; }
        PointF Pivot { get; set; }
        IGH_DocumentObject DocObject { get; }
        void ExpireLayout();
        void PerformLayout();
    }

    public partial class GH_Attributes<T> : IGH_Attributes where T : IGH_DocumentObject
    {
        public GH_Attributes(T owner) { Owner = owner; }
        public T Owner { get; }
        public IGH_DocumentObject DocObject => Owner;
        public RectangleF Bounds { get; set; } = new RectangleF(0, 0, 120, 60);
        public PointF Pivot { get; set; }
        public bool Selected { get; set; }
        public virtual void ExpireLayout() { }
        public virtual void PerformLayout() => Layout();
        protected virtual void Layout() { }
    }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => GetType().Assembly.GetName().Name;
        public virtual Bitmap Icon => null;
        public virtual string Description => "";
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => "";
        public virtual string AuthorContact => "";
        public virtual string Version => AssemblyVersion;
        public virtual string AssemblyVersion => GetType().Assembly.GetName().Version.ToString();
    }

    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }

    public class GH_ComponentServer
    {
        readonly Dictionary<Guid, GH_Component> _components = new Dictionary<Guid, GH_Component>();
        public Dictionary<string, Bitmap> CategoryIcons { get; } = new Dictionary<string, Bitmap>();
        public Dictionary<string, string> CategoryShortNames { get; } = new Dictionary<string, string>();
        public Dictionary<string, char> CategorySymbols { get; } = new Dictionary<string, char>();
        public List<object> Proxies { get; } = new List<object>();
        public void AddCategoryIcon(string category, Bitmap icon) => CategoryIcons[category] = icon;
        public void AddCategoryShortName(string category, string name) => CategoryShortNames[category] = name;
        public void AddCategorySymbolName(string category, char symbol) => CategorySymbols[category] = symbol;
        public bool AddProxy(object proxy) { Proxies.Add(proxy); return true; }
        /// <summary>The types of an assembly that load.</summary>
        public static IEnumerable<Type> LoadableTypes(System.Reflection.Assembly asm)
        {
            try { return asm.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
        /// <summary>Registers every concrete component type of an assembly.</summary>
        public void AddComponents(System.Reflection.Assembly asm)
        {
            foreach (var t in LoadableTypes(asm))
            {
                if (t.IsAbstract || !typeof(GH_Component).IsAssignableFrom(t) || t.GetConstructor(Type.EmptyTypes) == null) continue;
                try { var c = (GH_Component)Activator.CreateInstance(t); _components[c.ComponentGuid] = c; } catch { }
            }
        }
        /// <summary>A new instance of the registered component with this Name or NickName, or null.</summary>
        public IGH_DocumentObject EmitObject(string name)
        {
            var registered = _components.Values.FirstOrDefault(c => c.Name == name || c.NickName == name);
            return registered == null ? null : (IGH_DocumentObject)Activator.CreateInstance(registered.GetType());
        }
    }
}

namespace Grasshopper.Kernel.Attributes
{
    public class GH_ComponentAttributes : GH_Attributes<IGH_Component>
    {
        public GH_ComponentAttributes(IGH_Component owner) : base(owner) { }
    }
}

namespace Grasshopper.GUI.Canvas
{
    public partial class GH_Canvas
    {
        public GH_Document Document { get; set; }
        /// <summary>
        /// Both do nothing here; Grasshopper redraws the canvas.
        /// </summary>
        public void Invalidate() { }
        public void Refresh() { }
    }
}

namespace Grasshopper.GUI
{
    public partial class GH_CanvasMouseEvent : EventArgs
    {
        public PointF CanvasLocation { get; set; }
    }
}

namespace Grasshopper
{
    public static partial class Instances
    {
        public static GH_ComponentServer ComponentServer { get; } = new GH_ComponentServer();
        public static GUI.Canvas.GH_Canvas ActiveCanvas { get; set; }
        public static event Action<GUI.Canvas.GH_Canvas> CanvasCreated;
        internal static void RaiseCanvasCreated(GUI.Canvas.GH_Canvas c) => CanvasCreated?.Invoke(c);
    }
}
