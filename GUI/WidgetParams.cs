using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace GUI
{
    /// <summary>A bool input that the user ticks on the component.</summary>
    public class GH_ToggleParam : Param_Boolean
    {
        public GH_ToggleParam(string name, string nickname, string description, GH_Component owner, bool defaultValue = false)
        {
            Name = name; NickName = nickname; Description = description; Owner = owner;
            Access = GH_ParamAccess.item;
            SetPersistentData(defaultValue);
        }

        public bool Value => PersistentData.FirstOrDefault()?.Value ?? false;

        /// <summary>
        /// Ticks or unticks the toggle, as a click on it does: outside a solution (a scheduled
        /// callback) the owner solves again with it; within one it takes effect at the next. A toggle
        /// that already holds the value is left as it is.
        /// </summary>
        public void SetToggle(bool value)
        {
            if (Value == value) return;
            SetPersistentData(value);
            if (Owner is GH_DocumentObject owner && owner.OnPingDocument()?.SolutionState != GH_SolutionState.Solving) owner.ExpireSolution(false);
        }

        public override Guid ComponentGuid => new Guid("5E0B6A2C-4F1B-4B7A-9F43-0C6F4F7E3A11");
    }

    /// <summary>
    /// A text input whose value is the chosen option's name. The label drawn for an option may be
    /// changed by <c>displayOverride</c>; with <c>multiSelect</c> the user ticks several options,
    /// kept in <see cref="Options"/>.
    /// </summary>
    public class GH_DropdownParam : Param_String
    {
        readonly List<string> _names;
        readonly Action _onChanged;
        readonly Func<string, string> _display;

        public GH_DropdownParam(IEnumerable<string> optionNames, string name, string nickname, string description, GH_Component owner,
            IEnumerable<string> optionSymbols = null, string startingValue = null, IEnumerable<string> optionDescriptions = null,
            bool showSymbols = false, Action onChanged = null, Func<string, string> displayOverride = null, bool multiSelect = false,
            bool optional = false, GH_ParamAccess access = GH_ParamAccess.item, bool hideName = false, bool showArrow = true, bool compact = false)
        {
            Name = name; NickName = nickname; Description = description; Owner = owner;
            Access = access; Optional = optional;
            _names = optionNames.ToList();
            _onChanged = onChanged;
            _display = displayOverride;
            MultiSelect = multiSelect;
            Options = _names.ToDictionary(n => n, n => false);
            var start = startingValue ?? _names.FirstOrDefault();
            if (!multiSelect && start != null) { Options[start] = true; SetPersistentData(start); }
        }

        public bool MultiSelect { get; }

        /// <summary>Each option's name and whether it is chosen.</summary>
        public Dictionary<string, bool> Options { get; }

        /// <summary>The chosen options, in the dropdown's order.</summary>
        IEnumerable<string> Chosen => Options.Where(o => o.Value).Select(o => o.Key);

        public string DisplayLabel(string option) => _display?.Invoke(option) ?? option;

        /// <summary>Chooses an option, as a click on it in the dropdown does (ticks or unticks it with multiSelect).</summary>
        public void Choose(string option)
        {
            if (!Options.ContainsKey(option)) throw new ArgumentException($"'{option}' is not an option of {Name}");
            if (MultiSelect) Options[option] = !Options[option];
            else
            {
                foreach (var k in _names) Options[k] = k == option;
                SetPersistentData(option);
            }
            _onChanged?.Invoke();
            (Owner as GH_DocumentObject)?.ExpireSolution(true);
        }

        /// <summary>The chosen options, kept with the document.</summary>
        public override string SaveData() => string.Join("\n", Chosen);

        public override void LoadData(string data)
        {
            var chosen = data.Split('\n');
            foreach (var k in _names) Options[k] = chosen.Contains(k);
            if (!MultiSelect && chosen[0].Length > 0) SetPersistentData(chosen[0]);
        }

        protected override void CollectPersistentData()
        {
            var ticked = Chosen.ToList();
            if (!MultiSelect) base.CollectPersistentData();
            // An item input takes the ticked options as one item, so its owner solves once.
            else if (Access == GH_ParamAccess.item) { if (ticked.Count > 0) m_data.Append(new GH_String(string.Join(", ", ticked))); }
            else foreach (var t in ticked) m_data.Append(new GH_String(t));
        }

        public override Guid ComponentGuid => new Guid("9B1C7D3E-2A4F-4E61-8C5D-7F0A3B6E2D44");
    }

    /// <summary>Registers the widget parameters with the component server.</summary>
    public static class WidgetParamProxies
    {
        static bool _registered;

        /// <summary>Registers once, however often it is called.</summary>
        public static void Register()
        {
            if (_registered) return;
            _registered = true;
            var server = Grasshopper.Instances.ComponentServer;
            server.AddProxy(typeof(GH_ToggleParam));
            server.AddProxy(typeof(GH_DropdownParam));
        }
    }
}
