using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace MetaFOAM
{
    /// <summary>
    /// An OpenFOAM dictionary: keys in order, each holding text or a nested dictionary (or list).
    /// </summary>
    public class Foamonary
    {
        internal readonly List<KeyValuePair<string, object>> Items = new List<KeyValuePair<string, object>>();

        public IEnumerable<string> Keys => Items.Select(i => i.Key);

        /// <summary>Adds the value, or overwrites it in place when the key is there.</summary>
        public void AddValue(string key, string value) => Set(key, value);

        public void AddFoamanary(string key, Foamonary foamonary) => Set(key, foamonary);

        public Foamonary GetFoamonary(string key) =>
            TryGetValue(key, out var v) && v is Foamonary f ? f : throw new KeyNotFoundException($"No dictionary '{key}'");

        public string GetValue(string key) =>
            TryGetValue(key, out var v) && v is string s ? s : throw new KeyNotFoundException($"No value '{key}'");

        public bool TryGetValue(string key, out object value)
        {
            int i = Items.FindIndex(p => p.Key == key);
            value = i >= 0 ? Items[i].Value : null;
            return i >= 0;
        }

        internal void Set(string key, object value)
        {
            int i = Items.FindIndex(p => p.Key == key);
            if (i >= 0) Items[i] = new KeyValuePair<string, object>(key, value);
            else Items.Add(new KeyValuePair<string, object>(key, value));
        }

        internal Foamonary GetOrAddFoamonary(string key)
        {
            if (TryGetValue(key, out var v) && v is Foamonary f) return f;
            f = new Foamonary();
            Set(key, f);
            return f;
        }

        internal Foamonary Copy()
        {
            var copy = this is Foamist ? new Foamist() : new Foamonary();
            foreach (var i in Items) copy.Items.Add(new KeyValuePair<string, object>(i.Key, i.Value is Foamonary f ? f.Copy() : i.Value));
            return copy;
        }

        /// <summary>Every value's key path (joined by '.') and its text, in order.</summary>
        internal IEnumerable<KeyValuePair<string, string>> Flatten(string prefix = "")
        {
            foreach (var i in Items)
            {
                if (i.Value is Foamonary f) foreach (var leaf in f.Flatten(prefix + i.Key + ".")) yield return leaf;
                else yield return new KeyValuePair<string, string>(prefix + i.Key, (string)i.Value);
            }
        }

        /// <summary>The dictionary on one line.</summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            Util.PrintOFDictionaryNew(this, 0, false, ref sb, false);
            return "{ " + Regex.Replace(sb.ToString(), @"\s+", " ").Trim() + " }";
        }
    }

    /// <summary>
    /// An OpenFOAM list: elements in order, each text or a dictionary; an element may carry a name
    /// (as the patches of polyMesh/boundary do).
    /// </summary>
    public class Foamist : Foamonary
    {
        public void AddValue(string value) => Add(value);

        internal void Add(object value) => Items.Add(new KeyValuePair<string, object>(Items.Count.ToString(), value));

        internal void Add(string name, object value) => Items.Add(new KeyValuePair<string, object>(name, value));

        internal bool IsNamed(int index) => Items[index].Key != index.ToString();

        public override string ToString() => "(" + string.Join(" ", Items.Select(i => i.Value is Foamonary f ? f.ToString() : i.Value)) + ")";
    }

    /// <summary>One file of a case: its address and the dictionary its entries make.</summary>
    public class FileContainer
    {
        public FileContainer(Address address, IEnumerable<Entry> entries)
        {
            Address = address;
            Foamonary = new Foamonary();
            foreach (var e in entries) e.ApplyTo(Foamonary);
        }

        public Address Address { get; }

        public Foamonary Foamonary { get; }

        /// <summary>"table" when every key is a time index (a list of (time value) pairs), else "dictionary".</summary>
        public virtual string Type => Util.IsTable(Foamonary) ? "table" : "dictionary";

        public List<string> GetKeys() => Foamonary.Flatten().Select(p => p.Key).ToList();

        public List<string> GetValues() => Foamonary.Flatten().Select(p => p.Value).ToList();

        /// <summary>The file's text without its banner: a list of the values for a table, the dictionary otherwise.</summary>
        public string GetRawContent()
        {
            var sb = new StringBuilder();
            if (Util.IsTable(Foamonary)) Util.PrintTable(Foamonary, 0, sb);
            else Util.PrintOFDictionaryNew(Foamonary, 0, false, ref sb, true);
            return sb.ToString();
        }

        public override string ToString() => $"{Address} ({Type})";
    }

    /// <summary>A surface file of a case (constant/triSurface/&lt;region&gt;.stl).</summary>
    public class MeshContainer : FileContainer
    {
        public MeshContainer(Address address, STLMesh mesh) : base(address, new Entry[0])
        {
            STLMesh = mesh;
        }

        public STLMesh STLMesh { get; }

        public override string Type => "stl";
    }
}
