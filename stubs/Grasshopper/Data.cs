// Stand-in for Grasshopper's data trees (GH_Path, GH_Structure, DataTree).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    public class GH_Path : IComparable<GH_Path>
    {
        public int[] Indices { get; }
        public GH_Path() : this(0) { }
        public GH_Path(params int[] indices) { Indices = indices.Length == 0 ? new[] { 0 } : (int[])indices.Clone(); }
        public GH_Path(GH_Path other) : this(other.Indices) { }
        public int Length => Indices.Length;
        public int this[int i] => Indices[i];
        public GH_Path AppendElement(int i) => new GH_Path(Indices.Concat(new[] { i }).ToArray());
        public override string ToString() => "{" + string.Join(";", Indices) + "}";
        public override bool Equals(object o) => o is GH_Path p && p.Indices.SequenceEqual(Indices);
        public override int GetHashCode() => Indices.Aggregate(17, (h, i) => h * 31 + i);
        public int CompareTo(GH_Path o)
        {
            for (int i = 0; i < Math.Min(Length, o.Length); i++) if (Indices[i] != o.Indices[i]) return Indices[i].CompareTo(o.Indices[i]);
            return Length.CompareTo(o.Length);
        }
    }

    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
        int PathCount { get; }
        int DataCount { get; }
        bool IsEmpty { get; }
        IList get_Branch(GH_Path path);
        IEnumerable<IGH_Goo> AllGoo { get; }
        void Clear();
    }

    public interface IGH_DataTree
    {
        IList<GH_Path> Paths { get; }
        IList get_Branch(GH_Path path);
    }

    public class GH_Structure<T> : IGH_Structure, IEnumerable<T> where T : IGH_Goo
    {
        readonly SortedDictionary<GH_Path, List<T>> _b = new SortedDictionary<GH_Path, List<T>>();
        public GH_Structure() { }
        public IList<GH_Path> Paths => _b.Keys.ToList();
        public IList<List<T>> Branches => _b.Values.ToList();
        public int PathCount => _b.Count;
        public int DataCount => _b.Values.Sum(l => l.Count);
        public bool IsEmpty => DataCount == 0;
        public List<T> this[GH_Path p] => _b[p];
        public List<T> get_Branch(GH_Path p) => _b.TryGetValue(p, out var l) ? l : null;
        public List<T> get_Branch(int i) => _b.Values.ElementAt(i);
        IList IGH_Structure.get_Branch(GH_Path path) => get_Branch(path);
        public List<T> EnsurePath(GH_Path p) { if (!_b.TryGetValue(p, out var l)) _b[p] = l = new List<T>(); return l; }
        public List<T> EnsurePath(params int[] p) => EnsurePath(new GH_Path(p));
        public void Append(T item, GH_Path p) => EnsurePath(p).Add(item);
        public void Append(T item) => Append(item, new GH_Path(0));
        public void AppendRange(IEnumerable<T> items, GH_Path p) => EnsurePath(p).AddRange(items);
        public void AppendRange(IEnumerable<T> items) => AppendRange(items, new GH_Path(0));
        public IEnumerable<T> AllData(bool skipNulls) => _b.Values.SelectMany(l => l).Where(x => !skipNulls || x != null);
        public IEnumerable<IGH_Goo> AllGoo => _b.Values.SelectMany(l => l).Cast<IGH_Goo>();
        public List<T> FlattenData() => AllData(false).ToList();
        public T get_DataItem(GH_Path p, int i) => _b[p][i];
        public bool PathExists(GH_Path p) => _b.ContainsKey(p);
        public void Clear() => _b.Clear();
        public IEnumerator<T> GetEnumerator() => AllData(false).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Grasshopper
{
    using Grasshopper.Kernel.Data;

    public class DataTree<T> : IGH_DataTree
    {
        IList IGH_DataTree.get_Branch(GH_Path p) => Branch(p);
        readonly SortedDictionary<GH_Path, List<T>> _b = new SortedDictionary<GH_Path, List<T>>();
        public DataTree() { }
        public DataTree(IEnumerable<T> items, GH_Path path) { AddRange(items, path); }
        public void Add(T item) => Add(item, new GH_Path(0));
        public void Add(T item, GH_Path p) => EnsurePath(p).Add(item);
        public void AddRange(IEnumerable<T> items) => AddRange(items, new GH_Path(0));
        public void AddRange(IEnumerable<T> items, GH_Path p) => EnsurePath(p).AddRange(items);
        public List<T> EnsurePath(GH_Path p) { if (!_b.TryGetValue(p, out var l)) _b[p] = l = new List<T>(); return l; }
        public List<T> EnsurePath(params int[] p) => EnsurePath(new GH_Path(p));
        public List<T> Branch(GH_Path p) => _b.TryGetValue(p, out var l) ? l : null;
        public List<T> Branch(params int[] p) => Branch(new GH_Path(p));
        public List<T> Branch(int i) => _b.Values.ElementAt(i);
        public IList<List<T>> Branches => _b.Values.ToList();
        public IList<GH_Path> Paths => _b.Keys.ToList();
        public int BranchCount => _b.Count;
        public int DataCount => _b.Values.Sum(l => l.Count);
        public bool PathExists(GH_Path p) => _b.ContainsKey(p);
        public List<T> AllData() => _b.Values.SelectMany(l => l).ToList();
        public void Clear() => _b.Clear();
    }
}
