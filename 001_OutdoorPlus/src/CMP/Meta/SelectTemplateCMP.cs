/*
 * Implements a Grasshopper component that outputs the paths of .gh/.ghx template files and merges
 * a chosen template into the active canvas. Its sources are a GitHub repository cached under the
 * user's application data, plus any extra local folders or GitHub URLs given on its input.
 * SolveInstance drives everything. On the first solve it loads template_list.json from disk, or
 * starts a background sync when none exists. The async methods then change shared flags
 * (isFetching, updateAvailable, errorMessage, cache) and expire the solution. The next solve
 * reports those flags as runtime messages and rebuilds the path list. The context menu reads the
 * same state to offer sync, download and merge actions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text.RegularExpressions;
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Grasshopper;
using Rhino;
using OutdoorPlus.Dependencies;
using OutdoorPlus.Properties;
using Newtonsoft.Json;
using Eto.Forms;

#nullable enable

namespace OutdoorPlus.CMP.Meta
{
    /// <summary>
    /// Grasshopper component whose background network work only changes fields and expires the
    /// solution; SolveInstance and the context menu read those fields to report status.
    /// </summary>
    public class SelectTemplateCMP : GH_Component
    {
        /// <summary>
        /// True while the main list sync runs. It blocks a second automatic sync and the update
        /// check, and it switches the menu to its "Fetching" state.
        /// </summary>
        private bool isFetching = false;
        /// <summary>
        /// Stays true through the commit check and the following 60-second delay. This keeps
        /// repeated solves from starting more than one check per minute.
        /// </summary>
        private bool isCheckingForUpdate = false;
        /// <summary>
        /// Set when the remote head commit differs from the synced one. Only FetchGithubFilesAsync
        /// clears it again, and while it is set no further update checks start.
        /// </summary>
        private bool updateAvailable = false;
        /// <summary>
        /// Set by a failed load, sync or clear. While it is non-null, SolveInstance starts no
        /// automatic first sync, so a failed sync is retried only from the menu.
        /// </summary>
        private string? errorMessage = null;
        /// <summary>
        /// Replaced by LoadTemplateCache and ClearMainTemplateCache and refilled by
        /// FetchGithubFilesAsync. A null LastSyncedSha means no successful sync is known.
        /// </summary>
        private TemplateCache cache = new TemplateCache();

        // External repository states
        private Dictionary<string, bool> externalFetchStates = new Dictionary<string, bool>();
        /// <summary>
        /// Keyed by the raw input string. A stored message is re-reported on every solve for the
        /// rest of the session.
        /// </summary>
        private Dictionary<string, string> externalFetchErrors = new Dictionary<string, string>();

        // Default repository settings
        private static string RepoOwner = "Eddy3D-Dev";
        /// <summary>
        /// Static, so every instance of the component shares the same source repository.
        /// </summary>
        private static string RepoName = "Eddy3D-Templates";
        /// <summary>
        /// Computed once when the type is first used. Every sync, on-demand download and repository
        /// link uses this branch.
        /// </summary>
        private static string RepoBranch = GetBranchFromVersion();

        /// <summary>
        /// Examples: "3.0.0" becomes "3", "1.0.1" stays "1.0.1", and "0" stays "0" because the last
        /// segment is never removed. An empty or blank version gives "main".
        /// </summary>
        private static string GetBranchFromVersion()
        {
            string v = OutdoorPlus.Settings.UMFNaming.Version;
            if (string.IsNullOrWhiteSpace(v))
                return "main";

            // Strip trailing ".0" segments, e.g. "2026.2.0" becomes "2026.2".
            var parts = v.Split('.');
            while (parts.Length > 1 && parts[parts.Length - 1] == "0")
                parts = parts.Take(parts.Length - 1).ToArray();

            string branch = string.Join(".", parts);
            return string.IsNullOrWhiteSpace(branch) ? "main" : branch;
        }
        /// <summary>
        /// Pieces parsed from a GitHub tree URL. Path stays null when the URL names no sub-folder.
        /// </summary>
        private struct GitHubInfo
        {
            public string Owner;
            public string Repo;
            public string Branch;
            public string Path;
        }

        public SelectTemplateCMP()
          : base("Select Template", "Select",
              "Load example Grasshopper definitions for common workflows.\r\n\r\nTemplates include microclimate simulations, outdoor comfort studies,\r\nand CFD analysis setups.\r\n\r\nVersion: " + OutdoorPlus.Settings.UMFNaming.Version,
              "Eddy3D", "00 | Setup")
        { }

        public override void CreateAttributes() =>
            m_attributes = new SelectTemplateAttributes(this);

        /// <summary>
        /// Text of the first context menu item, which opens the repository page.
        /// </summary>
        public string TemplateRepoBranchLabel => "Branch: " + RepoBranch;

        /// <summary>
        /// Fixed identity of the component. Grasshopper uses it to match saved definitions to this
        /// class, so it must not change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{A7F82B91-CF84-4A2E-9C1B-2E8F3A64D8E7}");

        // Plugin-update state
        private bool pluginUpdateChecked = false;
        /// <summary>
        /// pluginUpdateChecked is set before the async check starts, so each component instance
        /// asks at most once.
        /// </summary>
        private bool pluginUpdateAvailable = false;
        private string? latestPluginVersion = null;

        /// <summary>
        /// Read-only views of the state, so other classes can show status without changing it.
        /// </summary>
        public bool IsFetching => isFetching;
        public bool UpdateAvailable => updateAvailable;
        public string? ErrorMessage => errorMessage;
        public bool PluginUpdateAvailable => pluginUpdateAvailable;
        public string? LatestPluginVersion => latestPluginVersion;

        /// <summary>
        /// Holds template_list.json and each downloaded template at its repository-relative path.
        /// Those paths are combined with this folder in SolveInstance, the menu and
        /// EnsureTemplateDownloadedAsync.
        /// </summary>
        internal string MainRepoDir => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "OutdoorPlus", "Templates", "GitHub");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(
                "Additional Folders", "Dirs",
                "Optional: Additional folder paths or GitHub URLs to search for .gh/.ghx templates.\nExample URL: https://github.com/Evlara/Eddy3D-Templates/tree/main/Outdoor",
                GH_ParamAccess.list);
            // Optional, so the component solves with only the main repository when nothing is
            // connected.
            pManager[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) =>
            pManager.AddTextParameter("Template Paths", "Paths", "Full paths to discovered template files (.gh/.ghx)", GH_ParamAccess.list);

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Input: additional folders
            var extraDirs = new List<string>();
            // When nothing is connected, extraDirs stays empty and only the main list is output.
            DA.GetDataList(0, extraDirs);

            // Trigger cache loading or fetching on first run (no synced list, which may be empty)
            if (cache.LastSyncedSha == null && !isFetching && errorMessage == null)
            {
                // When template_list.json is absent, the cache stays unchanged with a null
                // LastSyncedSha, which leads to the fetch below. A file with a null sha also leads
                // to a fetch.
                LoadTemplateCache();
                // A fetch starts only when no synced list was found on disk. A loaded
                // template_list.json is shown without touching the network.
                if (cache.LastSyncedSha == null && !isFetching)
                {
                    FetchGithubFilesAsync();
                }
            }

            // Check for updates in background if we have a valid cache
            if (cache.Files.Count > 0 && !isFetching && !isCheckingForUpdate && !updateAvailable)
            {
                // Called on each qualifying solve. isCheckingForUpdate and its 60-second hold keep
                // these calls from overlapping.
                CheckForUpdatesAsync();
            }

            // Once per session — ask whether a newer Eddy3D plugin exists.
            if (!pluginUpdateChecked)
            {
                pluginUpdateChecked = true;
                // The flag is set before the call, so a failed or slow check is not repeated on
                // later solves.
                CheckPluginUpdateAsync();
            }

            if (pluginUpdateAvailable)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                    $"⬆ Eddy3D {latestPluginVersion} is available — click the version label below or update via the Rhino Package Manager.");
            }

            // Display runtime messages
            if (updateAvailable)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "✨ Template update available! Right-click or use 'Select Template' to sync.");
            }
            else if (isFetching || (cache.LastSyncedSha == null && errorMessage == null))
            {
                // Also shown before the first sync finishes, while the cache is still empty and no
                // error is recorded.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Syncing templates from GitHub...");
            }

            if (errorMessage != null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, errorMessage);
            }

            // Compile discovered template paths
            var discoveredPaths = new List<string>();

            // 1. Add files from local main repo cache
            foreach (var file in cache.Files)
            {
                // The path is added even when the file has not been downloaded yet. Menu clicks
                // download missing files on demand, so some of these paths may not exist on disk.
                discoveredPaths.Add(Path.Combine(MainRepoDir, file));
            }

            // 2. Process custom additional directories/GitHub URLs
            foreach (var input in extraDirs)
            {
                // Blank entries in the list are ignored rather than treated as paths.
                if (string.IsNullOrWhiteSpace(input)) continue;

                // Non-GitHub text and invalid GitHub URLs fall through to the local folder check.
                // Input that is neither is silently ignored.
                if (IsGitHubUrl(input, out var info))
                {
                    // This is a GitHub URL
                    string localRepoDir = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        "OutdoorPlus", "Templates", "External",
                        info.Owner, info.Repo, info.Branch ?? "HEAD"
                    );

                    // Trigger fetch if the sub-path's directory is empty or doesn't exist
                    string localPathDir = Path.Combine(localRepoDir, info.Path ?? "");
                    // A folder that already holds any matching file counts as fetched. Later
                    // changes on GitHub are not picked up for that URL.
                    if (!Directory.Exists(localPathDir) || Directory.GetFiles(localPathDir, "*.gh*", SearchOption.AllDirectories).Length == 0)
                    {
                        // Fetch state is keyed by the exact input string. Two spellings of the
                        // same URL are tracked separately. A URL is fetched once per session.
                        if (!externalFetchStates.ContainsKey(input))
                        {
                            FetchExternalGithubFilesAsync(input, info);
                        }
                    }
                    // Reported on every solve until the session ends, because the error entry is
                    // never removed.
                    if (externalFetchErrors.TryGetValue(input, out var fetchError))
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, fetchError);

                    // Read local cached files
                    if (Directory.Exists(localRepoDir))
                    {
                        // Every repository downloaded for this owner, repo and branch is scanned,
                        // then narrowed to the requested sub-path below.
                        string[] externalFiles = Directory.GetFiles(localRepoDir, "*.gh*", SearchOption.AllDirectories);
                        foreach (var f in externalFiles)
                        {
                            // If there's a sub-path (e.g. /tree/main/CFD), restrict to files in that path
                            if (string.IsNullOrEmpty(info.Path) || Path.GetRelativePath(localRepoDir, f).Replace("\\", "/").StartsWith(info.Path))
                            {
                                discoveredPaths.Add(f);
                            }
                        }
                    }
                }
                else if (Directory.Exists(input))
                {
                    // Standard local disk path
                    try
                    {
                        // The "*.gh*" pattern can also match other extensions that begin with .gh,
                        // so the explicit check keeps only .gh and .ghx.
                        var files = Directory.GetFiles(input, "*.gh*", SearchOption.AllDirectories)
                            .Where(f => f.EndsWith(".gh", StringComparison.OrdinalIgnoreCase) ||
                                        f.EndsWith(".ghx", StringComparison.OrdinalIgnoreCase));
                        discoveredPaths.AddRange(files);
                    }
                    catch (Exception ex)
                    {
                        // An unreadable folder produces a warning but does not stop the other
                        // inputs from being processed.
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Could not search {input}: {ex.Message}");
                    }
                }
            }

            // Output order: main cache files first, then each extra input in the order given.
            DA.SetDataList(0, discoveredPaths);
        }

        private bool IsGitHubUrl(string url, out GitHubInfo info)
        {
            info = new GitHubInfo();
            if (string.IsNullOrEmpty(url) || !url.StartsWith("https://github.com/", StringComparison.OrdinalIgnoreCase))
                return false;

            // https://github.com/{owner}/{repo}/tree/{branch}/{path...}
            string[] parts = url.Substring("https://github.com/".Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2)
                return false;

            info.Owner = parts[0];
            info.Repo = parts[1];

            if (parts.Length >= 4 && parts[2] == "tree")
            {
                info.Branch = parts[3];
                if (parts.Length > 4)
                {
                    info.Path = string.Join("/", parts.Skip(4));
                }
            }
            else
            {
                info.Branch = "HEAD"; // fallback to default branch
            }

            // Path is not validated here. Owner, repo and branch must each pass the character
            // check.
            return IsValidGitHubIdentifier(info.Owner, false) && IsValidGitHubIdentifier(info.Repo, false) && IsValidGitHubIdentifier(info.Branch, true);
        }

        /// <summary>
        /// Example: "v1.2" passes, while "a/../b", "a//b" and "x y" fail. Slashes are only accepted
        /// when allowSlashes splits the input into segments.
        /// </summary>
        private static bool IsValidGitHubIdentifier(string input, bool allowSlashes)
        {
            if (string.IsNullOrEmpty(input)) return false;
            string segmentPattern = @"^[a-zA-Z0-9._-]+$";
            foreach (var str in allowSlashes ? input.Split('/') : new[] { input })
            {
                if (string.IsNullOrEmpty(str) || str == "." || str == "..")
                    return false;
                if (!Regex.IsMatch(str, segmentPattern))
                    return false;
            }
            return true;
        }

        private async void FetchExternalGithubFilesAsync(string inputUrl, GitHubInfo info)
        {
            // Prevents a second overlapping download for the same input. SolveInstance already
            // skips inputs that have any entry.
            if (externalFetchStates.TryGetValue(inputUrl, out bool fetching) && fetching)
                return;

            // Adding the key also marks the URL as attempted, which stops SolveInstance from
            // starting it again this session.
            externalFetchStates[inputUrl] = true;

            try
            {
                using (var lister = new GitHubFileLister("outdoorplus-file-lister-csharp"))
                {
                    // Returned paths are relative to the repository root. Only those under the
                    // requested sub-path are downloaded below.
                    var allFiles = await lister.ListFilesAsync(info.Owner, info.Repo, info.Branch);

                    // Only get .gh and .ghx files
                    var ghxFiles = allFiles.Where(f => f.EndsWith(".ghx", StringComparison.OrdinalIgnoreCase) ||
                                                      f.EndsWith(".gh", StringComparison.OrdinalIgnoreCase));

                    string targetDir = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        "OutdoorPlus", "Templates", "External",
                        info.Owner, info.Repo, info.Branch
                    );

                    if (!Directory.Exists(targetDir))
                        Directory.CreateDirectory(targetDir);

                    foreach (var file in ghxFiles)
                    {
                        if (string.IsNullOrEmpty(info.Path) || file.Replace("\\", "/").StartsWith(info.Path))
                        {
                            // Keeps the repository's folder layout under targetDir, so
                            // SolveInstance can filter by relative path later.
                            string localPath = Path.Combine(targetDir, file);
                            string targetFileDir = Path.GetDirectoryName(localPath)!;
                            if (!Directory.Exists(targetFileDir))
                                Directory.CreateDirectory(targetFileDir);

                            string downloadUrl = $"https://raw.githubusercontent.com/{info.Owner}/{info.Repo}/{info.Branch}/{file}";
                            using var client = new HttpClient();
                            client.DefaultRequestHeaders.UserAgent.ParseAdd("OutdoorPlus");
                            // If any single download throws, the remaining files are skipped and
                            // one error message is stored for the whole URL.
                            byte[] bytes = await client.GetByteArrayAsync(downloadUrl);
                            File.WriteAllBytes(localPath, bytes);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message is keyed by the input string so SolveInstance can show it next to
                // that input.
                externalFetchErrors[inputUrl] = $"Failed to fetch external templates from {inputUrl}: {ex.Message}";
            }
            finally
            {
                // Always clears the in-progress flag and re-solves on the UI thread. The new files
                // then appear in the output, or the failure is reported; the URL is not fetched again.
                externalFetchStates[inputUrl] = false;
                RhinoApp.InvokeOnUiThread(() => ExpireSolution(true));
            }
        }

        /// <summary>
        /// Exceptions are swallowed, so a failed check leaves the component with no plugin update
        /// message.
        /// </summary>
        private async void CheckPluginUpdateAsync()
        {
            try
            {
                if (MetaFOAM.Eddy3DUpdateCheck.IsNeverRemind())
                    return;

                var info = await MetaFOAM.Eddy3DUpdateCheck.CheckAsync(OutdoorPlus.Settings.UMFNaming.Version);
                // A reported update is ignored when the user has skipped that specific version.
                if (info != null && info.Available && !MetaFOAM.Eddy3DUpdateCheck.IsSkipped(info.Latest))
                {
                    latestPluginVersion = info.Latest;
                    pluginUpdateAvailable = true;
                    // The remark is added by the next solve, which this expiry triggers on the UI
                    // thread.
                    RhinoApp.InvokeOnUiThread(() => ExpireSolution(true));
                }
            }
            catch { }
        }

        // Opens Rhino's Package Manager so the user can update Eddy3D, falling back to the download page.
        public void OpenPackageManager()
        {
            try { RhinoApp.RunScript("_PackageManager", false); }
            catch
            {
                // The browser fallback runs only when RunScript throws, and a failing fallback is
                // ignored.
                try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.eddy3d.com/download/") { UseShellExecute = true }); }
                catch { }
            }
        }

        /// <summary>
        /// Compares the remote head commit of the configured branch with the synced sha. It does
        /// nothing until a sync has stored a sha.
        /// </summary>
        private async void CheckForUpdatesAsync()
        {
            if (string.IsNullOrEmpty(cache.LastSyncedSha))
                return;

            isCheckingForUpdate = true;
            // Re-solves so the check's state is visible while the network request runs.
            RhinoApp.InvokeOnUiThread(() => ExpireSolution(true));

            try
            {
                using (var lister = new GitHubFileLister("outdoorplus-file-lister-csharp"))
                {
                    string latestSha = await lister.GetLatestCommitShaAsync(RepoOwner, RepoName, RepoBranch);
                    // Any difference counts as an update, including a remote commit older than the
                    // synced one.
                    if (latestSha != cache.LastSyncedSha)
                    {
                        updateAvailable = true;
                        ExpireSolution(true);
                    }
                }
            }
            catch { } // Silently fail on startup network errors
            finally
            {
                await Task.Delay(60000); // Allow the next check after 60 seconds
                isCheckingForUpdate = false;
            }
        }

        /// <summary>
        /// Rebuilds the main template list from GitHub and persists it. The template files
        /// themselves are downloaded later, one by one, from the menu.
        /// </summary>
        private async void FetchGithubFilesAsync()
        {
            isFetching = true;
            RhinoApp.InvokeOnUiThread(() => ExpireSolution(true));

            // A manual retry clears the previous failure and any pending update notice before it
            // starts.
            errorMessage = null;
            updateAvailable = false;
            RhinoApp.InvokeOnUiThread(() => ExpireSolution(true));

            try
            {
                using (var lister = new GitHubFileLister("outdoorplus-file-lister-csharp"))
                {
                    // The commit sha is read before the file list, so the stored sha can be older
                    // than the list it is saved with.
                    string latestSha = await lister.GetLatestCommitShaAsync(RepoOwner, RepoName, RepoBranch);
                    var files = await lister.ListFilesAsync(RepoOwner, RepoName, RepoBranch);

                    // Filter only .gh or .ghx files
                    cache.Files = files.Where(f => f.EndsWith(".ghx", StringComparison.OrdinalIgnoreCase) ||
                                                   f.EndsWith(".gh", StringComparison.OrdinalIgnoreCase)).ToList();
                    // Set only after both requests succeed. After a failure the sha stays as it
                    // was.
                    cache.LastSyncedSha = latestSha;

                    if (!Directory.Exists(MainRepoDir))
                        Directory.CreateDirectory(MainRepoDir);

                    string cacheFilePath = Path.Combine(MainRepoDir, "template_list.json");
                    // Saves both the sha and the file list. LoadTemplateCache reads this same file
                    // on the next session.
                    File.WriteAllText(cacheFilePath, JsonConvert.SerializeObject(cache));
                }
            }
            catch (Exception ex)
            {
                errorMessage = $"Failed to sync GitHub templates: {ex.Message}";
            }
            finally
            {
                isFetching = false;
                // Runs on success and failure alike, so the solve reports either the new list or
                // errorMessage.
                ExpireSolution(true);
            }
        }

        /// <summary>
        /// A missing file leaves the current cache untouched. Bad JSON records an error, but
        /// SolveInstance still starts a fetch afterwards, and that fetch clears the error.
        /// </summary>
        private void LoadTemplateCache()
        {
            try
            {
                string cacheFilePath = Path.Combine(MainRepoDir, "template_list.json");
                if (File.Exists(cacheFilePath))
                {
                    string json = File.ReadAllText(cacheFilePath);
                    // A JSON null deserialises to null, which is replaced by an empty cache so
                    // later code can read Files.
                    cache = JsonConvert.DeserializeObject<TemplateCache>(json) ?? new TemplateCache();
                }
            }
            catch (Exception ex)
            {
                errorMessage = $"Failed to load local template cache: {ex.Message}";
            }
        }

        public void OpenLocalTemplateFolder()
        {
            if (!Directory.Exists(MainRepoDir))
                Directory.CreateDirectory(MainRepoDir);

            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(MainRepoDir) { UseShellExecute = true });
        }

        /// <summary>
        /// Deletes template_list.json together with every downloaded template. If the delete fails,
        /// the old cache stays in memory and errorMessage is set.
        /// </summary>
        private void ClearMainTemplateCache()
        {
            try
            {
                if (Directory.Exists(MainRepoDir))
                {
                    Directory.Delete(MainRepoDir, true);
                }
                cache = new TemplateCache();
            }
            catch (Exception ex)
            {
                errorMessage = $"Failed to clear local template cache: {ex.Message}";
            }
        }

        /// <summary>
        /// Offset that moves the merged template's top-left corner 80 units left of the component
        /// and 180 units below its top. Example: Bounds.Left 500, Bounds.Y 200 and source point
        /// (100, 50) give a vector of (320, 330).
        /// </summary>
        private Size GetMoveVector(PointF FromLocation)
        {
            float Xdif = (this.Attributes.Bounds.Left - 80f) - FromLocation.X;
            float Ydif = (this.Attributes.Bounds.Y + 180f) - FromLocation.Y;
            return new Size(new Point(Convert.ToInt32(Xdif), Convert.ToInt32(Ydif)));
        }

        /// <summary>
        /// Merges the template only when Run is true, the canvas has focus and the file exists.
        /// Otherwise it does nothing and gives no message.
        /// </summary>
        private void CreateTemplateFromFile(string FilePath, ref bool Run)
        {
            GH_Canvas canvas = Instances.ActiveCanvas;
            bool hasFocus = canvas.Focused;
            bool fileExists = File.Exists(FilePath);

            if (Run && hasFocus && fileExists)
            {
                GH_DocumentIO docImport = new GH_DocumentIO();
                if (!docImport.Open(FilePath))
                {
                    MessageBox.Show(
                        "Failed to open the template document. Please check if the file is valid and accessible.",
                        "Template Load Error",
                        MessageBoxButtons.OK,
                        MessageBoxType.Error);
                    return;
                }

                // Open the document and select all
                var opened = docImport.Document;
                // The template's objects arrive selected after the merge, because the destination
                // is deselected first.
                opened.SelectAll();

                // Mutate and Merge
                opened.MutateAllIds();
                RectangleF bounds = opened.BoundingBox(false);
                Size vector = GetMoveVector(bounds.Location);
                opened.TranslateObjects(vector, true);
                opened.ExpireSolution();

                GH_Document destination = canvas.Document;
                destination.DeselectAll();
                // The merge uses the canvas document at click time, which may differ from the
                // document that holds this component.
                destination.MergeDocument(opened);
            }
        }

        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            // Adds the template items after Grasshopper's standard component items.
            AppendTemplateMenuItems(menu);
        }

        public void OpenGitHubRepository()
        {
            string url = $"https://github.com/{RepoOwner}/{RepoName}/tree/{RepoBranch}";
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
        }
        
        /// <summary>
        /// Appends template menu items to any context menu (including the component attributes menu).
        /// </summary>
        public void AppendTemplateMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            // 0. GitHub Repository Link Label
            var repoMenuItem = GH_DocumentObject.Menu_AppendItem(menu, TemplateRepoBranchLabel, (s, e) =>
            {
                OpenGitHubRepository();
            });
            repoMenuItem.ToolTipText = $"Templates are fetched from {RepoOwner}/{RepoName} on branch {RepoBranch}. Click to view on GitHub.";

            menu.Items.Add(new System.Windows.Forms.ToolStripSeparator());

            // 1. Status indicator
            if (isFetching)
            {
                var fetchingItem = menu.Items.Add("Fetching from GitHub...");
                fetchingItem.Enabled = false;
                fetchingItem.ToolTipText = "Please wait while templates are being downloaded from the repository.";
            }
            else if (cache.Files.Count == 0)
            {
                var emptyItem = menu.Items.Add("No templates found on GitHub");
                emptyItem.Enabled = false;
                emptyItem.ToolTipText = "The template repository might be empty or unavailable. Try clicking 'Retry Fetch' below.";

                // Add retry option
                var retryItem = GH_DocumentObject.Menu_AppendItem(menu, "🔄 Retry Fetch", (sender, e) =>
                {
                    FetchGithubFilesAsync();
                });
                if (retryItem != null) retryItem.ToolTipText = "Attempt to fetch the template list from GitHub again.";
            }
            else
            {
                // Highlight if update available
                if (updateAvailable)
                {
                    // Syncing refreshes the list only. Templates already downloaded stay as they
                    // are on disk until Force Refresh deletes the folder.
                    var updateItem = new System.Windows.Forms.ToolStripMenuItem("Update Available! Click to Sync", null, (sender, e) =>
                    {
                        FetchGithubFilesAsync(); // Clicking syncs/updates
                    })
                    {
                        BackColor = System.Drawing.Color.Gold,
                        ForeColor = System.Drawing.Color.Black,
                        ToolTipText = "A newer version of the templates is available. Click to synchronize with the repository."
                    };
                    menu.Items.Add(updateItem);
                    menu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
                }

                // 2. List all cached templates as individual menu items
                foreach (var file in cache.Files)
                {
                    var name = Path.GetFileNameWithoutExtension(file);
                    var localPath = Path.Combine(MainRepoDir, file);
                    bool isDownloaded = File.Exists(localPath);
                    string itemText = isDownloaded ? $"📄 {name}" : $"📄 {name} (Click to Download)";

                    // Gives each item a handler bound to its own repository-relative path.
                    EventHandler clickActionFactory(string rp)
                    {
                        return async (sender, e) =>
                        {
                            if (await EnsureTemplateDownloadedAsync(rp))
                            {
                                bool run = true;
                                CreateTemplateFromFile(Path.Combine(MainRepoDir, rp), ref run);
                                // Re-solves so the component output reflects the download just
                                // made.
                                ExpireSolution(true);
                            }
                        };
                    }

                    var fileItem = new System.Windows.Forms.ToolStripMenuItem(itemText, null, clickActionFactory(file))
                    {
                        ToolTipText = isDownloaded
                            ? $"Load cached template from: {localPath}"
                            : $"Download template from GitHub and load it. Will be cached at: {localPath}"
                    };
                    menu.Items.Add(fileItem);
                }
            }

            // 3. Separator and Refresh Action
            menu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            var forceRefreshItem = GH_DocumentObject.Menu_AppendItem(menu, "🔄 Force Refresh Main List", (sender, e) =>
            {
                // Clear cache and fetch again
                errorMessage = null;
                ClearMainTemplateCache();
                if (errorMessage == null) // If clearing succeeded, fetch again
                {
                    FetchGithubFilesAsync();
                }
                else
                {
                    ExpireSolution(true);
                }
            });
            if (forceRefreshItem != null)
                forceRefreshItem.ToolTipText = "Clear the local template cache and fetch the latest template list from GitHub.";

            // 4. Local Folder Action
            menu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            var openLocalItem = GH_DocumentObject.Menu_AppendItem(menu, "📁 Open Local Template Folder", (sender, e) =>
            {
                OpenLocalTemplateFolder();
            });
            if (openLocalItem != null)
                openLocalItem.ToolTipText = "Open the local directory where GitHub templates are cached.";

            // 5. Open GitHub Repository Dedicated Option
            var openRepoItem = GH_DocumentObject.Menu_AppendItem(menu, "🌐 View GitHub Repository", (sender, e) =>
            {
                OpenGitHubRepository();
            });
            if (openRepoItem != null)
                openRepoItem.ToolTipText = "Open the template repository in your default browser.";
        }

        /// <summary>
        /// Returns true at once when the file already exists, so a cached copy is never refreshed
        /// here. It downloads from the configured branch otherwise, and reports failure in a dialog
        /// and returns false.
        /// </summary>
        private async Task<bool> EnsureTemplateDownloadedAsync(string relPath)
        {
            string localPath = Path.Combine(MainRepoDir, relPath);
            if (File.Exists(localPath))
                return true;

            try
            {
                string localFolder = Path.GetDirectoryName(localPath)!;
                // Creates any sub-folders from the repository path so the file can be written.
                if (!Directory.Exists(localFolder))
                    Directory.CreateDirectory(localFolder);

                string downloadUrl = $"https://raw.githubusercontent.com/{RepoOwner}/{RepoName}/{RepoBranch}/{relPath}";
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.UserAgent.ParseAdd("OutdoorPlus");
                    byte[] bytes = await client.GetByteArrayAsync(downloadUrl);
                    File.WriteAllBytes(localPath, bytes);
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Failed to download template: {ex.Message}\n\nPlease check your internet connection and try again.",
                    "Template Download Error",
                    MessageBoxButtons.OK,
                    MessageBoxType.Error);
                return false;
            }
        }

        /// <summary>
        /// Shape serialised to template_list.json. Files holds repository-relative paths of
        /// .gh/.ghx files only.
        /// </summary>
        private sealed class TemplateCache
        {
            /// <summary>
            /// Null means no successful sync is known, which SolveInstance treats as first run.
            /// </summary>
            public string? LastSyncedSha { get; set; }
            public List<string> Files { get; set; } = new List<string>();
        }

        protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(Resources.templates);
    }
}
