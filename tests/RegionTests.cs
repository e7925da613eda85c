/*
 * Tests the region and settings components by building small definitions from text scripts with
 * Host.Solve and reading their outputs back. In the scripts, "x = Component" adds a component,
 * "x.Input = value" sets an input, and "x.Input <- y.Output" wires one component's output into
 * another. Most checks wrap a Setting in an AirRegion and look up one key path in one of its file
 * containers. They confirm which file and which key an input lands in, and how its value is
 * formatted. Other tests cover the contents of whole regions, a reported input error, number
 * formatting under a decimal-comma culture, and a changed input layout that must survive writing
 * and reading a chunk.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Example;
using GH_IO.Serialization;
using MetaFOAM;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
    public class RegionTests
    {
        /// <summary>The value under a key path of one file of a setting (as its region would write it).</summary>
        static string Value(Setting setting, string file, string key)
        {
            // Single throws unless exactly one container has that address. Keys and values are
            // read as parallel lists, so a key's position gives its value, and a missing key gives
            // index -1, which makes the indexing throw instead of returning a value.
            var f = new AirRegion(setting).FileContainers.Single(c => c.Address.ToString() == file);
            return f.GetValues()[f.GetKeys().IndexOf(key)];
        }

        /// <summary>
        /// IsType fails unless the output is exactly a Setting, and it returns the output already
        /// cast.
        /// </summary>
        static Setting Setting(Definition def, string id, string output) => Assert.IsType<Setting>(def.Output(id, output));

        [Fact]
        public void AblConditionWritesTheInflowIntoUEpsilonAndK()
        {
            // The wind here is 3 m/s along +x, with roughness z0 set to 0.5.
            var def = Host.Solve("abl = ABL Condition\nabl.Wind Speed = 3\nabl.Wind Direction = 1,0,0\nabl.z0 = 0.5\nds = Deconstruct Setting\nds.Setting <- abl.ABL Settings");
            var entries = def.Outputs("ds", "Entries").Cast<Entry>().ToList();
            // Every one of the 14 entries must be written under 0/air/; none goes elsewhere.
            Assert.Equal(14, entries.Count);
            Assert.All(entries, e => Assert.StartsWith("0/air/", e.Address.ToString()));
            var s = Setting(def, "abl", "ABL Settings");
            // A speed of 3 along the direction (1,0,0) gives the velocity vector (3 0 0).
            Assert.Equal("uniform (3 0 0)", Value(s, "0/air/U", "internalField"));
            // The same reference speed and roughness must appear at the front boundary of all
            // three files. z0 is written with the uniform prefix, while Uref is written as a bare
            // number.
            foreach (var file in new[] { "0/air/U", "0/air/epsilon", "0/air/k" })
            {
                Assert.Equal("3", Value(s, file, "boundaryField.front.Uref"));
                Assert.Equal("uniform 0.5", Value(s, file, "boundaryField.front.z0"));
            }
        }

        [Fact]
        public void AirRegionFromAblHoldsItsThreeFiles()
        {
            // The ABL output is wired into the Air Region, and Deconstruct Region then exposes
            // that region's name, files and setting.
            var def = Host.Solve("abl = ABL Condition\nabl.Wind Speed = 3\nair = Air Region\nair.ABL Settings <- abl.ABL Settings\n"
                + "dr = Deconstruct Region\ndr.Region <- air.Air Region");
            Assert.Equal("air", def.Output("dr", "Name"));
            Assert.Equal(new[] { "0/air/U", "0/air/epsilon", "0/air/k" }, def.Outputs("dr", "File Containers").Select(f => ((FileContainer)f).Address.ToString()));
            // The region's setting keeps all 14 entries of the ABL setting it was built from.
            Assert.Equal(14, Setting(def, "dr", "Setting").Entries.Count());
        }

        [Fact]
        public void BuildingMaterialTakesTheChosenModelAndAnOverride()
        {
            // Only the density is overridden, so the other properties keep the values of the
            // chosen model.
            var def = Host.Solve("m = Building Material\nm.Material = Hamstad5Brick\nm.Density (rho) = 1800");
            var entry = Setting(def, "m", "Material Settings").Entries.Single();
            Assert.Equal("constant/buildings/transportProperties", entry.Address.ToString());
            Assert.True(entry.Append);
            var material = Assert.IsType<Foamonary>(entry.Value);
            Assert.Equal("Hamstad5Brick", material.GetValue("buildingMaterialModel"));
            Assert.Equal("1800", material.GetValue("rho"));
            // The specific heat keeps the model's value of 1000 because it was not overridden.
            Assert.Equal("1000", material.GetValue("cap"));
        }

        [Fact]
        public void BuildingMeshSettingsFillTheAirAndVegetationMeshDictionaries()
        {
            // Only the maximum level is set, so the minimum keeps its default.
            var s = Setting(Host.Solve("bm = Building Mesh Settings\nbm.Surface Level Max = 5"), "bm", "Building Mesh Settings");
            foreach (var file in new[] { "system/snappyHexMeshDict.air", "system/snappyHexMeshDict.veg" })
            {
                // The level pair is written as (min max): the default minimum 3 followed by the
                // maximum 5.
                Assert.Equal("(3 5)", Value(s, file, "castellatedMeshControls.refinementSurfaces.buildings.level"));
                // The file name is quoted inside the value, and it is the same in the air and
                // vegetation dictionaries.
                Assert.Equal("\"buildings.eMesh\"", Value(s, file, "castellatedMeshControls.features.0.file"));
            }
        }

        [Fact]
        public void BuildingMeshSettingsWithMinAboveMaxReportsTheErrorAndOutputsNothing()
        {
            // A minimum of 4 above a maximum of 3 is an invalid pair.
            var def = Host.Solve("bm = Building Mesh Settings\nbm.Surface Level Min = 4\nbm.Surface Level Max = 3");
            Assert.Null(def.Output("bm", "Building Mesh Settings"));
            // The component reports an error that names lowerSrfRefLevel, and its output stays
            // null.
            Assert.Contains(def.Report(), l => l.StartsWith("bm: Error:") && l.Contains("lowerSrfRefLevel"));
        }

        [Fact]
        public void BuildingRegionHoldsItsSurfaceAndFiles()
        {
            // Region b gets different outer and inner materials plus mesh settings, while region
            // b1 uses the single material m1 for both layers and no mesh settings.
            var def = Host.Solve("m1 = Building Material\nm2 = Building Material\nm2.Material = HamstadPlaster\nbm = Building Mesh Settings\n"
                + "b = Building Region\nb.Building Mesh = box 0,0,0 10,10,20\nb.Outer Material <- m1.Material Settings\nb.Inner Material <- m2.Material Settings\n"
                + "b.Mesh Settings <- bm.Building Mesh Settings\nb1 = Building Region\nb1.Building Mesh = box 0,0,0 1,1,1\nb1.Outer Material <- m1.Material Settings\nb1.Inner Material <- m1.Material Settings");
            var region = Assert.IsType<BuildingRegion>(def.Output("b", "Building Region"));
            Assert.Equal("buildings", region.Name);
            // A triangulated box has 6 sides of 2 triangles each, which makes 12 faces.
            Assert.Equal(12, region.Mesh.Faces.Count);
            var files = region.FileContainers.Select(f => f.Address.ToString()).ToList();
            // The STL surface comes first among the region's containers.
            Assert.Equal("constant/triSurface/buildings.stl", files[0]);
            Assert.Contains("system/buildings/extrudeMeshDict_buildings_layer2", files);
            // The material names in a Building Region's transportProperties, in order.
            IEnumerable<string> MaterialNames(string id)
            {
                var materials = Assert.IsType<BuildingRegion>(def.Output(id, "Building Region")).FileContainers.Single(f => f.Address.ToString() == "constant/buildings/transportProperties");
                // Keys and values are paired by position, and only the values of keys ending in
                // ".name" are kept.
                return materials.GetKeys().Zip(materials.GetValues(), (k, v) => (k, v)).Where(p => p.k.EndsWith(".name")).Select(p => p.v);
            }
            Assert.Equal(new[] { "buildings_layer1", "buildings_layer2" }, MaterialNames("b"));
            // One material on both layers is tagged once for each, and the material's own setting keeps its name.
            Assert.Equal(new[] { "buildings_layer1", "buildings_layer2" }, MaterialNames("b1"));
            Assert.Equal("buildings", ((Foamonary)Setting(def, "m1", "Material Settings").Entries.First().Value).GetValue("name"));
            // The room temperature file holds a single row at time 0 with 295.15 K, which is 22
            // °C. Carriage returns are stripped so the check holds with either kind of line
            // ending.
            Assert.Equal("(\n    (0   295.15)\n)\n", region.FileContainers.Single(f => f.Address.ToString() == "0/buildings/T_room.dat").GetRawContent().Replace("\r", ""));
        }

        [Fact]
        public void DeconstructFileContainerShowsKeysValuesAndTheSurface()
        {
            // Deconstruct FileContainer receives the whole list of containers, so each of its
            // outputs has one item per container, and item 0 is the STL.
            var def = Host.Solve("b = Building Region\nb.Building Mesh = box 0,0,0 1,1,1\nm = Building Material\nb.Outer Material <- m.Material Settings\n"
                + "b.Inner Material <- m.Material Settings\ndr = Deconstruct Region\ndr.Region <- b.Building Region\nf = Deconstruct FileContainer\nf.File Container <- dr.File Containers");
            Assert.Equal("stl", def.Outputs("f", "File Type")[0]);
            // For an STL container, the raw content is the mesh itself rather than text.
            Assert.Equal(12, Assert.IsType<Mesh>(def.Outputs("f", "Raw Content")[0]).Faces.Count);
            // This key comes from one of the extrude dictionaries among the containers.
            Assert.Contains("linearNormalCoeffs.thickness", def.Outputs("f", "Keys"));
            // The total raw content keeps the text of whole files, including the T_room.dat table.
            Assert.Contains(def.Outputs("f", "Total Raw Content"), t => ((string)t).Contains("(0   295.15)"));
        }

        [Fact]
        public void VegetationPropertiesShowAllCoefficientsAddsThreeInputsAndIsSaved()
        {
            var def = Host.Solve("vp = Vegetation Properties");
            // In its default layout the component shows three inputs.
            Assert.Equal(3, def.Components["vp"].Params.Input.Count);
            // The stored value is the whole entry line: keyword, dimension set and number.
            Assert.Equal("C       [ 0 -1 0.5 0 0 0 0 ] 131.035", Value(Setting(def, "vp", "Vegetation Properties"), "constant/air/vegetationProperties", "simplifiedVegetationCoeffs.C"));
            // The menu item switches the component to six inputs, so Cd must be set afterwards and
            // the definition solved again before it takes effect.
            def.Menu("vp", "Show All Coefficients (Cd, C, nEvapSides)");
            def.Set("vp", "Cd", "0.3");
            def.Solve();
            Assert.Equal(new[] { "Cd", "C", "l", "rsMin", "EvapSides", "kc" }, def.Components["vp"].Params.Input.Select(p => p.NickName));
            Assert.Equal("0.3", Value(Setting(def, "vp", "Vegetation Properties"), "constant/air/vegetationProperties", "simplifiedVegetationCoeffs.Cd"));
            // The component is written to a chunk and read into a fresh instance; six inputs after
            // reading show that the menu choice is saved.
            var chunk = new GH_LooseChunk("vp");
            def.Components["vp"].Write(chunk);
            var reopened = Definition.Create("Vegetation Properties");
            reopened.Read(chunk);
            Assert.Equal(6, reopened.Params.Input.Count);
        }

        [Fact]
        public void VegetationMeshSettingsGoToTheVegetationMeshDictionary()
        {
            var s = Setting(Host.Solve("vm = Vegetation Mesh Settings"), "vm", "Vegetation Mesh Settings");
            // Vegetation surfaces default to a level pair of (4 5).
            Assert.Equal("(4 5)", Value(s, "system/snappyHexMeshDict.veg", "castellatedMeshControls.refinementSurfaces.vegetation.level"));
            // The feature-edge refinement level defaults to 2.
            Assert.Equal("2", Value(s, "system/snappyHexMeshDict.veg", "castellatedMeshControls.features.0.level"));
        }

        [Fact]
        public void VegetationRegionHoldsItsSurfaceLadAndSettings()
        {
            var def = Host.Solve("vp = Vegetation Properties\nvm = Vegetation Mesh Settings\nv = Vegetation Region\nv.Vegetation Mesh = box 0,0,0 10,10,8\n"
                + "v.Leaf Area Density = 2\nv.Vegetation Properties <- vp.Vegetation Properties\nv.Mesh Settings <- vm.Vegetation Mesh Settings");
            var region = Assert.IsType<VegetationRegion>(def.Output("v", "Vegetation Region"));
            Assert.Equal(("vegetation", 2.0, 12), (region.Name, region.LAD, region.Mesh.Faces.Count));
            Assert.Equal(new[] { "constant/triSurface/vegetation.stl", "system/snappyHexMeshDict.veg", "constant/air/vegetationProperties" },
                region.FileContainers.Select(f => f.Address.ToString()));
        }

        [Fact]
        public void SimulationMeshSettingsFillEveryRegionsMeshDictionary()
        {
            // One box refinement level is applied to the mesh dictionaries of the air, vegetation
            // and terrain regions alike.
            var s = Setting(Host.Solve("sm = Simulation Mesh Settings\nsm.Box Refinement Level = 3"), "sm", "Simulation Mesh Settings");
            Assert.Equal("on", Value(s, "system/snappyHexMeshDict.air", "addLayers"));
            foreach (var r in new[] { "air", "veg", "terrain" })
                Assert.Equal("((1E15 3))", Value(s, "system/snappyHexMeshDict." + r, "castellatedMeshControls.refinementRegions.refinementBox.levels"));
            // The included angle for surface features defaults to 90.
            Assert.Equal("90", Value(s, "system/surfaceFeaturesDict", "includedAngle"));
        }

        [Fact]
        public void SimulationSettingsWriteFormatAndCpuCount()
        {
            // The three inputs go into two different files: the write format and damping thickness
            // into controlDict, and the CPU count into decomposeParDict.
            var s = Setting(Host.Solve("ss = Simulation Settings\nss.Write Format = binary\nss.CPU Count = 4\nss.Damping Thickness = 5"), "ss", "Simulation Settings");
            Assert.Equal("binary", Value(s, "system/controlDict", "writeFormat"));
            Assert.Equal("4", Value(s, "system/decomposeParDict", "numberOfSubdomains"));
            // The damping thickness sits under the blendingCoeffs sub-dictionary.
            Assert.Equal("5", Value(s, "system/controlDict", "blendingCoeffs.dampingThickness"));
        }

        [Fact]
        public void BoxDomainListsCellSizeAndPaddingsWithMinusOneForUnset()
        {
            var def = Host.Solve("box = Box Domain\nbox.Cell Size = 10\nbox.Front Extension = 50");
            // The cell size comes first and the front extension second. Each padding that was not
            // set is written as -1.
            Assert.Equal(new object[] { 10.0, 50.0, -1.0, -1.0, -1.0, -1.0 }, def.Outputs("box", "Domain Parameters"));
        }

        [Fact]
        public void GrassNamesOnePatchACurveAndWritesDecimalPoints()
        {
            // The current culture is saved and then restored in finally, so a throwing Solve
            // cannot leave de-DE active for other tests.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");  // a decimal comma
            Definition def;
            // The two lines become two grass patches, numbered from zero.
            try { def = Host.Solve("g = Grass\ng.Boundary = line 0,0,0 10,0,0 ; line 0,10,0 10,10,0\nds = Deconstruct Setting\nds.Setting <- g.Grass Settings\nde = Deconstruct Entry\nde.Entry <- ds.Entries"); }
            finally { CultureInfo.CurrentCulture = culture; }
            Assert.Equal("constant/air/grassProperties", def.Output("de", "Address"));
            Assert.StartsWith("grassPatches (grass_patch0 grass_patch1);", (string)def.Output("de", "Content"));
            // Under de-DE, 0.2 would print as "0,2"; the expected point shows the value is written
            // independently of the culture.
            Assert.Equal("0.2", ((Foamonary)Setting(def, "g", "Grass Settings").Entries.Single().Value).GetValue("Cd"));
        }

        [Fact]
        public void SoilAndSurfaceMaterialsNameTheTerrainLayers()
        {
            // The soil keeps its default model, while the surface is switched to HamstadConcrete.
            var def = Host.Solve("soil = Soil Material\nsrf = Terrain Surface Material\nsrf.Material = HamstadConcrete");
            var soil = (Foamonary)Setting(def, "soil", "Soil Material Settings").Entries.Single().Value;
            var surface = (Foamonary)Setting(def, "srf", "Surface Material Settings").Entries.Single().Value;
            // The soil material takes the name terrain_layer2 and the surface material takes
            // terrain_layer1, each with its own model's density.
            Assert.Equal(("terrain_layer2", "Soil", "1150"), (soil.GetValue("name"), soil.GetValue("buildingMaterialModel"), soil.GetValue("rho")));
            Assert.Equal(("terrain_layer1", "HamstadConcrete", "1980"), (surface.GetValue("name"), surface.GetValue("buildingMaterialModel"), surface.GetValue("rho")));
        }

        [Fact]
        public void TerrainMeshSettingsGoToTheTerrainExtrudeDictionaries()
        {
            var s = Setting(Host.Solve("tm = Terrain Mesh Settings\ntm.Soil Layer Count = 6"), "tm", "Terrain Mesh Settings");
            // Only the soil layer count was set, so layer 1 keeps its default of 4 while layer 2
            // takes the 6.
            Assert.Equal("4", Value(s, "system/terrain/extrudeMeshDict_terrain_layer1", "nLayers"));
            Assert.Equal("6", Value(s, "system/terrain/extrudeMeshDict_terrain_layer2", "nLayers"));
        }

        [Fact]
        public void TerrainRegionStartsAtTheGivenTemperature()
        {
            // The terrain temperature is given in °C: 25 °C plus 273.15 gives the 298.15 K written
            // below.
            var def = Host.Solve("soil = Soil Material\nsrf = Terrain Surface Material\ntm = Terrain Mesh Settings\nt = Terrain Region\n"
                + "t.Surface Material <- srf.Surface Material Settings\nt.Soil Material <- soil.Soil Material Settings\nt.Terrain Temperature = 25\nt.Mesh Settings <- tm.Terrain Mesh Settings");
            var region = Assert.IsType<TerrainRegion>(def.Output("t", "Terrain Region"));
            Assert.Equal("terrain", region.Name);
            var ts = region.FileContainers.Single(f => f.Address.ToString() == "0/terrain/Ts");
            // All three values in Ts carry the same start temperature.
            Assert.Equal(new[] { "uniform 298.15", "uniform 298.15", "uniform 298.15" }, ts.GetValues());
            var layer1 = region.FileContainers.Single(f => f.Address.ToString() == "system/terrain/extrudeMeshDict_terrain_layer1");
            // The keys come in a fixed order, so the value at index 2 is the thickness.
            Assert.Equal(new[] { "nLayers", "expansionRatio", "linearNormalCoeffs.thickness" }, layer1.GetKeys());
            Assert.Equal("0.1", layer1.GetValues()[2]);
        }
    }
}
