/*
 * Checks whether Eddy3DUpdateCheck reports a newer release and, if it does, shows a modal dialog
 * offering to update, skip that version, be reminded later or never be reminded. PriorityLoad
 * either starts the check at once or subscribes to CanvasCreated and starts it when the first
 * canvas appears. The check is not awaited and continues off the UI thread, then hands the dialog
 * back to the UI thread. The static _shown flag and the stored skip and never-remind choices keep
 * it from prompting again. Every stage catches its own exceptions, so loading goes on whatever the
 * network or UI does.
 */
using System;
using System.Threading.Tasks;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Rhino;
using Grasshopper.Kernel;
using Eto.Drawing;
using Eto.Forms;
using MetaFOAM;
using OutdoorPlus.Settings;

namespace OutdoorPlus
{
    public class Eddy3DUpdateNotifier : GH_AssemblyPriority
    {
        /// <summary>
        /// Set just before the dialog is queued, so later checks in the same process return at the
        /// first guard; nothing shown resets it.
        /// </summary>
        private static bool _shown;

        /// <summary>
        /// Always returns Proceed, and the async check is started without being awaited, so the
        /// loader does not wait on the request.
        /// </summary>
        public override GH_LoadingInstruction PriorityLoad()
        {
            try
            {
                // Defer the web request until the GH canvas exists, so a slow or
                // broken network never interferes with Rhino startup.
                if (Instances.ActiveCanvas != null)
                {
                    NotifyIfUpdateAsync();
                }
                else
                {
                    // The handler unsubscribes itself on its first call, so only the first canvas
                    // starts a check.
                    Instances.CanvasCreated += OnCanvasCreated;
                }
            }
            catch
            {
                // Never block or crash the GH loader.
            }

            return GH_LoadingInstruction.Proceed;
        }

        private void OnCanvasCreated(GH_Canvas canvas)
        {
            // Unsubscribing before the check means a later canvas creation does not start a second
            // one.
            Instances.CanvasCreated -= OnCanvasCreated;
            NotifyIfUpdateAsync();
        }

        private static async Task NotifyIfUpdateAsync()
        {
            try
            {
                // The cheap local guards run before the network request. The skip guard needs
                // info.Latest, so it can only run after the request returns.
                if (_shown) return;
                if (Eddy3DUpdateCheck.IsNeverRemind()) return;

                // ConfigureAwait(false) lets the rest of the method resume on any thread, which is
                // why the dialog is marshalled with InvokeOnUiThread below.
                var info = await Eddy3DUpdateCheck.CheckAsync(UMFNaming.Version).ConfigureAwait(false);
                // A null result or one with Available false ends quietly, with no prompt.
                if (info is null || !info.Available) return;
                if (Eddy3DUpdateCheck.IsSkipped(info.Latest)) return;

                // Set before the dialog is queued rather than after it closes, so a check that
                // reaches here while the dialog is open returns early.
                _shown = true;

                // Dialog must be on the UI thread.
                Rhino.RhinoApp.InvokeOnUiThread(new Action(() => ShowDialog(info)));
            }
            catch
            {
                // Never block or crash the GH loader.
            }
        }

        private static void ShowDialog(Eddy3DUpdateCheck.UpdateInfo info)
        {
            try
            {
                var dialog = new Dialog
                {
                    Title = "Eddy3D Update Available",
                    Resizable = false,
                    Padding = new Padding(16)
                };

                // The dates are optional. An empty date leaves just the version, and otherwise the
                // date follows it in parentheses.
                string installedLabel = string.IsNullOrEmpty(info.InstalledDate)
                    ? ""
                    : " (" + info.InstalledDate + ")";
                string latestLabel = string.IsNullOrEmpty(info.LatestDate)
                    ? ""
                    : " (" + info.LatestDate + ")";

                var label = new Label
                {
                    Text = "A new version of Eddy3D is available.\n\n" +
                           $"Installed:\t{info.Installed}{installedLabel}\n" +
                           $"Latest:\t{info.Latest}{latestLabel}",
                    Wrap = WrapMode.Word
                };

                var update = new Button { Text = "Update Now" };
                var skip = new Button { Text = "Skip This Version" };
                var remind = new Button { Text = "Remind Me Later" };
                var never = new Button { Text = "Never Remind Me Again" };

                // Each button records its choice, if it has one, and then closes. Remind Me Later
                // records nothing.
                update.Click += (_, __) =>
                {
                    OpenPackageManager();
                    dialog.Close();
                };
                skip.Click += (_, __) =>
                {
                    Eddy3DUpdateCheck.Skip(info.Latest);
                    dialog.Close();
                };
                remind.Click += (_, __) => dialog.Close();
                never.Click += (_, __) =>
                {
                    Eddy3DUpdateCheck.SetNeverRemind();
                    dialog.Close();
                };

                // Enter triggers Update Now and Escape acts like Remind Me Later, which only
                // closes the dialog.
                dialog.DefaultButton = update;
                dialog.AbortButton = remind;

                var buttons = new StackLayout
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8,
                    Items = { update, skip, remind, never }
                };

                dialog.Content = new StackLayout
                {
                    Orientation = Orientation.Vertical,
                    Spacing = 14,
                    Items = { label, buttons }
                };

                // Blocks this UI callback until a button or the window's close box dismisses the
                // dialog.
                dialog.ShowModal();
            }
            catch
            {
                // Never let a dialog failure propagate.
            }
        }

        private static void OpenPackageManager()
        {
            try
            {
                // If running the PackageManager command throws, the download page is opened in the
                // default browser instead, and a failure of that is ignored too.
                Rhino.RhinoApp.RunScript("_PackageManager", false);
            }
            catch
            {
                try
                {
                    System.Diagnostics.Process.Start(
                        new System.Diagnostics.ProcessStartInfo("https://www.simulation-tools.example/download/")
                        {
                            UseShellExecute = true
                        });
                }
                catch
                {
                }
            }
        }
    }
}
