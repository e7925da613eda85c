// Stand-in for RhinoApp.RunScript: no Rhino commands run here; the script is printed and not run.
namespace Rhino
{
    public static partial class RhinoApp
    {
        public static bool RunScript(string script, bool echo)
        {
            System.Console.WriteLine("[RunScript] " + script);
            return false;
        }
    }
}
