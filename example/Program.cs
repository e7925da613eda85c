/*
 * With exactly one argument it loads plug-ins, reads that definition file (its folder as base
 * directory), solves it and prints each report line; any other argument count prints usage and
 * returns 2.
 */
using System;
using System.IO;

namespace Example
{
    /// <summary>The example host: `Host.exe definition.txt` solves the definition and prints its outputs.</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1) { Console.Error.WriteLine("usage: Host.exe <definition file>"); return 2; }
            var def = new Definition { BaseDirectory = Path.GetDirectoryName(Path.GetFullPath(args[0])) };
            Definition.LoadPlugins();
            def.Load(File.ReadAllText(args[0]));
            def.Solve();
            foreach (var line in def.Report()) Console.WriteLine(line);
            return 0;
        }
    }
}
