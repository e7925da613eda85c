/*
 * Solves the MRT components through the host on the scene that Scene writes, then checks annual
 * MRT, the result cache, the Radiance and EnergyPlus options, the missing-EPW error and material
 * reflectance. Scene creates a new temp folder with a clear EPW and a ground OBJ and returns
 * definition text, and each test appends its own lines, such as Run or Settings. Solves that need
 * Radiance or EnergyPlus run inside WithStandIns, so stubs/bin is first on PATH only for that
 * solve. Probes reads the RadProbe results that the assertions compare.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MetaFOAM;
using Radiance;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The MRT components through the host: a 40 x 40 m ground, a 10 x 10 x 15 m building, a sensor
    /// just north of it and one in the open, a clear year (example/clear_epw.py). The cache and the
    /// default work folder live under the tests' HOME (tests.runsettings).
    /// </summary>
    public class MrtRunTests
    {
        // 21 June, the hour ending 13:00 local standard time: the sun stands high in the south.
        const int Noon = 171 * 24 + 12;

        /// <summary>
        /// Found once, by walking up from the test binary folder until example/clear_epw.py exists.
        /// </summary>
        static readonly string Repo = FindRepo();

        static string FindRepo()
        {
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "example", "clear_epw.py"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        /// <summary>A temp folder holding the clear EPW and the ground; the definition of the scene.</summary>
        static (string Dir, string Epw, string Text) Scene(string extra = "")
        {
            // A GUID folder keeps each scene's EPW and ground apart.
            var dir = Path.Combine(Path.GetTempPath(), "mrt_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var epw = Path.Combine(dir, "clear.epw");
            // WaitForExit makes sure the EPW exists before the definition refers to it.
            Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(Repo, "example", "clear_epw.py")}\" \"{epw}\"") { UseShellExecute = false }).WaitForExit();
            // One quad from -5 to 35 in x and y, which takes in the building at 10 to 20.
            File.WriteAllText(Path.Combine(dir, "ground.obj"), "v -5 -5 0\nv 35 -5 0\nv 35 35 0\nv -5 35 0\nf 1 2 3 4\n");
            // The sensor at 15,22 is 2 m north of the building's north face at y = 20, and the one
            // at the origin stands in the open.
            return (dir, epw, $@"g = MRT Surface
g.Geometry = obj {dir}/ground.obj
g.Type = 1
b = MRT Surface
b.Geometry = box 10,10,0 20,20,15
s = MRT Sensors
s.Points = 15,22,1.5 ; 0,0,1.5
m = MRT
m.Surfaces <- g.Surface
m.Surfaces <- b.Surface
m.Sensors <- s.Sensors
m.EPW = {epw}
{extra}");
        }

        /// <summary>The Radiance and EnergyPlus stand-ins (stubs/bin) first on PATH.</summary>
        static void WithStandIns(Action action)
        {
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Repo, "stubs", "bin") + Path.PathSeparator + path);
            try { action(); }
            finally { Environment.SetEnvironmentVariable("PATH", path); }
        }

        static RadProbe[] Probes(Example.Definition def) => def.Outputs("m", "Probes").Cast<RadProbe>().ToArray();

        [Fact]
        public void RunGivesTheShadedSensorALowerMrtThanTheOpenOneThenASecondSolveGivesTheCache()
        {
            var (_, epw, text) = Scene();
            var def = Host.Solve(text + "m.Run = true\n");

            Assert.Equal(2, def.Outputs("m", "Points").Count);
            // Output 1 holds MRT as a tree with one branch per sensor and 8760 values in each.
            var mrt = def.Components["m"].Params.Output[1].VolatileData;
            Assert.Equal(2, mrt.PathCount);
            Assert.All(mrt.Paths, p => Assert.Equal(8760, mrt.get_Branch(p).Count));
            Assert.IsType<Rhino.Geometry.Mesh>(def.Output("m", "Sky Dome"));
            var probes = Probes(def);
            float shaded = probes[0].Mrt[Noon], open = probes[1].Mrt[Noon];
            // At noon the open sensor must be more than 5 degrees warmer than the shaded one, and
            // also more than 5 degrees above the air.
            Assert.True(open > shaded + 5, $"open {open} shaded {shaded}");
            Assert.True(open > new Weather(epw).DryBulbTemp[Noon] + 5);
            // The Run toggle at input index 5 is reset to false after the run.
            Assert.False(((GUI.GH_ToggleParam)def.Components["m"].Params.Input[5]).Value);

            // A new document with the same inputs and Run off reads the result back from the cache.
            var again = Host.Solve(text);
            Assert.Equal(probes.Select(p => p.Mrt), Probes(again).Select(p => p.Mrt));
            // The cached solve raises no remark.
            Assert.Empty(again.Components["m"].RuntimeMessages(Grasshopper.Kernel.GH_RuntimeMessageLevel.Remark));
        }

        [Fact]
        public void RadianceReflectionsRunTheDdsChainAndItsIrradianceReachesTheProbes()
        {
            // An explicit working folder lets the test find the .ill files afterwards.
            var work = Path.Combine(Path.GetTempPath(), "mrt_work_" + Guid.NewGuid().ToString("N"));
            var (_, epw, text) = Scene($"c = MRT Settings\nc.Radiance Reflections = true\nm.Settings <- c.Settings\nm.Working Directory = {work}\nm.Run = true\n");
            Example.Definition def = null;
            WithStandIns(() => def = Host.Solve(text));

            var output = Path.Combine(work, "mrt", "Rad", "output");
            var probes = Probes(def).Select(p => new RadProbe { Point = p.Point }).ToArray();
            // Maps the two .ill files onto fresh probes; equal shortwave shows that these files
            // are what fed the component's probes.
            DdsResultMapper.Map(probes, DdsIllReader.Read(Path.Combine(output, "annual_total.ill")),
                DdsIllReader.Read(Path.Combine(output, "annual_dir.ill")), new Weather(epw).SolarElevation);
            Assert.Equal(probes.Select(p => p.Shortwave), Probes(def).Select(p => p.Shortwave));
            // At noon the open sensor gets over 100 more shortwave than the shaded one.
            Assert.True(probes[1].Shortwave[Noon] > probes[0].Shortwave[Noon] + 100);
        }

        [Fact]
        public void EnergyPlusSurfacesWithoutAWorkingDirectoryRunInTheDefaultOneAndWarmTheSunlitGround()
        {
            var (_, epw, text) = Scene("c = MRT Settings\nc.EnergyPlus Surfaces = true\nm.Settings <- c.Settings\nm.Run = true\n");
            Example.Definition def = null;
            WithStandIns(() => def = Host.Solve(text));

            var ground = (MrtSurface)def.Output("g", "Surface");
            Assert.Contains(ground.Polys, p => p.SimulatedTemperature?.Length == 8760);
            // An EddySimout.eso file somewhere under the user profile shows that EnergyPlus ran in
            // the default folder.
            Assert.NotEmpty(Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "EddySimout.eso", SearchOption.AllDirectories));
            // The open sensor sees the sunlit ground hotter than the air.
            Assert.True(Probes(def)[1].LongwaveMrt[Noon] > new Weather(epw).DryBulbTemp[Noon]);
        }

        [Fact]
        public void EnergyPlusSurfacesSwitchedOffGiveTheMrtOfARunWithoutThem()
        {
            var (_, _, text) = Scene("c = MRT Settings\nc.EnergyPlus Surfaces = true\nm.Settings <- c.Settings\nm.Run = true\n");
            Example.Definition def = null;
            WithStandIns(() =>
            {
                def = Host.Solve(text);
                // Load adds lines to the existing definition, switching EnergyPlus off and Run on
                // again before it is solved again.
                def.Load("c.EnergyPlus Surfaces = false\nm.Run = true");
                def.Solve();
            });
            // A scene without MRT Settings must give exactly the same MRT for the open sensor.
            var fresh = Host.Solve(Scene().Text + "m.Run = true\n");
            Assert.Equal(Probes(fresh)[1].Mrt, Probes(def)[1].Mrt);
        }

        [Fact]
        public void RunWithoutAnExistingEpwIsAnError()
        {
            var (dir, _, text) = Scene("m.Run = true\n");
            // Only the file name changes, so the folder in the expected error is the scene's own.
            var def = Host.Solve(text.Replace("clear.epw", "missing.epw"));

            Assert.Equal($"EPW file not found: {dir}/missing.epw", def.Components["m"].RuntimeMessages(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error).Single());
            // The error leaves the MRT output empty.
            Assert.Empty(def.Outputs("m", "MRT"));
        }

        [Fact]
        public void TreeAndVegetationSettingsGiveTheReflectanceMrtSurfaceApplies()
        {
            var def = Host.Solve(@"t = Tree Settings
t.Reflectivity = 0.3
v = Vegetation Settings
v.LeafReflectivity = 0.1
ts = MRT Surface
ts.Geometry = box 0,0,3 4,4,6
ts.Type = 3
ts.Material <- t.Material
vs = MRT Surface
vs.Geometry = box 6,0,0 8,2,0.5
vs.Type = 2
vs.Material <- v.Material");

            var tree = (MrtSurface)def.Output("ts", "Surface");
            var veg = (MrtSurface)def.Output("vs", "Surface");
            // Each polygon takes its refl from the material: 0.3 from Tree Settings and 0.1 from
            // the Vegetation Settings' LeafReflectivity.
            Assert.All(tree.Polys, p => Assert.Equal(0.3, p.refl));
            Assert.All(veg.Polys, p => Assert.Equal(0.1, p.refl));
            Assert.Equal(0.3, tree.Material.Reflectance);
            // Type 2 gives the Vegetation surface type.
            Assert.Equal(RadiationSurfaceType.Vegetation, veg.Type);
        }
    }
}
