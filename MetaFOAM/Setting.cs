using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MetaFOAM
{
    /// <summary>
    /// The case folder a file lives in: 0 root, 1 system, 2 constant, 3 zero (the "0" folder).
    /// The other spellings stand for the folder they name, so an address written under one
    /// spelling is found under another.
    /// </summary>
    public enum TopFolder
    {
        root = 0,
        system = 1,
        constant = 2,
        zero = 3,
        SYSTEM = system,
        GLOBAL_SETTINGS = system,
        CONSTANT = constant,
        SystemConstant = constant,
    }

    /// <summary>Where a file lives in a case: &lt;top&gt;/&lt;region&gt;/&lt;folders…&gt;/&lt;file&gt;.</summary>
    public sealed class Address : IEquatable<Address>
    {
        public Address(TopFolder top, string file) : this(top, "", new string[0], file) { }

        public Address(TopFolder top, string region, string file) : this(top, region, new string[0], file) { }

        public Address(TopFolder top, string region, string[] folders, string file)
        {
            Top = top;
            Region = region ?? "";
            Folders = folders ?? new string[0];
            File = file;
        }

        public TopFolder Top { get; }
        public string Region { get; }
        public string[] Folders { get; }
        public string File { get; }

        /// <summary>The folder name of a top folder: "", "system", "constant" or "0".</summary>
        public static string FolderName(TopFolder top) => (int)top switch { 1 => "system", 2 => "constant", 3 => "0", _ => "" };

        public override string ToString() =>
            string.Join("/", new[] { FolderName(Top), Region }.Concat(Folders).Concat(new[] { File }).Where(s => !string.IsNullOrEmpty(s)));

        public bool Equals(Address other) => other is not null && ToString() == other.ToString();
        public override bool Equals(object obj) => Equals(obj as Address);
        public override int GetHashCode() => ToString().GetHashCode();
    }

    /// <summary>The path of keys to a value inside a file; a dotted segment ("a.b") is a nested path.</summary>
    public sealed class EntryKey
    {
        public EntryKey(params string[] path)
        {
            Path = path.SelectMany(p => p.Split('.')).ToArray();
        }

        public string[] Path { get; }

        public override string ToString() => string.Join(".", Path);
    }

    /// <summary>A field value such as "uniform (3 0 0)" or "uniform 0".</summary>
    public sealed class Value
    {
        readonly string _keyword;
        readonly string _text;

        public Value(string keyword, double[] vector)
        {
            _keyword = keyword;
            _text = Util.FormatVector(vector);
        }

        public Value(string keyword, double scalar)
        {
            _keyword = keyword;
            _text = Util.Format(scalar);
        }

        public override string ToString() => _keyword + " " + _text;
    }

    /// <summary>
    /// One value for one key of one file. With <see cref="Append"/> the value is added as an
    /// element of the list under the key instead of replacing what is there.
    /// </summary>
    public class Entry
    {
        public Entry(Address address, EntryKey key, object value, bool append = false)
        {
            Address = address;
            Key = key;
            Value = value;
            Append = append;
        }

        public Address Address { get; }
        public EntryKey Key { get; }
        public object Value { get; }
        public bool Append { get; }

        internal Entry Copy() => new Entry(Address, Key, Value is Foamonary f ? f.Copy() : Value, Append);

        /// <summary>Writes this entry into a file's dictionary.</summary>
        internal void ApplyTo(Foamonary root)
        {
            var dict = root;
            for (int i = 0; i < Key.Path.Length - 1; i++) dict = dict.GetOrAddFoamonary(Key.Path[i]);
            string last = Key.Path[Key.Path.Length - 1];
            object value = Value switch
            {
                Foamonary f => f.Copy(),
                string s => s,
                IFormattable n => n.ToString(n is double ? "R" : null, CultureInfo.InvariantCulture),
                _ => Value?.ToString() ?? "",
            };
            if (!Append) { dict.Set(last, value); return; }
            if (!(dict.TryGetValue(last, out var existing) && existing is Foamist list))
            {
                list = new Foamist();
                dict.Set(last, list);
            }
            list.Add(value);
        }
    }

    /// <summary>An ordered set of entries that together change a case's files.</summary>
    public class Setting
    {
        readonly List<Entry> _entries;

        public Setting() : this(new List<Entry>()) { }

        public Setting(List<Entry> entries)
        {
            _entries = new List<Entry>(entries);
        }

        public IEnumerable<Entry> Entries => _entries;

        public void AddEntry(Entry entry) => _entries.Add(entry);

        /// <summary>Adds the other setting's entries after these; where keys repeat, the later entry wins.</summary>
        public void AddSetting(Setting setting) => _entries.AddRange(setting.Entries);

        public Setting Copy() => new Setting(_entries.Select(e => e.Copy()).ToList());

        /// <summary>One container per file address, in first-seen order, each gathering its entries.</summary>
        internal IEnumerable<FileContainer> ToFileContainers() =>
            _entries.GroupBy(e => e.Address).Select(g => new FileContainer(g.Key, g));

        public override string ToString() => $"Setting ({_entries.Count} {(_entries.Count == 1 ? "entry" : "entries")})";
    }
}
