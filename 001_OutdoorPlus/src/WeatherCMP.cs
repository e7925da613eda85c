/*
 * Reads an EPW path, validates it and emits a Weather object. The object is built only when the
 * path text changes, and the path and object are cached in two fields. Below the component, a
 * label shows the location from the cached Weather, cut to a fixed length. The context menu opens
 * the EPW's folder or copies its path, and both use the cached path.
 */
using System;
using System.IO;
using System.Windows.Forms;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

using GUI;
using MetaFOAM;
using Rhino.Display;
using OutdoorPlus.Properties;

namespace OutdoorPlus 
{
    /// <summary>
    /// Read an EPW weather file and emit a Weather object for downstream simulation components.
    /// </summary>
    public class WeatherCMP : GH_BeautifulComponent
    {
        // Truncate the location string shown beneath the component to keep the canvas tidy.
        private new const int LabelMaxChars = 24;
        /// <summary>
        /// Cache key: the path the current _weather was built from, or null after a blank input.
        /// </summary>
        private string? _currentEpwPath = null;
        /// <summary>
        /// Cached result, reused while the input path stays the same.
        /// </summary>
        private Weather? _weather = null;

        public WeatherCMP()
            : base("Weather", "Weather",
                  "Read an EPW file and create a Weather object for the simulation.\nOutdoorPlus", "Eddy3D", "13 | Outdoor+ · Simulation")
        {
        }

        protected override System.Drawing.Bitmap Icon => IconHelper.FromResource(Resources.weather);
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        public override Guid ComponentGuid => new Guid("0FEEB662-41D8-4F82-915C-4AF5CD5B4FB0");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("EPW File Path", "Path",
                "Full path to the EPW weather file.",
                GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Weather", "Weather",
                "Weather object containing EPW data.",
                GH_ParamAccess.item);
        }

        protected override void Solve(IGH_DataAccess DA)
        {
            string epwPath = string.Empty;
            // Missing or blank input clears the label and both caches, so the next non-blank path
            // always builds a new Weather.
            if (!DA.GetData(0, ref epwPath) || string.IsNullOrWhiteSpace(epwPath))
            {
                Message = string.Empty;
                _currentEpwPath = null;
                _weather = null;
                return;
            }

            try
            {
                Util.ValidatePath(epwPath);
            }
            catch (Exception ex)
            {
                // On a rejected path the caches are left as they were, so the menu items still use
                // the previous path.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                return;
            }

            // Compared as exact text, so the same file written with different casing or separators
            // counts as a new path and builds a new Weather.
            if (epwPath != _currentEpwPath)
            {
                _weather = new Weather(epwPath);
                _currentEpwPath = epwPath;
            }

            // Refreshed on every solve, so the label follows the cached Weather.
            Message = LocationFlag();
            DA.SetData(0, _weather);
        }

        /// <summary>
        /// Adds custom menu items to the right-click context menu.
        /// </summary>
        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            Menu_AppendSeparator(menu);
            
            // "Open EPW Folder" – opens the directory containing the EPW in the system file explorer.
            ToolStripMenuItem parentFolder_Item = Menu_AppendItem(menu, "📂 Open EPW Folder", (sender, e) =>
            {
                // Existence is checked at click time, since the file may have moved after the
                // solve.
                if (string.IsNullOrEmpty(_currentEpwPath) || !File.Exists(_currentEpwPath))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "EPW file does not exist or path is invalid.");
                    return;
                }

                try
                {
                    string? folder = Path.GetDirectoryName(_currentEpwPath);
                    // GetDirectoryName can return null, and Directory.Exists gives false for it,
                    // so nothing opens; UseShellExecute is needed to open a folder through the
                    // shell.
                    if (Directory.Exists(folder))
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(folder) { UseShellExecute = true });
                }
                catch (Exception exc)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Could not open folder: " + exc.Message);
                }
            });
            parentFolder_Item.ToolTipText = "Open the folder containing the EPW file in the file explorer.";

            // "Copy EPW Path" – copies the full path to the system clipboard.
            ToolStripMenuItem path_Item = Menu_AppendItem(menu, "📋 Copy EPW Path", (sender, e) =>
            {
                if (string.IsNullOrEmpty(_currentEpwPath))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No EPW path available.");
                    return;
                }

                // Uses the Eto clipboard rather than Windows Forms.
                Eto.Forms.Clipboard.Instance.Text = _currentEpwPath;

                // Temporarily show the toast, then revert the canvas label to the location name.
                SetTransientMessage("✅ Path Copied!", 2000, () => {
                    // After the 2000 ms toast, the label goes back to the location name and the
                    // canvas is redrawn to show it.
                    Message = LocationFlag();
                    Instances.ActiveCanvas?.Refresh();
                });
            });
            path_Item.ToolTipText = "Copy the full path of the EPW file to the clipboard.";
        }

        private string LocationFlag()
        {
            // An empty string leaves the label blank when no EPW is loaded or it has no location.
            if (_weather is null || string.IsNullOrEmpty(_weather.Location))
                return string.Empty;

            // Just the location name on the label; the full EPW path is surfaced via right-click "Copy EPW Path".
            return Truncate(_weather.Location);
        }

        private static string Truncate(string text)
        {
            // Longer text keeps LabelMaxChars − 1 characters, trims trailing spaces and adds "…".
            // For example, a 30-character location becomes its first 23 characters plus the
            // ellipsis, 24 at most.
            if (string.IsNullOrEmpty(text) || text.Length <= LabelMaxChars)
                return text;
            return text.Substring(0, LabelMaxChars - 1).TrimEnd() + "…";
        }
    }
}
