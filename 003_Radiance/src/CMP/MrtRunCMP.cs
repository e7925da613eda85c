using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GUI;
using Rhino;
using Rhino.Geometry;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using MetaFOAM;
using Radiance.Engines;

namespace Radiance.CMP
{
    /// <summary>
    /// MRT component. Accepts tagged radiation surfaces, sensor probes, an EPW weather
    /// file and optional settings; runs the MRT analysis behind a progress dialog and
    /// outputs the sensor points, the hourly MRT per sensor, the sky dome and the solved probes.
    /// </summary>
    public class MrtRunCMP : GH_BeautifulComponent
    {
        // Cached solve results for Run=false (avoids re-solving on zoom). DataTree is
        // GH's native multi-dim container.
        private List<Point3d> _cachedPts;
        /// <summary>
        /// Keyed by probe index as path {i}; only filled once a run completes or a matching disk
        /// cache is loaded, and its null state is what makes Solve try the disk cache.
        /// </summary>
        private DataTree<GH_Number> _cachedMrt;
        /// <summary>
        /// Never set from the disk cache, so after a reload from file the Sky Dome output stays
        /// whatever the last in-session run produced, or null.
        /// </summary>
        private Mesh _cachedDome;
        private List<GH_ObjectWrapper> _cachedProbes;

        // Async state: the run executes on a worker thread. The solve returns the cached
        // results until the run completes, then expires the solution to propagate them.
        private bool _running;
        /// <summary>
        /// Set by the completion callback and reported once on the next solve, then cleared so the
        /// message does not repeat.
        /// </summary>
        private string _pendingError;
        private bool _pendingCanceled;
        private ProgressDialog _progressDialog;

        // Where converged results are cached to disk: one file per input hash
        // (<UserProfile>\Eddy3D\MRT\_cache\). The last answer for a model is reloaded
        // when the hash of its inputs matches.
        private static readonly string CacheDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            "Eddy3D", "MRT", "_cache");

        public MrtRunCMP() : base("MRT", "MRT",
            "Compute mean radiant temperature at the sensors. " +
            "Direct-raycast shortwave by default; wire MRT Settings with reflections/diffuse radiation on to use the Radiance DDS engine.",
            "Eddy3D", "07 | MRT") { }
        public override Guid ComponentGuid => new Guid("E9D4C5F3-6071-4283-CD44-4F5A6B7C8D93");
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override Bitmap Icon
        {
            get
            {
                // A missing resource yields no icon instead of throwing.
                var bytes = Properties.Resources.Eddy_MRT_System;
                if (bytes == null) return null;
                return new Bitmap(new MemoryStream(bytes));
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Surfaces", "S", "Tagged radiation surfaces (MRT Surface).", GH_ParamAccess.list);
            pManager.AddGenericParameter("Sensors", "P", "Sensor probes (MRT Sensors).", GH_ParamAccess.list);
            pManager.AddTextParameter("EPW", "W", "Path to the EPW weather file.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Settings", "C", "MRT settings (optional).", GH_ParamAccess.item);
            // Settings, working directory, Run and Engine are optional, so a bare component can
            // still show cached results.
            pManager[3].Optional = true;
            pManager.AddTextParameter("Working Directory", "Dir", "Working directory for the Radiance DDS run (used only when reflections/diffuse radiation is enabled).", GH_ParamAccess.item);
            pManager[4].Optional = true;
            // Run toggle — triggers the analysis; the cached results are returned while it is off.
            pManager.AddParameter(new GH_ToggleParam("Run", "R",
                "Run the MRT analysis.", this, false));
            pManager[5].Optional = true;
            pManager.AddParameter(new GH_DropdownParam(
                new[] { "Native", "Docker" },
                "Engine", "Engine",
                "Run Radiance/EnergyPlus natively or via the bundled radiance-energyplus Docker image. " +
                "Only relevant when MRT Settings enables Radiance Reflections or EnergyPlus Surfaces.",
                this, null, "Native",
                displayOverride: s => s switch { "Native" => "🖥 Native", "Docker" => "🐳 Docker", _ => s }));
            pManager[6].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "P", "Sensor positions.", GH_ParamAccess.list);
            pManager.AddNumberParameter("MRT", "M", "Annual hourly MRT per sensor {probe}(8760).", GH_ParamAccess.tree);
            pManager.AddMeshParameter("Sky Dome", "D", "The generated sky dome (preview).", GH_ParamAccess.item);
            pManager.AddGenericParameter("Probes", "X", "Solved probes (for UTCI component).", GH_ParamAccess.list);
        }

