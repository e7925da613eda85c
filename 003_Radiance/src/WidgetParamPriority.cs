/*
 * Registers the widget parameter proxies when Grasshopper loads the assembly, then lets loading
 * proceed.
 */
using GWP = GUI.WidgetParamProxies;
using Grasshopper.Kernel;

namespace Radiance
{
    public class WidgetParamPriority : GH_AssemblyPriority
    {
        public override GH_LoadingInstruction PriorityLoad()
        {
            GWP.Register();

            return GH_LoadingInstruction.Proceed;
        }
    }
}
