using System.IO;
using Example;

namespace Tests
{
    /// <summary>Solves a definition through the example host's own code.</summary>
    static class Host
    {
        public static Definition Solve(string text)
        {
            var def = new Definition();
            def.Load(text);
            def.Solve();
            return def;
        }

        /// <summary>A new empty folder under the temp folder.</summary>
        public static string TempDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    }
}
