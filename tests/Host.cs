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
    }
}
