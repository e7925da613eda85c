// The host's part: loads the plug-ins as Grasshopper does, reads a definition file, solves it and
// prints every output. Tests solve components through the same code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Example
{
    /// <summary>
    /// Maps the ids used in definition text to components in one GH_Document. Statements arrive
    /// through Load and go to Add, Set, Wire, Click or Menu. Set and Wire only expire the component
    /// they change; values are computed by Solve, which must run before Report or Outputs read
    /// anything.
    /// </summary>
    public class Definition
    {
        /// <summary>
        /// Static, so plug-ins are loaded at most once per process, however many Definitions are
        /// made.
        /// </summary>
        static bool _loaded;
        public GH_Document Document { get; } = new GH_Document();
        public Dictionary<string, GH_Component> Components { get; } = new Dictionary<string, GH_Component>();
        /// <summary>
        /// Paths after "obj " in Geometry are combined with this; it defaults to the working
        /// directory at construction.
        /// </summary>
        public string BaseDirectory { get; set; } = Directory.GetCurrentDirectory();
        /// <summary>Pool threads at work before this definition: above it is the work its plug-ins started.</summary>
        readonly int _busy = GH_Document.BusyThreads();

        public Definition()
        {
            // The active canvas is process-wide: the newest Definition's document is the one it
            // shows, and Click passes this canvas to the button action.
            Instances.ActiveCanvas = new Grasshopper.GUI.Canvas.GH_Canvas { Document = Document };
        }

        /// <summary>Loads every plug-in (*.gha) beside the host: its assembly info, its priority loads, its components.</summary>
        public static void LoadPlugins()
        {
            if (_loaded) return;
            _loaded = true;
            Eto.Headless.HeadlessPlatform.Initialize();
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            // Files load in name order, so components load in the same order on every run.
            foreach (var file in Directory.GetFiles(dir, "*.gha").OrderBy(f => f))
            {
                var asm = Assembly.LoadFrom(file);
                // Each assembly's priority loaders run before its components are added to the
                // server.
                foreach (var t in GH_ComponentServer.LoadableTypes(asm).Where(t => !t.IsAbstract && typeof(GH_AssemblyPriority).IsAssignableFrom(t)))
                    ((GH_AssemblyPriority)Activator.CreateInstance(t)).PriorityLoad();
                Instances.ComponentServer.AddComponents(asm);
            }
        }

        public static GH_Component Create(string name)
        {
            LoadPlugins();
            // A name that is unknown, or that emits an object which is not a GH_Component, raises
            // ArgumentException.
            return Instances.ComponentServer.EmitObject(name) as GH_Component ?? throw new ArgumentException($"No component named '{name}'");
        }

        public GH_Component Add(string id, string name)
        {
            var c = Create(name);
            // Reusing an id points the entry at the new component, but the earlier one stays in
            // the document.
            Components[id] = c;
            Document.AddObject(c, false);
            return c;
        }

        /// <summary>
        /// Every parameter's Name is tried before any NickName, so a Name match wins even over an
        /// earlier parameter whose NickName matches.
        /// </summary>
        static IGH_Param Find(List<IGH_Param> list, string name) =>
            list.FirstOrDefault(p => p.Name == name) ?? list.FirstOrDefault(p => p.NickName == name) ?? throw new ArgumentException($"No parameter '{name}'");

        public void Set(string id, string input, string text)
        {
            var p = Find(Components[id].Params.Input, input);
            // For a dropdown, each option is chosen in turn. "a ; b" chooses a, then b.
            if (p is GUI.GH_DropdownParam dropdown)
            {
                foreach (var option in text.Split(new[] { " ; " }, StringSplitOptions.None)) dropdown.Choose(option.Trim());
                return;
            }
            // Values are split on " ; " with spaces. "1 ; 2" gives two values, but "1;2" is one
            // value that then fails to parse for a number input.
            var values = text.Split(new[] { " ; " }, StringSplitOptions.None).Select(v => Parse(p.Type, v.Trim())).ToArray();
            (p as IGH_PersistentData ?? throw new ArgumentException($"'{input}' takes no values")).SetPersistentData(values);
            // Expiring marks the component for recomputation at the next Solve.
            Document.Expire(Components[id]);
        }

        public void Wire(string toId, string input, string fromId, string output)
        {
            var to = Find(Components[toId].Params.Input, input);
            to.AddSource(Find(Components[fromId].Params.Output, output));
            // Only the receiving component is expired; the source keeps its data.
            Document.Expire(Components[toId]);
        }

        /// <summary>Presses the component's button, as a click on it on the canvas does.</summary>
        public void Click(string id)
        {
            // Only a GH_BeautifulComponent with an OnButtonClick action can be clicked; it gets
            // the shared canvas and a new, empty mouse event.
            var c = Components[id] as GUI.GH_BeautifulComponent ?? throw new ArgumentException($"'{id}' has no button");
            (c.OnButtonClick ?? throw new ArgumentException($"'{id}' has no button action"))(Instances.ActiveCanvas, new Grasshopper.GUI.GH_CanvasMouseEvent());
        }

        /// <summary>Picks a context-menu item; submenus are joined by '/'.</summary>
        public void Menu(string id, string path)
        {
            // The host pumps no WinForms messages: the menu must not make WinForms the thread's synchronization context.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            var menu = new ToolStripDropDown();
            // The menu is built fresh on each call, so its items reflect the component's current
            // state.
            Components[id].AppendMenuItems(menu);
            ToolStripItemCollection items = menu.Items;
            ToolStripItem item = null;
            foreach (var part in path.Split('/'))
            {
                item = items.Cast<ToolStripItem>().FirstOrDefault(i => i.Text == part) ?? throw new ArgumentException($"No menu item '{part}'");
                // The search goes down a level only through a ToolStripMenuItem. For any other
                // item, the next part is looked for among the same items.
                if (item is ToolStripMenuItem mi) items = mi.DropDownItems;
            }
            item.PerformClick();
        }

        /// <summary>
        /// Typed inputs convert by their goo type. Generic inputs try each form in order: geometry
        /// prefix, int, double, bool, three comma-separated numbers, then text. So "3" gives int 3,
        /// "3.5" a double, "1,2,3" a Point3d, and "abc" stays a string.
        /// </summary>
        object Parse(Type goo, string v)
        {
            var inv = CultureInfo.InvariantCulture;
            if (goo == typeof(GH_Number)) return double.Parse(v, inv);
            if (goo == typeof(GH_Integer)) return int.Parse(v, inv);
            if (goo == typeof(GH_Boolean)) return bool.Parse(v);
            if (goo == typeof(GH_String)) return v;
            if (goo == typeof(GH_Point)) return Point(v);
            if (goo == typeof(GH_Vector)) return new Vector3d(Point(v));
            if (goo == typeof(GH_Box) || goo == typeof(GH_Brep) || goo == typeof(GH_Mesh) || goo == typeof(GH_Curve)) return Geometry(goo, v);
            // generic inputs: the first form that reads
            if (v.StartsWith("box ") || v.StartsWith("obj ") || v.StartsWith("line ")) return Geometry(goo, v);
            if (int.TryParse(v, NumberStyles.Integer, inv, out var i)) return i;
            if (double.TryParse(v, NumberStyles.Float, inv, out var d)) return d;
            if (bool.TryParse(v, out var b)) return b;
            // "1,2,3" fails both int and double parsing above, because neither style allows
            // commas, so it only reads here.
            if (v.Count(ch => ch == ',') == 2 && v.Split(',').All(x => double.TryParse(x, NumberStyles.Float, inv, out _))) return Point(v);
            return v;
        }

        static Point3d Point(string v)
        {
            // Needs at least three comma-separated parts; any beyond the third are ignored.
            var c = v.Split(',').Select(x => double.Parse(x.Trim(), CultureInfo.InvariantCulture)).ToArray();
            return new Point3d(c[0], c[1], c[2]);
        }

        object Geometry(Type goo, string v)
        {
            // Splitting on the first space keeps everything after the keyword together. "box 0,0,0
            // 1,2,3" gives "box" and the two corner points.
            var parts = v.Split(new[] { ' ' }, 2);
            switch (parts[0])
            {
                case "box":
                    var pts = parts[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(Point).ToArray();
                    // The two points are any opposite corners; the bounding box orders them.
                    var box = new Box(new BoundingBox(pts[0], pts[1]));
                    if (goo == typeof(GH_Brep)) return Brep.CreateFromBox(box);
                    if (goo == typeof(GH_Mesh)) return Mesh.CreateFromBox(box, 1, 1, 1);
                    return box;
                case "line":
                    var l = parts[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(Point).ToArray();
                    return new LineCurve(l[0], l[1]);
                case "obj":
                    var mesh = ReadObj(Path.Combine(BaseDirectory, parts[1].Trim()));
                    // An OBJ read for a non-mesh input becomes a Brep made from the mesh.
                    return goo == typeof(GH_Mesh) ? (object)mesh : Brep.CreateFromMesh(mesh, false);
            }
            throw new ArgumentException($"Can't read '{v}'");
        }

        /// <summary>Reads the v and f lines of a Wavefront OBJ file.</summary>
        public static Mesh ReadObj(string path)
        {
            var m = new Mesh();
            foreach (var raw in File.ReadAllLines(path))
            {
                var t = raw.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length == 0) continue;
                if (t[0] == "v") m.Vertices.Add(double.Parse(t[1], CultureInfo.InvariantCulture), double.Parse(t[2], CultureInfo.InvariantCulture), double.Parse(t[3], CultureInfo.InvariantCulture));
                else if (t[0] == "f")
                {
                    // OBJ indices start at 1 and are shifted to 0. Only the vertex part of "3/1/2"
                    // is used.
                    var idx = t.Skip(1).Select(s => int.Parse(s.Split('/')[0]) - 1).ToArray();
                    // Quads stay quads; other polygons are fanned from their first vertex. A
                    // five-vertex face 0..4 becomes (0,1,2), (0,2,3), (0,3,4).
                    if (idx.Length == 4) m.Faces.AddFace(idx[0], idx[1], idx[2], idx[3]);
                    else for (int i = 1; i + 1 < idx.Length; i++) m.Faces.AddFace(idx[0], idx[i], idx[i + 1]);
                }
            }
            return m;
        }

        /// <summary>Reads definition text, one statement a line.</summary>
        public void Load(string text)
        {
            foreach (var raw in text.Split('\n'))
            {
                var line = raw.TrimEnd('\r');
                // A trailing comment needs a space before '#'. "x = 1 # note" becomes "x = 1", but
                // "a#b" keeps its '#'.
                int hash = line.IndexOf(" #", StringComparison.Ordinal);
                if (line.TrimStart().StartsWith("#")) continue;
                if (hash >= 0) line = line.Substring(0, hash);
                line = line.Trim();
                if (line.Length == 0) continue;
                Statement(line);
            }
        }

        void Statement(string line)
        {
            // What a click or menu pick starts in the background ends in the solve that begins the next statement.
            if (line.StartsWith("click ")) { Solve(); Click(line.Substring(6).Trim()); return; }
            if (line.StartsWith("menu "))
            {
                // The first space ends the id, and the rest is the menu path. "menu c1 Mode/Fast"
                // picks Fast under Mode on c1.
                var rest = line.Substring(5).Trim(); int sp = rest.IndexOf(' ');
                Solve(); Menu(rest.Substring(0, sp), rest.Substring(sp + 1).Trim()); return;
            }
            // Wires are tested before '=', so any line holding "<-" after its first character is
            // read as a wire. A "<-" at position 0 is not a wire.
            int wire = line.IndexOf("<-", StringComparison.Ordinal);
            if (wire > 0)
            {
                var (toId, input) = Split(line.Substring(0, wire).Trim());
                var (fromId, output) = Split(line.Substring(wire + 2).Trim());
                Wire(toId, input, fromId, output); return;
            }
            int eq = line.IndexOf('=');
            if (eq < 0) throw new ArgumentException($"Can't read '{line}'");
            var left = line.Substring(0, eq).Trim(); var right = line.Substring(eq + 1).Trim();
            // "id = Name" adds a component; "id.Input = values" sets an input.
            if (!left.Contains('.')) { Add(left, right); return; }
            var (id, name) = Split(left);
            Set(id, name, right);
        }

        /// <summary>
        /// Splits at the first dot: "a.b.c" gives ("a", "b.c"). Without a dot, Substring(0, -1)
        /// throws.
        /// </summary>
        static (string, string) Split(string s) { int dot = s.IndexOf('.'); return (s.Substring(0, dot), s.Substring(dot + 1)); }

        /// <summary>Solves the document, then runs what was queued until nothing is left and the plug-ins' background work is done.</summary>
        public void Solve() => Document.SolveUntilIdle(_busy);

        /// <summary>Every output as `id.Output = item`, then each component's Message and runtime messages.</summary>
        public IEnumerable<string> Report()
        {
            // Results are yielded lazily in id-insertion order, and each component's outputs come
            // before its messages.
            foreach (var kv in Components)
            {
                var c = kv.Value;
                foreach (var o in c.Params.Output)
                {
                    // The path is written only when an output has more than one branch.
                    // Single-branch lines stay "id.Output = item".
                    var tree = o.VolatileData; bool paths = tree.PathCount > 1;
                    foreach (var path in tree.Paths)
                        foreach (var item in tree.get_Branch(path))
                            yield return $"{kv.Key}.{o.Name} = {(paths ? path + " " : "")}{GH_Convert.Describe(item is IGH_Goo g ? g.ScriptVariable() : item)}";
                }
                if (!string.IsNullOrEmpty(c.Message)) yield return $"{kv.Key}.Message = {c.Message}";
                // Runtime messages are listed errors first, then warnings, then remarks.
                foreach (var level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
                    foreach (var m in c.RuntimeMessages(level)) yield return $"{kv.Key}: {level}: {m}";
            }
        }

        /// <summary>The first output item of a component, unwrapped.</summary>
        public object Output(string id, string output) => Outputs(id, output).FirstOrDefault();

        public List<object> Outputs(string id, string output)
        {
            var p = Find(Components[id].Params.Output, output);
            // Items from all branches are flattened in tree order; a null goo gives a null entry.
            return p.VolatileData.AllGoo.Select(g => g?.ScriptVariable()).ToList();
        }
    }
}
