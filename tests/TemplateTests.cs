/*
 * Tests the template selector and the plug-in update check against a local HTTP listener that
 * answers GitHub API paths. Each test gets a new temp folder, which is set as XDG_CONFIG_HOME so
 * the app data folder resolves there. GITHUB_API_URL points at the listener. Answers are
 * registered by path fragment before solving. Most template tests then solve repeatedly until the
 * component's background sync has filled its output. The update tests either call the check
 * directly or start the example host as a separate process, so that a skipped version has to
 * survive across sessions through the files the check writes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MetaFOAM;
using Xunit;

namespace Tests
{
    /// <summary>Select Template and the update check, with the GitHub API pointed at a loopback stand-in
    /// and the application data folder at a temp folder.</summary>
    public class TemplateTests : IDisposable
    {
        /// <summary>
        /// The per-test folder holds the app data tree. Dispose deletes it, together with any
        /// cached lists and downloads.
        /// </summary>
        readonly string home = Path.Combine(Path.GetTempPath(), "tpl-" + Guid.NewGuid().ToString("N"));
        readonly StandIn api = new StandIn();
        string RepoDir => Path.Combine(home, "OutdoorPlus", "Templates", "GitHub");

        public TemplateTests()
        {
            Directory.CreateDirectory(home);
            // These are process-wide environment variables. They are set before any solve, so the
            // component reads them when it builds its paths and API URLs.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            Environment.SetEnvironmentVariable("GITHUB_API_URL", api.Url);
        }

        public void Dispose()
        {
            api.Dispose();
            // The UPDATE_REPO_* variables are cleared here as well, because one test sets them
            // in-process.
            foreach (var v in new[] { "XDG_CONFIG_HOME", "GITHUB_API_URL", "UPDATE_REPO_OWNER", "UPDATE_REPO_NAME" })
                Environment.SetEnvironmentVariable(v, null);
            Directory.Delete(home, true);
        }

        /// <summary>The stand-in answers the branch's latest commit and its recursive tree.</summary>
        void Repository(string sha, params string[] files)
        {
            // The "/commits/" key matches a commit request for any branch, so whichever branch the
            // component asks for receives this sha.
            api.Answers["/commits/"] = $"{{\"sha\":\"{sha}\"}}";
            // The tree always holds an "Outdoor" directory entry in addition to the given blob
            // paths. The tests expect directory entries and files other than .gh/.ghx to be left
            // out.
            api.Answers["/git/trees/" + sha] = "{\"tree\":[{\"path\":\"Outdoor\",\"type\":\"tree\"}," +
                string.Join(",", files.Select(f => $"{{\"path\":\"{f}\",\"type\":\"blob\"}}")) + "]}";
        }

        /// <summary>Solves as the example host's program does: with no synchronization context, so xunit does
        /// not wait for the component's fire-and-forget work (a 60 s pause after each update check).</summary>
        static Example.Definition Solve(string text)
        {
            // This clears only the current thread's context. Continuations then run on the thread
            // pool, and the solve returns before the background sync finishes.
            SynchronizationContext.SetSynchronizationContext(null);
            return Host.Solve(text);
        }

        /// <summary>Solves again until the component's background sync has given what is awaited.</summary>
        static void SolveUntil(Example.Definition def, Func<bool> done)
        {
            // The loop polls every 50 ms for at most 30 s. On timeout it returns without failing,
            // and the assertion after the call reports the failure.
            for (var end = DateTime.UtcNow.AddSeconds(30); !done() && DateTime.UtcNow < end; Thread.Sleep(50)) def.Solve();
        }

        List<object> Paths(Example.Definition def) => def.Outputs("t", "Template Paths");

        [Fact]
        public void AdditionalFolderListsItsGhAndGhxFiles()
        {
            var dir = Path.Combine(home, "mine");
            Directory.CreateDirectory(dir);
            foreach (var f in new[] { "a.gh", "b.ghx", "c.txt" }) File.WriteAllText(Path.Combine(dir, f), "");
            var def = Solve($"t = Select Template\nt.Additional Folders = {dir}");
            // The results are sorted by file name so the check does not depend on directory
            // enumeration order. c.txt must be excluded.
            Assert.Equal(new[] { "a.gh", "b.ghx" }, Paths(def).Cast<string>().Select(Path.GetFileName).OrderBy(f => f));
        }

        [Fact]
        public void FirstSolveSyncsTheRepositoryListAndTheCacheOutlivesTheServer()
        {
            Repository("c1", "Outdoor/wind.gh", "Outdoor/comfort.ghx", "README.md");
            // Expected paths are the repository paths under RepoDir. Only the two template blobs
            // count, and README.md is left out.
            var expected = new object[] { Path.Combine(RepoDir, "Outdoor/wind.gh"), Path.Combine(RepoDir, "Outdoor/comfort.ghx") };
            var synced = Solve("t = Select Template");
            SolveUntil(synced, () => Paths(synced).Count > 0);
            Assert.Equal(expected, Paths(synced));
            // The cache file records the synced commit sha.
            Assert.Contains("\"c1\"", File.ReadAllText(Path.Combine(RepoDir, "template_list.json")));
            // With the listener closed, a new definition must list the same paths from
            // template_list.json alone, with no error line.
            api.Dispose();
            var def = Solve("t = Select Template");
            Assert.Equal(expected, Paths(def));
            Assert.DoesNotContain(def.Report(), l => l.Contains("Error"));
        }

        [Fact]
        public void ABranchOrRepositoryWithoutTemplatesOrAFailedFetchIsAskedOnceAndSubPathsKeepToTheirFolders()
        {
            // The branch name is read from the component's label after the "Branch: " prefix, so
            // the answer below follows whatever branch the component uses.
            var branch = ((OutdoorPlus.CMP.Meta.SelectTemplateCMP)Example.Definition.Create("Select Template")).TemplateRepoBranchLabel.Substring("Branch: ".Length);
            api.Answers["/commits/" + branch] = "{\"sha\":\"c1\"}";
            api.Answers["/acme/tpl/commits/"] = "{\"sha\":\"c2\"}";
            // Both trees hold only README.md, so neither the main repository nor the external one
            // lists any template.
            foreach (var sha in new[] { "c1", "c2" }) api.Answers["/git/trees/" + sha] = "{\"tree\":[{\"path\":\"README.md\",\"type\":\"blob\"}]}";
            // Files placed in the external download folder belong to two sub-folders. Only the
            // Outdoor one is requested.
            var external = Path.Combine(home, "OutdoorPlus", "Templates", "External", "acme", "tpl", "main");
            foreach (var f in new[] { "Outdoor/a.gh", "Indoor/b.gh" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(external, f)));
                File.WriteAllText(Path.Combine(external, f), "");
            }
            SynchronizationContext.SetSynchronizationContext(null);
            var def = new Example.Definition();
            def.Load("t = Select Template\nt.Additional Folders = https://github.com/acme/tpl/tree/main/Outdoor ; https://github.com/acme/tpl/tree/main/CFD ; https://github.com/acme/none");
            // All background work has to finish before the assertions, so this waits on the
            // document's busy threads, with a limit of 20000.
            def.Document.SolveUntilIdle(Grasshopper.Kernel.GH_Document.BusyThreads(), 20000);

            // Indoor/b.gh lies in the same local repository folder but is not listed, because each
            // requested sub-path keeps to its own folder.
            Assert.Equal(new object[] { Path.Combine(external, "Outdoor", "a.gh") }, Paths(def));
            // Each tree is fetched exactly once. Two Additional Folders entries point at acme/tpl,
            // yet its tree (c2) is asked for only once.
            Assert.Equal(1, api.Asked.Count(p => p.Contains("/git/trees/c1")));
            // The CFD folder is fetched although the repository's folder holds Outdoor's files.
            Assert.Equal(1, api.Asked.Count(p => p.Contains("/git/trees/c2")));
            // acme/none has no registered answer, so the listener returns 404 and the component
            // reports the failure with the URL.
            Assert.Contains(def.Report(), l => l.StartsWith("t: Error: Failed to fetch external templates from https://github.com/acme/none"));
        }

        [Fact]
        public void MenuListsTheTemplatesAndPickingADownloadedOneOpensAndMergesIt()
        {
            Directory.CreateDirectory(RepoDir);
            // A cache already holding sha c1 lets the component list templates without a sync.
            // Only wind.gh exists on disk, so it counts as downloaded and comfort.ghx does not.
            File.WriteAllText(Path.Combine(RepoDir, "template_list.json"), "{\"LastSyncedSha\":\"c1\",\"Files\":[\"wind.gh\",\"comfort.ghx\"]}");
            File.WriteAllText(Path.Combine(RepoDir, "wind.gh"), "");
            int messages = Eto.Headless.HeadlessPlatform.Messages.Count;
            // The menu statement fails when no item of that name is listed.
            var def = Solve("t = Select Template\nmenu t 📄 wind");
            // Picking the downloaded template must not record a headless message, and comfort.ghx
            // must not be fetched as a side effect.
            Assert.Equal(messages, Eto.Headless.HeadlessPlatform.Messages.Count);
            Assert.False(File.Exists(Path.Combine(RepoDir, "comfort.ghx")));
        }

        [Fact]
        public void ForceRefreshClearsTheCacheAndSyncsAgain()
        {
            Repository("c1", "old.gh");
            var def = Solve("t = Select Template");
            SolveUntil(def, () => Paths(def).Count > 0);
            // A local file for the old listing is written so the test can check that the refresh
            // removes it.
            File.WriteAllText(Path.Combine(RepoDir, "old.gh"), "");
            Repository("c2", "new.ghx");
            // Load adds the menu command to the existing definition, so the same component runs
            // the refresh.
            def.Load("menu t 🔄 Force Refresh Main List");
            var expected = new object[] { Path.Combine(RepoDir, "new.ghx") };
            SolveUntil(def, () => Paths(def).SequenceEqual(expected));
            Assert.Equal(expected, Paths(def));
            // The refresh deletes downloaded files as well as the cached list, and the new cache
            // records c2.
            Assert.False(File.Exists(Path.Combine(RepoDir, "old.gh")));
            Assert.Contains("\"c2\"", File.ReadAllText(Path.Combine(RepoDir, "template_list.json")));
        }

        /// <summary>Runs the example host as a new session (plug-ins loaded afresh) and gives what it printed.</summary>
        string Session(string appData, string pressed)
        {
            var definition = Path.Combine(home, "empty.txt");
            File.WriteAllText(definition, "");
            // The host is started under mono with an empty definition file, so only plug-in
            // loading and the update notice run.
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Host.exe")}\" \"{definition}\"")
            { UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = appData;
            start.EnvironmentVariables["GITHUB_API_URL"] = api.Url;
            start.EnvironmentVariables["UPDATE_REPO_OWNER"] = "acme";
            start.EnvironmentVariables["UPDATE_REPO_NAME"] = "plugin";
            // ETO_DIALOG_BUTTON chooses which button the headless dialog answers with. When it is
            // null, no button is named.
            start.EnvironmentVariables["ETO_DIALOG_BUTTON"] = pressed;
            using (var host = Process.Start(start))
            {
                // Standard output is read to the end before WaitForExit. A full pipe would
                // otherwise block the child while this process waits for it to exit.
                var output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void UpdateNoticeAtLoadShowsTheDialogUntilTheVersionIsSkipped()
        {
            api.Answers["/releases/latest"] = "{\"tag_name\":\"v99.0\",\"published_at\":\"2030-01-02T10:00:00Z\"}";
            // v99.0 is newer than the plug-in version, so the first session shows the dialog
            // ("[dialog] " in the output). Pressing Skip This Version stores the skip in app data.
            Assert.Contains("[dialog] ", Session(home, "Skip This Version"));
            // The second session uses the same app data, so the skipped version shows no dialog.
            Assert.DoesNotContain("[dialog] ", Session(home, null));
            api.Dispose();
            // This run uses fresh app data but has no reachable API, so no release can be fetched
            // and no dialog is shown.
            Assert.DoesNotContain("[dialog] ", Session(Path.Combine(home, "other"), null));
        }

        [Fact]
        public async Task UpdateCheckComparesReleasesAndKeepsSkipAndNeverRemind()
        {
            Environment.SetEnvironmentVariable("UPDATE_REPO_OWNER", "acme");
            Environment.SetEnvironmentVariable("UPDATE_REPO_NAME", "plugin");
            // With no answer for /releases/latest the listener returns 404, and the check returns
            // null instead of a result.
            Assert.Null(await Eddy3DUpdateCheck.CheckAsync("1.0.0.0"));
            api.Answers["/releases/latest"] = "{\"tag_name\":\"v1.0\",\"published_at\":\"2030-01-02T10:00:00Z\"}";
            Assert.False((await Eddy3DUpdateCheck.CheckAsync("1.0.0.0")).Available);
            api.Answers["/releases/latest"] = "{\"tag_name\":\"v1.2\",\"published_at\":\"2030-01-02T10:00:00Z\"}";
            var info = await Eddy3DUpdateCheck.CheckAsync("1.0.0.0");
            Assert.True(info.Available);
            // Latest drops the leading "v" from the tag, and LatestDate keeps only the date part
            // of published_at.
            Assert.Equal(("1.2", "2030-01-02"), (info.Latest, info.LatestDate));

            // Skip marks one exact version. 1.3 stays unskipped. Setting never-remind leaves the
            // skip in place.
            Eddy3DUpdateCheck.Skip("1.2");
            Assert.True(Eddy3DUpdateCheck.IsSkipped("1.2"));
            Assert.False(Eddy3DUpdateCheck.IsSkipped("1.3"));
            Assert.False(Eddy3DUpdateCheck.IsNeverRemind());
            Eddy3DUpdateCheck.SetNeverRemind();
            Assert.True(Eddy3DUpdateCheck.IsNeverRemind());
            Assert.True(Eddy3DUpdateCheck.IsSkipped("1.2"));
            // Both settings are persisted to update.json under the app data folder.
            Assert.True(File.Exists(Path.Combine(home, "OutdoorPlus", "update.json")));
        }

        /// <summary>A loopback stand-in for the GitHub API: answers the first path fragment it knows, else 404.</summary>
        sealed class StandIn : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            public ConcurrentDictionary<string, string> Answers { get; } = new ConcurrentDictionary<string, string>();
            /// <summary>The paths asked for, in order.</summary>
            public ConcurrentQueue<string> Asked { get; } = new ConcurrentQueue<string>();
            public string Url { get; }

            public StandIn()
            {
                // Binding port 0 makes the system pick a free port. The probe is stopped so the
                // HttpListener can take that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = $"http://127.0.0.1:{port}";
                // HttpListener prefixes must end with "/". The prefix covers every path on this
                // port.
                listener.Prefixes.Add(Url + "/");
                listener.Start();
                Task.Run(Serve);
            }

            async Task Serve()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    // Closing the listener makes GetContextAsync throw, and the catch ends the
                    // serve loop.
                    try { ctx = await listener.GetContextAsync(); } catch { return; }
                    Asked.Enqueue(ctx.Request.Url.AbsolutePath);
                    // The first registered fragment contained in the path decides the answer.
                    // Tests choose fragments that do not overlap for the same request.
                    var key = Answers.Keys.FirstOrDefault(k => ctx.Request.Url.AbsolutePath.Contains(k));
                    var body = Encoding.UTF8.GetBytes(key == null ? "{\"message\":\"Not Found\"}" : Answers[key]);
                    ctx.Response.StatusCode = key == null ? 404 : 200;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            }

            /// <summary>
            /// Some tests dispose the listener themselves before the fixture's Dispose runs. The
            /// IsListening check turns the second call into a no-op.
            /// </summary>
            public void Dispose() { if (listener.IsListening) listener.Close(); }
        }
    }
}
