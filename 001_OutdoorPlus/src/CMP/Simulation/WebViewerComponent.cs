/*
 * Opens a residuals viewer page in the default browser and the connected case's postProcessing
 * folder in the file manager. Solve only remembers the last OutdoorPlusCase; the Plot button does
 * the work, choosing one of two viewer addresses by _viewerTarget. The context menu changes the
 * target, and Write/Read save it with the document. A WinForms timer shows a busy button text for
 * two seconds, and the status label names the current target.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using GUI;
using MetaFOAM.Enums;
using OutdoorPlus.Parameters;
using OutdoorPlus.Properties;
using System;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using ToolStripMenuItem = System.Windows.Forms.ToolStripMenuItem;
using ToolStripSeparator = System.Windows.Forms.ToolStripSeparator;
using Timer = System.Windows.Forms.Timer;

namespace OutdoorPlus.CMP.Simulation
{
    public class WebViewerComponent : GH_BeautifulComponent
    {
        /// <summary>
        /// The integer value of this enum is what Write stores, so reordering the members would
        /// change which target saved documents load.
        /// </summary>
        private enum ResidualViewerTarget { GithubPages, Streamlit }
        private static readonly Uri GithubPagesViewerUri = new Uri("https://residuals-viewer-pages.example/");
        private static readonly Uri StreamlitViewerUri = new Uri("https://residuals-viewer-app.example/");

        private ResidualViewerTarget _viewerTarget = ResidualViewerTarget.GithubPages;
        /// <summary>
        /// The last case received. It is not cleared when the input is removed or is not an
        /// OutdoorPlusCase, so a click can still open an earlier case's folder.
        /// </summary>
        private OutdoorPlusCase _latestCase;
        /// <summary>
        /// Restores the button text after a click; null when no feedback is running.
        /// </summary>
        private Timer _feedbackTimer;
        public WebViewerComponent()
          : base("Plot Residuals", "Residuals", "Open the Streamlit residual viewer and the residuals folder.\nOutdoorPlus", "Eddy3D", "13 | Outdoor+ · Simulation")
        {
            ButtonUI.SetButtonText(this, "Plot");
            ButtonToolTip = "Open the residuals plot viewer in your browser. Right-click to change the viewer target.";
            ButtonUI.SetButtonClickHandler(this, ButtonClickHandler);
            UpdateStatusLabel();
        }
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        protected override Bitmap Icon => IconHelper.FromResource(Resources.plotresiduals);
        public override Guid ComponentGuid => new Guid("74B68A09-1983-4E4C-86B4-ECC4A7F98860");

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            GH_DocumentObject.Menu_AppendSeparator(menu);

            // The first two items open a viewer directly, whatever the stored target. The last two
            // change the target the Plot button uses and put a check mark on the current one.
            Menu_AppendItem(menu, "Open Plotter (GitHub Pages)", (_, _) => OpenViewerInBrowser(GithubPagesViewerUri))
                .ToolTipText = "Open the residuals plot viewer using GitHub Pages (requires internet)";
            Menu_AppendItem(menu, "Open Plotter (Streamlit)", (_, _) => OpenViewerInBrowser(StreamlitViewerUri))
                .ToolTipText = "Open the residuals plot viewer using Streamlit (requires internet)";

            GH_DocumentObject.Menu_AppendSeparator(menu);

            Menu_AppendItem(menu, "Use GitHub Pages For Plot Input", (_, _) => SetViewerTarget(ResidualViewerTarget.GithubPages), enabled: true, _viewerTarget == ResidualViewerTarget.GithubPages)
                .ToolTipText = "Set GitHub Pages as the default viewer target when clicking the component's Plot button";
            Menu_AppendItem(menu, "Use Streamlit For Plot Input", (_, _) => SetViewerTarget(ResidualViewerTarget.Streamlit), enabled: true, _viewerTarget == ResidualViewerTarget.Streamlit)
                .ToolTipText = "Set Streamlit as the default viewer target when clicking the component's Plot button";
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetInt32("ResidualViewerTarget", (int)_viewerTarget);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Documents without the key keep the default target. An integer that is not a defined
            // enum value is ignored and the current target stays, while the label is refreshed in
            // both cases.
            if (reader.ItemExists("ResidualViewerTarget"))
            {
                var target = reader.GetInt32("ResidualViewerTarget");
                if (Enum.IsDefined(typeof(ResidualViewerTarget), target)) _viewerTarget = (ResidualViewerTarget)target;
                UpdateStatusLabel();
            }
            return base.Read(reader);
        }

        private void ButtonClickHandler(GH_Canvas canvas, GH_CanvasMouseEvent ev)
        {
            // A timer still running from an earlier click is stopped and disposed first, so rapid
            // clicks restart the two-second window instead of stacking timers.
            if (_feedbackTimer != null)
            {
                _feedbackTimer.Stop();
                _feedbackTimer.Dispose();
                _feedbackTimer = null;
            }

            ButtonUI.SetButtonText(this, "Plotting...");
            Grasshopper.Instances.ActiveCanvas?.Invalidate();

            _feedbackTimer = new Timer { Interval = 2000 };
            // The tick handles one firing: it tears down the timer, then restores the "Plot" text
            // and repaints the canvas.
            _feedbackTimer.Tick += (s, e) =>
            {
                if (_feedbackTimer != null)
                {
                    _feedbackTimer.Stop();
                    _feedbackTimer.Dispose();
                    _feedbackTimer = null;
                }
                ButtonUI.SetButtonText(this, "Plot");
                Grasshopper.Instances.ActiveCanvas?.Invalidate();
            };

            _feedbackTimer.Start();

            // The browser opens before the case test, so the viewer appears even with no case
            // connected; only the folder step needs one.
            OpenViewerInBrowser(GetSelectedViewerUri());

            if (_latestCase == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No valid Case connected.");
                return;
            }

            TryOpenResidualsFolder(_latestCase);
        }

        private void SetViewerTarget(ResidualViewerTarget target)
        {
            _viewerTarget = target;
            UpdateStatusLabel();
            // Expiring the solution makes the component redraw with the new label.
            ExpireSolution(true);
        }

        private void UpdateStatusLabel()
        {
            string statusText = _viewerTarget == ResidualViewerTarget.GithubPages
                ? "🌐 GitHub Viewer"
                : "📊 Streamlit Viewer";

            LabelUI.SetLabel(this, statusText);
        }

        private Uri GetSelectedViewerUri()
        {
            return _viewerTarget == ResidualViewerTarget.GithubPages ? GithubPagesViewerUri : StreamlitViewerUri;
        }

        private void OpenViewerInBrowser(Uri viewerUri)
        {
            if (viewerUri == null) return;

            try
            {
                // UseShellExecute lets the operating system pass the address to the default
                // browser. A failure is reported only as a warning.
                Process.Start(new ProcessStartInfo(viewerUri.AbsoluteUri) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Could not open folder: {ex.Message}");
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Case", "Case", "Case to open residuals for.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void Solve(IGH_DataAccess DA)
        {
            object input = null;
            // Input that is missing, or not an OutdoorPlusCase whether wrapped or not, leaves
            // _latestCase unchanged.
            if (DA.GetData(0, ref input) && input != null)
            {
                if (input is Grasshopper.Kernel.Types.GH_ObjectWrapper wrapper)
                {
                    input = wrapper.Value;
                }

                if (input is OutdoorPlusCase umfCase)
                {
                    _latestCase = umfCase;
                }
            }
        }

        /// <summary>
        /// Returns true only when CaseDir/postProcessing exists and opening it through the shell
        /// does not throw. A missing folder gives a warning and a failed open gives an error; the
        /// button handler ignores the returned value.
        /// </summary>
        public bool TryOpenResidualsFolder(OutdoorPlusCase umfCase)
        {
            string postProcessingFolderPath = Path.Combine(umfCase.CaseDir, "postProcessing");
            if (!Directory.Exists(postProcessingFolderPath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"The residuals folder \"{postProcessingFolderPath}\" does not exist.");
                return false;
            }

            try
            {
                Process.Start(new ProcessStartInfo(postProcessingFolderPath) { UseShellExecute = true });
                return true;
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Could not open folder: {ex.Message}");
                return false;
            }
        }
    }
}
