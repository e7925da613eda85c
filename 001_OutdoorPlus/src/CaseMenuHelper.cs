using System;
using System.Windows.Forms;
using Grasshopper.Kernel;

namespace OutdoorPlus
{
    /// <summary>
    /// Helpers for appending common case-related actions to a component's
    /// custom control context menu (right-clicking a component on the Grasshopper
    /// canvas). Each component supplies a getter for its own case directory path.
    /// </summary>
    internal static class CaseMenuHelper
    {
        /// <summary>Appends an "Open Case Directory" item that opens the case folder in the file explorer.</summary>
        internal static void AppendOpenDirectory(ToolStripDropDown menu, GH_ActiveObject owner, Func<string> getDir)
        {
            ToolStripMenuItem item = new ToolStripMenuItem("📂 Open Case Directory");
            item.ToolTipText = "Open the current case directory in the file explorer.";
            item.Click += delegate (System.Object sender, System.EventArgs e)
            {
                // The getter is called at click time, not when the menu is built, so the path
                // reflects the component's current case.
                string dir = getDir();
                // Null, empty and not-yet-created folders all end in a warning instead of letting
                // the shell open something unexpected.
                if (string.IsNullOrEmpty(dir) || !System.IO.Directory.Exists(dir))
                {
                    owner.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Case directory does not exist yet.");
                    return;
                }
                try
                {
                    // UseShellExecute is required on .NET 8 for a folder path to open in the file
                    // explorer; without it Process.Start tries to run the folder as an executable
                    // and throws.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(dir) { UseShellExecute = true });
                }
                catch (System.Exception ex)
                {
                    // Failures are reported on the owning component rather than thrown, since an
                    // exception inside a menu click handler would reach the UI thread.
                    owner.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Could not open folder: " + ex.Message);
                }
            };
            menu.Items.Add(item);
        }

        /// <summary>Appends a "Copy Case Path" item that copies the case folder path to the clipboard.</summary>
        internal static void AppendCopyPath(ToolStripDropDown menu, GH_ActiveObject owner, Func<string> getPath, Action onCopied)
        {
            ToolStripMenuItem item = new ToolStripMenuItem("📋 Copy Case Path");
            item.ToolTipText = "Copy the full path of the case directory to the clipboard.";
            item.Click += delegate (System.Object sender, System.EventArgs e)
            {
                string path = getPath();
                // Only emptiness is checked here; the path is copied even if the folder does not
                // exist yet.
                if (string.IsNullOrEmpty(path))
                {
                    owner.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Case directory path is not available.");
                    return;
                }
                Eto.Forms.Clipboard.Instance.Text = path;
                // The callback is optional, so a null onCopied just skips the notification.
                if (onCopied != null) onCopied();
            };
            menu.Items.Add(item);
        }
    }
}
