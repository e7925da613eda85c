/*
 * Runs short scripts through Host.Solve and checks what the setup components output. Each script
 * line either creates a component ("name = Component"), sets an input ("name.Input = value") or
 * wires one output into another component's input ("name.Input <- other.Output"). Wired entries
 * travel through key, entry and setting components and then back out through the deconstructors.
 * Other tests call the library's types directly: the boundary-file debugger, top-folder spellings,
 * appending versus replacing entries, parsing and printing an OpenFOAM dictionary, and identifier
 * validation.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using MetaFOAM;
using Xunit;

namespace Tests
{
    public class SetupTests
    {
        /// <summary>
        /// Keys written as "boundaryField ; front ; Uref" are split at the semicolons into separate
        /// path segments. TwoEntries relies on this script, so any change here also changes the
        /// four tests built on TwoEntries.
        /// </summary>
        const string AddressAndKey = "a = Create Address\na.Top Folder = 1\na.Region = air\na.File Name = controlDict\n"
            + "k = Create Entry Key\nk.Keys = boundaryField ; front ; Uref\n";

        /// <summary>
        /// Both entries share address a. The setting receives e before e2, and the deconstruct test
        /// depends on that order.
        /// </summary>
        const string TwoEntries = AddressAndKey
            + "e = Entry from a Key and Value\ne.Address <- a.Address\ne.Key <- k.Entry Key\ne.Value = 3\n"
            + "k2 = Create Entry Key\nk2.Keys = writeFormat\n"
            + "e2 = Entry from a Key and Value\ne2.Address <- a.Address\ne2.Key <- k2.Entry Key\ne2.Value = binary\n"
            + "s = Create Setting\ns.Entries <- e.Entry\ns.Entries <- e2.Entry\n";

        [Fact]
        public void CreateAddressJoinsTopFolderRegionAndFile()
        {
            var def = Host.Solve(AddressAndKey);
            // Top folder, region and file name are joined with forward slashes, giving
            // "system/air/controlDict" for this script.
            Assert.Equal("system/air/controlDict", def.Output("a", "Address").ToString());
        }

        [Fact]
        public void CreateEntryKeyKeepsTheSegmentsInOrder()
        {
            var key = Assert.IsType<EntryKey>(Host.Solve(AddressAndKey).Output("k", "Entry Key"));
            Assert.Equal(new[] { "boundaryField", "front", "Uref" }, key.Path);
        }

        [Fact]
        public void EntryFromAKeyAndValueOutputsTheEntry()
        {
            var entry = Assert.IsType<Entry>(Host.Solve(TwoEntries).Output("e", "Entry"));
            Assert.Equal("system/air/controlDict", entry.Address.ToString());
            // An entry key prints as its segments joined by dots, so the three segments set in
            // AddressAndKey read "boundaryField.front.Uref".
            Assert.Equal("boundaryField.front.Uref", entry.Key.ToString());
            Assert.Equal("3", entry.Value);
        }

        [Fact]
        public void CreateSettingThenDeconstructSettingGivesBothEntriesBack()
        {
            var def = Host.Solve(TwoEntries + "ds = Deconstruct Setting\nds.Setting <- s.Setting");
            var setting = Assert.IsType<Setting>(def.Output("s", "Setting"));
            Assert.Equal(2, setting.Entries.Count());
            // Deconstruct Setting hands the entries back in the order they were wired into s: the
            // three-segment key first, then writeFormat.
            Assert.Equal(new[] { "boundaryField.front.Uref", "writeFormat" }, def.Outputs("ds", "Entries").Cast<Entry>().Select(e => e.Key.ToString()));
        }

        [Fact]
        public void DeconstructEntryShowsAddressAndContent()
        {
            var def = Host.Solve(TwoEntries + "de = Deconstruct Entry\nde.Entry <- e2.Entry");
            Assert.Equal("system/air/controlDict", def.Output("de", "Address"));
            // Content is written as key, " : ", value, so e2 gives "writeFormat : binary".
            Assert.Equal("writeFormat : binary", def.Output("de", "Content"));
        }

        [Fact]
        public void DebuggerReadsTheStartFaceOfTheBuildingsPatch()
        {
            var path = Path.Combine(Path.GetTempPath(), "boundary_" + Guid.NewGuid().ToString("N"));
            var patches = new[] { "front", "back", "left", "right", "top", "ground", "buildings" };
            // Seven patches are written, each with 10 faces. Patch i starts at face 100 + 10·i, so
            // "buildings" at index 6 starts at 160 and every other patch has a different start.
            File.WriteAllText(path, "FoamFile { class polyBoundaryMesh; object boundary; }\n// patches\n7\n(\n"
                + string.Concat(patches.Select((p, i) => $"    {p}\n    {{\n        type wall;\n        inGroups 1(wall);\n        nFaces 10;\n        startFace {100 + 10 * i};\n    }}\n"))
                + ")\n");
            try
            {
                // The component looks up the buildings patch. Only that patch's start face is 160,
                // so this value shows the right patch was read.
                Assert.Equal("160", Host.Solve("d = Debugger\nd.File Path = " + path).Output("d", "Start Face"));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void DebuggerWithAMissingFileShowsTheErrorAndOutputsNothing()
        {
            var def = Host.Solve("d = Debugger\nd.File Path = /no/such/boundary");
            Assert.Null(def.Output("d", "Start Face"));
            // A missing file gives a null output and an error line prefixed with the component
            // name that includes the path it tried.
            Assert.Contains(def.Report(), l => l.StartsWith("d: Error:") && l.Contains("/no/such/boundary"));
        }

        [Fact]
        public void TopFolderSpellingsNameTheSameFolder()
        {
            var setting = new Setting();
            // The value is the double 4.0, yet the lookup below expects the text "4", so whole
            // numbers are printed without a decimal part.
            setting.AddEntry(new Entry(new Address(TopFolder.system, "decomposeParDict"), new EntryKey("numberOfSubdomains"), 4.0));
            setting.AddEntry(new Entry(new Address(TopFolder.GLOBAL_SETTINGS, "snappyHexMeshDict.veg"), new EntryKey("a"), "1"));
            setting.AddEntry(new Entry(new Address(TopFolder.SystemConstant, "air", "vegetationProperties"), new EntryKey("b"), "2"));
            var region = new AirRegion(setting);
            // GLOBAL_SETTINGS resolves to the same "system" folder as system. SystemConstant with
            // a region resolves under "constant". Containers keep the order in which their entries
            // were first added.
            Assert.Equal(new[] { "system/decomposeParDict", "system/snappyHexMeshDict.veg", "constant/air/vegetationProperties" },
                region.FileContainers.Select(f => f.Address.ToString()));
            var found = region.FileContainers.Single(f => f.Address.Equals(new Address(TopFolder.SYSTEM, "decomposeParDict")));
            Assert.True(found.Foamonary.TryGetValue("numberOfSubdomains", out var n));
            Assert.Equal("4", n);
            Assert.Equal(new Address(TopFolder.CONSTANT, "air", "x"), new Address(TopFolder.constant, "air", "x"));
        }

        [Fact]
        public void AppendAddsAListElementWhileAPlainEntryReplaces()
        {
            var address = new Address(TopFolder.constant, "buildings", "transportProperties");
            Foamonary Material(string name) { var f = new Foamonary(); f.AddValue("name", name); return f; }
            // The fourth argument chooses append (true) or replace (false). Two appends to
            // buildingMaterials make list elements 0 and 1. The two plain nu entries keep only the
            // later value, "2".
            var file = new FileContainer(address, new[]
            {
                new Entry(address, new EntryKey("buildingMaterials"), Material("layer1"), true),
                new Entry(address, new EntryKey("buildingMaterials"), Material("layer2"), true),
                new Entry(address, new EntryKey("nu"), "1", false),
                new Entry(address, new EntryKey("nu"), "2", false),
            });
            // Keys are flattened with dots, and list elements appear as their index, as in
            // "buildingMaterials.1.name".
            Assert.Equal(new[] { "buildingMaterials.0.name", "buildingMaterials.1.name", "nu" }, file.GetKeys());
            Assert.Equal(new[] { "layer1", "layer2", "2" }, file.GetValues());
        }

        [Fact]
        public void AnOpenFoamDictionaryPrintsAsItWasRead()
        {
            string text = "FoamFile\n{\n    class dictionary;\n}\n#include \"common\"\nwriteFormat binary;\nlevel (3 5);\n"
                + "internalField uniform (3 0 0);\nboundaryField\n{\n    front\n    {\n        Uref 3;\n    }\n}\n"
                + "features\n(\n    {\n        file \"buildings.eMesh\";\n        level 4;\n    }\n);\n";
            var sb = new StringBuilder();
            Util.PrintOFDictionaryNew(Util.ParseOFDictionaryNew(text.Split('\n')), 0, false, ref sb, false);
            // Carriage returns are removed before comparing, so the test passes whether or not the
            // printer ends lines with "\r\n". Everything else must round-trip exactly, including
            // the include line, the lists and the nested braces.
            Assert.Equal(text, sb.ToString().Replace("\r", ""));
        }

        [Fact]
        public void ValidateIdentifierRejectsNamesUnsafeForFilesOrShells()
        {
            Util.ValidateIdentifier("case_1.v2");
            // The rejected names are: empty, "..", names with a space, a slash, a semicolon or a
            // dollar sign, and names with a leading dash. "case_1.v2" shows that letters, digits,
            // underscores and dots are accepted.
            foreach (var bad in new[] { "", "..", "a b", "../x", "x;rm", "-rf", "a$b" })
                Assert.Throws<ArgumentException>(() => Util.ValidateIdentifier(bad));
        }
    }
}
