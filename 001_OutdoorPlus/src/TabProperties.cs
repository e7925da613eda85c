using OutdoorPlus.Properties;
using GUI;
using Grasshopper.Kernel;

namespace OutdoorPlus
{
    /// <summary>
    /// Entry point for Grasshopper: Loads components when plugin is loaded.
    /// </summary>
    public class TabProperties : GH_AssemblyPriority
    {
        #region " Methods "

        /// <inheritdoc />
        public override GH_LoadingInstruction PriorityLoad()
        {
            // The "Eddy3D" key has to match the category name the components register under, or
            // the icon, short name and symbol attach to a different tab.
            var server = Grasshopper.Instances.ComponentServer;
            server.AddCategoryIcon("Eddy3D", Resources.umf);
            server.AddCategoryShortName("Eddy3D", "E3D");
            server.AddCategorySymbolName("Eddy3D", 'E');

            // Register custom parameters.
            WidgetParamProxies.Register();

            return GH_LoadingInstruction.Proceed;
        }

        #endregion
    }
}