        protected override void Solve(IGH_DataAccess da)
        {
            var surfWraps = new List<GH_ObjectWrapper>();
            var sensWraps = new List<GH_ObjectWrapper>();
            // Nothing is output and no message is raised when either list is missing or empty; the
            // component simply stays blank.
            if (!da.GetDataList(0, surfWraps) || surfWraps.Count == 0) return;
            if (!da.GetDataList(1, sensWraps) || sensWraps.Count == 0) return;
            string epw = null; da.GetData(2, ref epw);
            GH_ObjectWrapper settingsWrap = null;
            da.GetData(3, ref settingsWrap);
            string folder = null; da.GetData(4, ref folder);
            bool run = false; da.GetData(5, ref run);
            string engine = "Native"; da.GetData(6, ref engine);

            var surfaces = new List<MrtSurface>();
            foreach (var w in surfWraps)
                if (w?.Value is MrtSurface s) surfaces.Add(s);
            var probes = new List<RadProbe>();
            foreach (var w in sensWraps)
                if (w?.Value is RadProbe p) probes.Add(p);
            if (surfaces.Count == 0) { Error("No valid surfaces."); return; }
            if (probes.Count == 0) { Error("No valid sensors."); return; }

            // Pt cache as plain Rhino Point3d so the wire carries no MetaFOAM class.
            var pts = new List<Point3d>(probes.Count);
            foreach (var pr in probes) pts.Add(new Point3d(pr.Point.X, pr.Point.Y, pr.Point.Z));
            // Points are set before any run so the preview updates even while results are pending.
            da.SetDataList(0, pts);

            var settingsForFlag = settingsWrap?.Value as MrtSettings;
            bool reflections = settingsForFlag?.ComputeReflectionsAndDiffuseRadiation ?? false;
            // The hash uses only the reflections flag from settings, so changing wind scaling,
            // cutoff, EnergyPlus or engine still reuses a cached result for the same geometry and
            // EPW.
            string inputHash = ComputeInputHash(surfaces, probes, epw, reflections);

            if (run)
            {
                // Reset before starting so a stuck toggle cannot launch a second run on the next
                // solve; the _running check also ignores presses while a run is live.
                ResetToggle("Run");
                if (_running) return;
                if (string.IsNullOrWhiteSpace(epw) || !File.Exists(epw)) { Error("EPW file not found: " + epw); return; }

                MrtSettings settings;
                MrtSettings s = settingsWrap?.Value as MrtSettings;
                if (s != null) settings = s;
                else
                {
                    if (settingsWrap != null && settingsWrap.Value != null) Warning("Settings input is not an MRT Settings object; using defaults.");
                    // Defaults force the raycast path, so no working directory or external engine
                    // is needed.
                    settings = new MrtSettings { ComputeReflectionsAndDiffuseRadiation = false };
                }
                // Engine choice is written onto the settings object, which may be the same
                // instance the Settings component produced.
                settings.UseDockerEngines = string.Equals(engine, "Docker", StringComparison.OrdinalIgnoreCase);
                // Parse the EPW on the GH thread so the worker doesn't parse it.
                Weather weather;
                try { weather = new Weather(epw); } catch (Exception ex) { Error("Failed to parse EPW: " + ex.Message); return; }
                // A working directory is only required for the reflections and EnergyPlus paths; when
                // blank it falls back to <UserProfile>\Eddy3D\MRT, the parent of the cache directory.
                if ((settings.ComputeReflectionsAndDiffuseRadiation || settings.ComputeSurfaceTemperatureEnergyPlus) && string.IsNullOrWhiteSpace(folder))
                    folder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "Eddy3D", "MRT");

                _running = true; _pendingError = null; _pendingCanceled = false;
                // The callback captures these lists, so it caches exactly the probes this run
                // solved even if inputs change meanwhile.
                var runProbes = probes; var runPts = pts;
                Mesh skyDome = null;
                // MrtAnalysis.Run writes results into each probe's Mrt array and returns the sky
                // dome; the token only lets the dialog cancel the task before it starts or observe
                // cancellation.
                _progressDialog = new ProgressDialog(cts => Task.Run(() => skyDome = MrtAnalysis.Run(surfaces, runProbes, weather, settings, folder, epw), cts.Token), "MRT Analysis", (canceled, ex) =>
                {
                    // Cleared first so the ExpireSolution below re-enters Solve in the not-running
                    // branch.
                    _running = false; _progressDialog = null;
                    if (canceled) _pendingCanceled = true;
                    else if (ex != null) _pendingError = ex.Message;
                    else
                    {
                        _cachedPts = runPts;
                        var tree = new DataTree<GH_Number>();
                        var wrapped = new List<GH_ObjectWrapper>(runProbes.Count);
                        for (int i = 0; i < runProbes.Count; i++)
                        {
                            wrapped.Add(new GH_ObjectWrapper(runProbes[i]));
                            // A probe with null Mrt gets no branch, so tree paths can skip indices
                            // while Probes still holds every probe.
                            if (runProbes[i].Mrt != null)
                            {
                                var path = new GH_Path(i);
                                foreach (float m in runProbes[i].Mrt)
                                    tree.Add(new GH_Number(m), path);
                            }
                        }
                        _cachedMrt = tree;
                        _cachedProbes = wrapped;
                        _cachedDome = skyDome;
                        // Persist for the next document open (see the cache-dir comment).
                        WriteCache(inputHash, runProbes);
                    }
                    // Fires for success, failure and cancel alike so the pending message or new
                    // results get shown.
                    ExpireSolution(true);
                }, 1000d);
                _progressDialog.Show();
                return;
            }

