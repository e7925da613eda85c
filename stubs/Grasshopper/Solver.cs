// Stand-in for Grasshopper's solution: collects each component's inputs, iterates SolveInstance
// over item inputs (the longest list, the last item repeated), and gathers the outputs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    internal static class GH_Solver
    {
        public static void Compute(GH_Component c)
        {
            c.ClearRuntimeMessages();
            foreach (var o in c.Params.Output) o.ClearData();
            foreach (var i in c.Params.Input) i.CollectData();
            foreach (var i in c.Params.Input)
            {
                if (!i.Optional && i.VolatileDataCount == 0)
                {
                    c.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {i.NickName} failed to collect data");
                    return;
                }
            }
            int iterations = 1;
            // The count covers every item of each item-access input across all branches. For
            // example, item inputs holding 3 values and 1 value give 3 iterations, with the single
            // value repeated. Grasshopper matches branch by branch instead.
            foreach (var i in c.Params.Input.Where(p => p.Access == GH_ParamAccess.item)) iterations = Math.Max(iterations, i.VolatileDataCount);
            c.RunBefore();
            try
            {
                for (int it = 0; it < iterations; it++)
                {
                    var da = new GH_DataAccess(c, it, iterations);
                    c.CountRun();
                    c.RunSolveInstance(da);
                    if (da.Aborted) break;
                }
            }
            catch (Exception ex)
            {
                var e = ex is System.Reflection.TargetInvocationException t && t.InnerException != null ? t.InnerException : ex;
                c.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + e.Message);
            }
            finally { c.RunAfter(); }
        }
    }

    internal class GH_DataAccess : IGH_DataAccess
    {
        readonly GH_Component _c;
        readonly int _iterations;
        internal bool Aborted;
        public GH_DataAccess(GH_Component c, int iteration, int iterations) { _c = c; Iteration = iteration; _iterations = iterations; }
        public int Iteration { get; }

        int In(string name) => _c.Params.Input.FindIndex(p => p.Name == name || p.NickName == name);
        int Out(string name) => _c.Params.Output.FindIndex(p => p.Name == name || p.NickName == name);

        public bool GetData<T>(int index, ref T destination)
        {
            if (index < 0 || index >= _c.Params.Input.Count) return false;
            var p = _c.Params.Input[index];
            var all = p.VolatileData.AllGoo.ToList();
            if (all.Count == 0) return false;
            var goo = all[Math.Min(Iteration, all.Count - 1)];
            if (goo == null) return false;
            if (GH_Convert.TryConvert(goo, out T v)) { destination = v; return true; }
            _c.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {goo.TypeName} to {typeof(T).Name}");
            return false;
        }
        public bool GetData<T>(string name, ref T destination) => GetData(In(name), ref destination);

        public bool GetDataList<T>(int index, List<T> list)
        {
            if (index < 0 || index >= _c.Params.Input.Count) return false;
            // Every iteration gets the whole input, flattened over all its branches, while
            // Grasshopper hands a list input one branch per iteration.
            var all = _c.Params.Input[index].VolatileData.AllGoo.ToList();
            if (all.Count == 0) return false;
            foreach (var goo in all)
            {
                if (goo == null) continue;
                if (GH_Convert.TryConvert(goo, out T v)) list.Add(v);
                else _c.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {goo.TypeName} to {typeof(T).Name}");
            }
            return true;
        }
        public bool GetDataList<T>(string name, List<T> list) => GetDataList(In(name), list);

        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            tree = new GH_Structure<T>();
            if (index < 0 || index >= _c.Params.Input.Count) return false;
            var src = _c.Params.Input[index].VolatileData;
            foreach (var path in src.Paths)
            {
                tree.EnsurePath(path);
                foreach (var item in src.get_Branch(path))
                    if (GH_Convert.TryConvert(item, out T v)) tree.Append(v, path);
            }
            return true;
        }
        public bool GetDataTree<T>(string name, out GH_Structure<T> tree) where T : IGH_Goo => GetDataTree(In(name), out tree);

        /// <summary>
        /// Output paths ignore the input branches. With three iterations, item outputs collect
        /// three items in {0}, while outputs of other access go to {0}, {1} and {2}. Grasshopper
        /// derives output paths from the matched input paths.
        /// </summary>
        GH_Path OutPath(IGH_Param p) => p.Access == GH_ParamAccess.item || _iterations == 1 ? new GH_Path(0) : new GH_Path(Iteration);

        public bool SetData(int index, object data)
        {
            if (index < 0 || index >= _c.Params.Output.Count) return false;
            var p = _c.Params.Output[index];
            p.AddVolatileData(OutPath(p), data);
            return true;
        }
        public bool SetData(string name, object data) => SetData(Out(name), data);

        public bool SetDataList(int index, IEnumerable data)
        {
            if (index < 0 || index >= _c.Params.Output.Count) return false;
            var p = _c.Params.Output[index]; var path = _iterations == 1 ? new GH_Path(0) : new GH_Path(Iteration);
            if (data == null) return false;
            foreach (var x in data) p.AddVolatileData(path, x);
            return true;
        }
        public bool SetDataList(string name, IEnumerable data) => SetDataList(Out(name), data);

        public bool SetDataTree(int index, IGH_Structure tree)
        {
            if (index < 0 || index >= _c.Params.Output.Count || tree == null) return false;
            var p = _c.Params.Output[index];
            foreach (var path in tree.Paths) foreach (var x in tree.get_Branch(path)) p.AddVolatileData(path, x);
            return true;
        }
        public bool SetDataTree(int index, IGH_DataTree tree)
        {
            if (index < 0 || index >= _c.Params.Output.Count || tree == null) return false;
            var p = _c.Params.Output[index];
            foreach (var path in tree.Paths) foreach (var x in tree.get_Branch(path)) p.AddVolatileData(path, x);
            return true;
        }
        public void AbortComponentSolution() => Aborted = true;
    }
}
