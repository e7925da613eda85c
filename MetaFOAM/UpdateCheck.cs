/*
 * Asks GitHub whether the repository has a newer release and keeps the user's update choices as
 * JSON in a subfolder of the application data folder. CheckAsync reads the repository from
 * environment variables at each call. It fetches the latest release, then tries to fetch the
 * installed version's release only to get its date. Both tags are compared after Parse reduces
 * them to four numbers. The choice methods share one file: each setter loads it, changes one field
 * and writes the whole object back, so setting one choice keeps the other.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MetaFOAM
{
    /// <summary>
    /// Asks GitHub for the latest release of the plug-in's repository and keeps the user's answers
    /// (never remind, skipped version) in update.json in the application data folder.
    /// Settings, read at each call: GITHUB_API_URL (default https://api.github.com),
    /// UPDATE_REPO_OWNER and UPDATE_REPO_NAME (the repository whose releases are asked).
    /// </summary>
    public static class Eddy3DUpdateCheck
    {
        /// <summary>
        /// Installed is the caller's string unchanged, Latest is the tag without its leading 'v',
        /// and either date is yyyy-MM-dd or null.
        /// </summary>
        public class UpdateInfo
        {
            public bool Available { get; set; }
            public string Installed { get; set; }
            public string Latest { get; set; }
            public string InstalledDate { get; set; }
            public string LatestDate { get; set; }
        }

        private class Choices
        {
            public bool NeverRemind { get; set; }
            public string SkippedVersion { get; set; }
        }

        private static string ChoicesPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "OutdoorPlus", "update.json");

        /// <summary>
        /// A missing, unreadable or malformed file, or one holding JSON null, reads as default
        /// choices: remind on, no version skipped.
        /// </summary>
        private static Choices Load()
        {
            try { return JsonConvert.DeserializeObject<Choices>(File.ReadAllText(ChoicesPath)) ?? new Choices(); }
            catch { return new Choices(); }
        }

        private static void Save(Choices choices)
        {
            // The folder is created first because the first save may come before the folder
            // exists.
            Directory.CreateDirectory(Path.GetDirectoryName(ChoicesPath));
            File.WriteAllText(ChoicesPath, JsonConvert.SerializeObject(choices));
        }

        public static bool IsNeverRemind() => Load().NeverRemind;

        public static void SetNeverRemind()
        {
            var choices = Load();
            choices.NeverRemind = true;
            Save(choices);
        }

        /// <summary>
        /// This is a plain string comparison, so "v1.2" and "1.2" count as different versions here,
        /// unlike in Parse.
        /// </summary>
        public static bool IsSkipped(string version) => Load().SkippedVersion == version;

        public static void Skip(string version)
        {
            var choices = Load();
            choices.SkippedVersion = version;
            Save(choices);
        }

        /// <summary>Compares the installed version with the latest release; null when it can't ask.</summary>
        public static async Task<UpdateInfo> CheckAsync(string installed)
        {
            string owner = Environment.GetEnvironmentVariable("UPDATE_REPO_OWNER");
            string repo = Environment.GetEnvironmentVariable("UPDATE_REPO_NAME");
            // Without both settings no request is sent.
            if (string.IsNullOrEmpty(owner) || string.IsNullOrEmpty(repo)) return null;
            string api = (Environment.GetEnvironmentVariable("GITHUB_API_URL") ?? "https://api.github.com").TrimEnd('/');
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.UserAgent.ParseAdd("update-check");
                    client.DefaultRequestHeaders.Accept.ParseAdd("application/vnd.github+json");
                    // GetStringAsync throws on a failing status code; that exception, like network
                    // or JSON errors, reaches the outer catch, which returns null.
                    var latest = JObject.Parse(await client.GetStringAsync($"{api}/repos/{owner}/{repo}/releases/latest"));
                    string tag = (string)latest["tag_name"];
                    string installedDate = null;
                    try
                    {
                        // The installed release is asked under the latest tag's spelling ("v" or not).
                        string installedTag = (tag.StartsWith("v") ? "v" : "") + installed;
                        // If this lookup fails, the inner catch leaves InstalledDate null rather
                        // than failing the whole check.
                        var release = JObject.Parse(await client.GetStringAsync($"{api}/repos/{owner}/{repo}/releases/tags/{installedTag}"));
                        installedDate = Date(release);
                    }
                    catch { }
                    return new UpdateInfo
                    {
                        Installed = installed,
                        Latest = tag.TrimStart('v'),
                        Available = Parse(tag) > Parse(installed),
                        InstalledDate = installedDate,
                        LatestDate = Date(latest)
                    };
                }
            }
            catch { return null; }
        }

        /// <summary>
        /// A release without published_at gives a null date.
        /// </summary>
        private static string Date(JObject release) =>
            release["published_at"]?.ToObject<DateTime?>()?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        /// <summary>"v2026.2" and "2026.2.0.0" read alike: the leading numbers, padded to four parts.</summary>
        private static Version Parse(string version)
        {
            // For "v2026.2-beta": trimming gives "2026.2-beta", TakeWhile stops at '-' to leave
            // "2026.2", the split gives [2026, 2], and zero padding with Take(4) gives 2026.2.0.0.
            // An empty or non-numeric tag gives 0.0.0.0.
            var parts = new string(version.TrimStart('v').TakeWhile(c => char.IsDigit(c) || c == '.').ToArray())
                .Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).Concat(Enumerable.Repeat(0, 4)).Take(4).ToArray();
            return new Version(parts[0], parts[1], parts[2], parts[3]);
        }
    }
}