            // Run is false: return cached results; show progress status while running.
            if (_running) { AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "MRT analysis running…"); return; }
            if (_pendingError != null) { Error("MRT run failed: " + _pendingError); _pendingError = null; }
            if (_pendingCanceled) { Warning("Analysis canceled."); _pendingCanceled = false; }
            // Disk is only consulted when nothing is held in memory; once a run has cached
            // results, changing inputs keeps showing those until the next run.
            if (_cachedMrt == null && TryLoadCache(inputHash,
                    out var cp, out var ct, out var cw))
            {
                _cachedPts = cp; _cachedMrt = ct; _cachedProbes = cw;
            }
            if (_cachedMrt != null)
            {
                da.SetDataTree(1, _cachedMrt);
                da.SetData(2, _cachedDome);
                da.SetDataList(3, _cachedProbes);
                return;
            }
            AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Click Run to compute.");
        }

        /// <summary>Content hash of a run's inputs — surface polygon centroids/areas and
        /// probe positions in order, the reflections flag, plus the EPW file stats and name.
        /// A model whose fingerprinted inputs didn't change hashes the same and reuses the
        /// cached results.</summary>
        private static string ComputeInputHash(IReadOnlyList<MrtSurface> surfaces,
            IReadOnlyList<RadProbe> probes, string epw, bool reflections)
        {
            // 64-bit FNV-1a over the raw little-endian bytes of each value; the counts are folded
            // in first so differently split lists do not collide as easily.
            ulong h = 14695981039346656037UL; // FNV-1a offset basis
            void Fold(byte[] b) { foreach (byte x in b) { h ^= x; h *= 1099511628211UL; } } // FNV-1a prime
            void D(double v) => Fold(BitConverter.GetBytes(v));
            void L(long v) => Fold(BitConverter.GetBytes(v));
            L(surfaces.Count);
            foreach (var s in surfaces)
            {
                L(s.Polys.Count);
                foreach (var p in s.Polys) { D(p.Centroid.X); D(p.Centroid.Y); D(p.Centroid.Z); D(p.Area); }
            }
            L(probes.Count);
            foreach (var p in probes) { D(p.Point.X); D(p.Point.Y); D(p.Point.Z); }
            L(reflections ? 1 : 0);
            // A missing or blank EPW path still produces a hash, just without file stats, so
            // geometry alone selects the cache entry.
            if (!string.IsNullOrEmpty(epw) && File.Exists(epw))
            {
                var fi = new FileInfo(epw);
                L(fi.Length);
                // Size plus modification time stand in for file content, so touching or replacing
                // the EPW changes the hash without reading it.
                L(fi.LastWriteTimeUtc.Ticks);
                // The EPW file name is folded in as well.
                foreach (char c in Path.GetFileName(epw)) { h ^= (ulong)c; h *= 1099511628211UL; }
            }
            // Fixed 16 hex digits, e.g. h = 255 gives "00000000000000ff", used directly as the
            // file name.
            return h.ToString("x16");
        }

        /// <summary>Write a per-hash result file (version, probe count, then per probe
        /// position, normal, area and hourly MRT) for TryLoadCache to rehydrate.</summary>
        private static void WriteCache(string hash, IReadOnlyList<RadProbe> probes)
        {
            try
            {
                Directory.CreateDirectory(CacheDir);
                string final = Path.Combine(CacheDir, hash + ".mrtcache");
                // File.Create truncates any earlier file for the same hash; an exception mid-write
                // can leave a truncated file, which TryLoadCache rejects by throwing and returning
                // false.
                using var bw = new BinaryWriter(File.Create(final));
                // Layout must match TryLoadCache field for field; bump this number on any change
                // so old files are rejected.
                bw.Write(1); // version
                bw.Write(probes.Count);
                foreach (var p in probes)
                {
                    bw.Write(p.Point.X); bw.Write(p.Point.Y); bw.Write(p.Point.Z);
                    bw.Write(p.Normal.X); bw.Write(p.Normal.Y); bw.Write(p.Normal.Z);
                    bw.Write(p.Area);
                    // A null Mrt is stored as length 0 and comes back as an empty array, not null.
                    var mrt = p.Mrt ?? Array.Empty<float>();
                    bw.Write(mrt.Length);
                    foreach (var m in mrt) bw.Write(m);
                }
            }
            catch { /* cache is best-effort */ }
        }

        /// <summary>Rehydrate the GH output trees from a per-hash cache file.</summary>
        private static bool TryLoadCache(string hash,
            out List<Point3d> pts, out DataTree<GH_Number> tree, out List<GH_ObjectWrapper> wrapped)
        {
            pts = null; tree = null; wrapped = null;
            try
            {
                string file = Path.Combine(CacheDir, hash + ".mrtcache");
                if (!File.Exists(file)) return false;
                using var br = new BinaryReader(File.OpenRead(file));
                // An unknown version is treated as a miss, not an error.
                if (br.ReadInt32() != 1) return false; // version
                int n = br.ReadInt32();
                pts = new List<Point3d>(n);
                tree = new DataTree<GH_Number>();
                wrapped = new List<GH_ObjectWrapper>(n);
                for (int i = 0; i < n; i++)
                {
                    double x = br.ReadDouble(), y = br.ReadDouble(), z = br.ReadDouble();
                    double nx = br.ReadDouble(), ny = br.ReadDouble(), nz = br.ReadDouble();
                    double area = br.ReadDouble();
                    int len = br.ReadInt32();
                    var mrt = new float[len];
                    for (int k = 0; k < len; k++) mrt[k] = br.ReadSingle();
                    // Rebuilt probes carry only position, normal, area and Mrt; other RadProbe
                    // fields keep their defaults.
                    var rp = new RadProbe
                    {
                        Point = new Vec3(x, y, z),
                        Normal = new Vec3(nx, ny, nz),
                        Area = area,
                        Mrt = mrt
                    };
                    wrapped.Add(new GH_ObjectWrapper(rp));
                    pts.Add(new Point3d(x, y, z));
                    var path = new GH_Path(i);
                    foreach (float m in mrt) tree.Add(new GH_Number(m), path);
                }
                return true;
            }
            catch { pts = null; tree = null; wrapped = null; return false; }
        }
    }
}
