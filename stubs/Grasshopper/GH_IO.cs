// Stand-in for GH_IO.Serialization: a chunk of named values that a component writes and reads back.
using System.Collections.Generic;

namespace GH_IO.Serialization
{
    /// <summary>
    /// The interface declares only four typed setters, while the GH_IO writer also has setters for
    /// further types and for child chunks.
    /// </summary>
    public interface GH_IWriter
    {
        void SetString(string name, string value);
        void SetBoolean(string name, bool value);
        void SetInt32(string name, int value);
        void SetDouble(string name, double value);
    }

    /// <summary>
    /// Likewise, only these four types can be read here, and there are no child chunks.
    /// </summary>
    public interface GH_IReader
    {
        bool ItemExists(string name);
        string GetString(string name);
        bool GetBoolean(string name);
        int GetInt32(string name);
        double GetDouble(string name);
        bool TryGetString(string name, ref string value);
        bool TryGetBoolean(string name, ref bool value);
        bool TryGetInt32(string name, ref int value);
        bool TryGetDouble(string name, ref double value);
    }

    public class GH_LooseChunk : GH_IWriter, GH_IReader
    {
        readonly Dictionary<string, object> _items = new Dictionary<string, object>();
        public GH_LooseChunk(string name) { Name = name; }
        public string Name { get; }
        public IEnumerable<string> ItemNames => _items.Keys;
        public void SetString(string name, string value) => _items[name] = value;
        public void SetBoolean(string name, bool value) => _items[name] = value;
        public void SetInt32(string name, int value) => _items[name] = value;
        public void SetDouble(string name, double value) => _items[name] = value;
        public bool ItemExists(string name) => _items.ContainsKey(name);
        public string GetString(string name) => (string)_items[name];
        public bool GetBoolean(string name) => (bool)_items[name];
        public int GetInt32(string name) => (int)_items[name];
        public double GetDouble(string name) => (double)_items[name];
        bool TryGet<T>(string name, ref T value) { if (_items.TryGetValue(name, out var o) && o is T t) { value = t; return true; } return false; }
        public bool TryGetString(string name, ref string value) => TryGet(name, ref value);
        public bool TryGetBoolean(string name, ref bool value) => TryGet(name, ref value);
        public bool TryGetInt32(string name, ref int value) => TryGet(name, ref value);
        public bool TryGetDouble(string name, ref double value) => TryGet(name, ref value);
    }
}
