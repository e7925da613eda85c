/*
 * Four hidden components build MetaFOAM building blocks by hand: an Address, an EntryKey, an Entry
 * and a Setting. They chain in that order. An Address and an EntryKey feed the Entry component,
 * and a list of Entries feeds the Setting component. Each SolveInstance returns without output
 * when a required read fails; otherwise it wraps its inputs in one new object.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using MetaFOAM;

namespace OutdoorPlus
{
    /// <summary>
    /// Builds an Address from a top-folder index, a region, optional middle folders and a file
    /// name.
    /// </summary>
    public class CreateAddressCMP : GH_Component
    {
        public CreateAddressCMP()
            : base("Create Address", "Address", "Create a MetaFOAM Address for entries and settings.", "Eddy3D", "00 | Setup")
        {
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("13E2E28E-9139-4AC5-9292-CFF8F4582AF3");

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // This integer is cast straight to TopFolder below with no range check. The mapping in
            // the description therefore depends on the order of that enum.
            pManager.AddIntegerParameter("Top Folder", "Top", "Top folder index: 0=root, 1=system, 2=constant, 3=zero.", GH_ParamAccess.item);
            pManager.AddTextParameter("Region", "Region", "Region name.", GH_ParamAccess.item);
            pManager.AddTextParameter("Middle Folders", "Folders", "Optional subfolders between region and file.", GH_ParamAccess.list);
            // This is set before File is added, so index 2 refers to the Folders input, and File
            // becomes index 3.
            pManager[2].Optional = true;
            pManager.AddTextParameter("File Name", "File", "Target file name.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Address", "Address", "Created address.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int topIndex = 0;
            string region = "";
            List<string> folders = new List<string>();
            string file = "";

            if (!DA.GetData(0, ref topIndex)) return;
            if (!DA.GetData(1, ref region)) return;
            // With no folders connected, an empty array of middle folders is passed.
            DA.GetDataList(2, folders);
            if (!DA.GetData(3, ref file)) return;

            Address address = new Address((TopFolder)topIndex, region, folders.ToArray(), file);
            DA.SetData(0, address);
        }
    }

    /// <summary>
    /// Builds an EntryKey from an ordered list of key segments, such as boundaryField, front, Uref.
    /// </summary>
    public class CreateEntryKeyCMP : GH_Component
    {
        public CreateEntryKeyCMP()
            : base("Create Entry Key", "EntryKey", "Create a MetaFOAM EntryKey from key segments.", "Eddy3D", "00 | Setup")
        {
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("22E0C033-2E2D-45D7-8E2C-39B928981AC5");

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Keys", "Keys", "Key segments in order (e.g., boundaryField, inlet, type).", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Entry Key", "Key", "EntryKey instance.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<string> keys = new List<string>();
            // Returns without output when no segments are received.
            if (!DA.GetDataList(0, keys)) return;
            EntryKey entryKey = new EntryKey(keys.ToArray());
            DA.SetData(0, entryKey);
        }
    }

    /// <summary>
    /// Combines an Address, an EntryKey and a text value into one Entry.
    /// </summary>
    public class CreateEntryKeyValueCMP : GH_Component
    {
        public CreateEntryKeyValueCMP()
            : base("Entry from a Key and Value", "Entry", "Create an Entry from address, key, and value.", "Eddy3D", "00 | Setup")
        {
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("2EDEF98B-9C2E-426F-9C06-76851DB05164");

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Address", "Address", "Address where the entry will modify or add content.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Key", "Key", "Entry key.", GH_ParamAccess.item);
            pManager.AddTextParameter("Value", "Value", "Entry value.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Entry", "Entry", "Created entry.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Address address = null;
            EntryKey key = null;
            string value = "";

            if (!DA.GetData(0, ref address)) return;
            if (!DA.GetData(1, ref key)) return;
            // The value is not required, so a failed read keeps the empty string.
            DA.GetData(2, ref value);
            DA.SetData(0, new Entry(address, key, value));
        }
    }

    /// <summary>
    /// Wraps a list of Entries into one Setting.
    /// </summary>
    public class CreateSettingCMP : GH_Component
    {
        public CreateSettingCMP()
            : base("Create Setting", "Setting", "Create a Setting from a list of entries.", "Eddy3D", "00 | Setup")
        {
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("56D5BC72-6642-4770-B6C1-957330FF2BB8");

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Entries", "Entries", "Entries to add to the Setting.", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Setting", "Setting", "Created Setting instance.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Entry> entries = new List<Entry>();
            // Returns without output when GetDataList reports no entries.
            if (!DA.GetDataList(0, entries)) return;

            Setting setting = new Setting(entries);
            DA.SetData(0, setting);
        }
    }
}
