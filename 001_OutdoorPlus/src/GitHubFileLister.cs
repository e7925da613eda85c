using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace OutdoorPlus.Dependencies
{
    /// <summary>
    /// Lists a GitHub repository's files through the REST API: the branch's latest commit, then
    /// its recursive git tree. GITHUB_API_URL (read at each call) points it at another server.
    /// Both calls throw on failure.
    /// </summary>
    public class GitHubFileLister : IDisposable
    {
        private readonly HttpClient client = new HttpClient();

        public GitHubFileLister(string userAgent)
        {
            client.DefaultRequestHeaders.UserAgent.ParseAdd(userAgent);
            client.DefaultRequestHeaders.Accept.ParseAdd("application/vnd.github+json");
        }

        private static string ApiUrl =>
            (Environment.GetEnvironmentVariable("GITHUB_API_URL") ?? "https://api.github.com").TrimEnd('/');

        private async Task<JObject> GetAsync(string path)
        {
            using (var response = await client.GetAsync($"{ApiUrl}/{path}"))
            {
                response.EnsureSuccessStatusCode();
                return JObject.Parse(await response.Content.ReadAsStringAsync());
            }
        }

        public async Task<string> GetLatestCommitShaAsync(string owner, string repo, string branch)
        {
            var commit = await GetAsync($"repos/{owner}/{repo}/commits/{branch}");
            return (string)commit["sha"] ?? throw new InvalidOperationException($"No commit found for {owner}/{repo}@{branch}");
        }

        /// <summary>The repository-relative paths ('/'-separated) of every file at the branch.</summary>
        public async Task<IEnumerable<string>> ListFilesAsync(string owner, string repo, string branch)
        {
            string sha = await GetLatestCommitShaAsync(owner, repo, branch);
            var tree = await GetAsync($"repos/{owner}/{repo}/git/trees/{sha}?recursive=1");
            return ((JArray)tree["tree"] ?? new JArray())
                .Where(t => (string)t["type"] == "blob")
                .Select(t => (string)t["path"])
                .ToList();
        }

        public void Dispose() => client.Dispose();
    }
}
