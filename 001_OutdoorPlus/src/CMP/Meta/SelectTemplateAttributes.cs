/*
 * Extends a Grasshopper component's box with a status button and a label strip beneath it, and
 * sends hover, tooltip and click events on those strips to the owning SelectTemplateCMP. Layout
 * grows the base bounds by 36 pixels and splits that band into ButtonBounds and BranchBounds,
 * which rendering, hit testing and tooltips all read. The button text and the tooltips share one
 * priority: fetching, then error, then templates update, then the default. Mouse moves keep two
 * hover flags that drive highlighting and redraws, and mouse downs open the template menu or run
 * folder, package manager or repository actions. If the owner is not a SelectTemplateCMP, the
 * strips still draw and respond but call nothing on it.
 */
namespace OutdoorPlus.CMP.Meta
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Grasshopper;
    using Grasshopper.GUI;
    using Grasshopper.Kernel;
    using Grasshopper.Kernel.Attributes;
    using Grasshopper.GUI.Canvas;
    using GUI;

    /// <summary>
    /// Custom attributes with an interactive button to select templates.
    /// </summary>
    public class SelectTemplateAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Hover flags for the two strips; they can only become true while the owner is unlocked,
        /// and any change triggers a canvas redraw.
        /// </summary>
        private bool m_mouseOverButton = false;
        private bool m_mouseOverBranch = false;
        // The last menu shown; it is disposed when the next one opens.
        private ContextMenuStrip m_menu;

        /// <summary>
        /// Both rectangles are recomputed on every Layout, so they always follow the component's
        /// current position.
        /// </summary>
        private Rectangle ButtonBounds { get; set; }
        private Rectangle BranchBounds { get; set; }

        public SelectTemplateAttributes(GH_Component component)
          : base(component)
        { }

        protected override void Layout()
        {
            base.Layout();

            // Example: base bounds at Y=100 with height 50 grow to height 86 (bottom 186); the
            // button band spans 150–172 and shrinks to 152–170, and the label strip spans 170–186,
            // narrowed by 4 pixels on each side.
            Rectangle rec0 = GH_Convert.ToRectangle(Bounds);
            rec0.Height += 36;

            Rectangle button_bounds = rec0;
            button_bounds.Y = button_bounds.Bottom - 36;
            button_bounds.Height = 22;
            button_bounds.Inflate(-2, -2);

            Rectangle branch_bounds = rec0;
            branch_bounds.Y = button_bounds.Bottom;
            branch_bounds.Height = rec0.Bottom - button_bounds.Bottom;
            branch_bounds.Inflate(-4, 0);

            // Storing the enlarged rectangle makes the component's own drawn box and hit area
            // include both strips.
            Bounds = rec0;
            ButtonBounds = button_bounds;
            BranchBounds = branch_bounds;
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);

            // The extras are drawn on top of the base rendering, only in the Objects channel.
            if (channel == GH_CanvasChannel.Objects)
            {
                // At or above this zoom threshold nothing extra is drawn; RespondToMouseDown uses
                // the same test and ignores clicks then.
                if (CentralSettings.CanvasZuiZoomLevel >= GH_Canvas.ZoomFadeLow) { return; }

                var cmp = Owner as SelectTemplateCMP;
                var pal = Owner.Locked ? GH_Palette.Locked : GH_Palette.Black;
                
                string status_text = "Select Template";
                if (cmp != null)
                {
                    // Order matters: a fetch in progress hides any error or update state.
                    if (cmp.IsFetching) status_text = "⌛ Syncing...";
                    else if (cmp.ErrorMessage != null) status_text = "⚠️ Sync Error";
                    else if (cmp.UpdateAvailable) status_text = "✨ Update Templates";
                }

                GH_Capsule button = GH_Capsule.CreateTextCapsule(ButtonBounds, ButtonBounds, pal, status_text, 2, 0);
                // The button shows highlighted when the component is selected or hovered while
                // unlocked.
                button.Render(graphics, Selected || (m_mouseOverButton && !Owner.Locked), Owner.Locked, false);
                button.Dispose();

                // Repo label + optional update banner
                if (cmp != null)
                {
                    // A plugin update replaces the branch label with an orange notice; otherwise
                    // the label colour reflects the lock and hover state.
                    bool showUpdateBanner = cmp.PluginUpdateAvailable;

                    using (SolidBrush brush = new SolidBrush(
                        showUpdateBanner
                            ? Color.FromArgb(230, 150, 30)
                            : (Owner.Locked
                                ? LabelUI.FadedLockedTextColor
                                : (m_mouseOverBranch ? LabelUI.TextColor : LabelUI.FadedTextColor))))
                    {
                        // The label is centered in BranchBounds and trimmed with an ellipsis when
                        // it is too long.
                        using (StringFormat stringFormat = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter })
                        {
                            string label = showUpdateBanner
                                ? $"⬆ Eddy3D {cmp.LatestPluginVersion} available"
                                : cmp.TemplateRepoBranchLabel;
                            graphics.DrawString(label, GH_FontServer.Small, brush, BranchBounds, stringFormat);
                        }
                    }
                }
            }
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            bool hoverChanged = false;
            var canvas_location = System.Drawing.Point.Round(e.CanvasLocation);

            // Locked owners never count as hovered, so neither strip highlights or shows the hand
            // cursor.
            bool mouseOverButton = (!Owner.Locked && this.ButtonBounds.Contains(canvas_location));
            if (mouseOverButton != m_mouseOverButton)
            {
                m_mouseOverButton = mouseOverButton;
                hoverChanged = true;
            }

            bool mouseOverBranch = (!Owner.Locked && this.BranchBounds.Contains(canvas_location));
            if (mouseOverBranch != m_mouseOverBranch)
            {
                m_mouseOverBranch = mouseOverBranch;
                hoverChanged = true;
            }

            // The redraw happens only when a flag flips, not on every move inside a strip.
            if (hoverChanged)
            {
                sender.Invalidate();
                return GH_ObjectResponse.Handled;
            }

            if (m_mouseOverButton || m_mouseOverBranch)
            {
                // Dynamically call AttachCursor to support both Rhino 7, Rhino 8 (and earlier WIPs).
                try
                {
                        ((dynamic)Instances.CursorServer).AttachCursor(sender, "GH_Hand");
                }
                catch (Exception) { }
                // The move is reported as handled even if attaching the cursor threw, since that
                // exception is swallowed.
                return GH_ObjectResponse.Handled;
            }

            return base.RespondToMouseMove(sender, e);
        }

        /// <summary>
        /// Both strips count as tooltip regions even when locked, so SetupTooltip can add the
        /// "(Disabled)" note.
        /// </summary>
        public override bool IsTooltipRegion(PointF canvasLocation)
        {
            if (!ButtonBounds.Contains(System.Drawing.Point.Round(canvasLocation)))
            {
                if (!BranchBounds.Contains(System.Drawing.Point.Round(canvasLocation)))
                {
                    return base.IsTooltipRegion(canvasLocation);
                }
            }

            return true;
        }

        public override void SetupTooltip(PointF canvasLocation, GH_TooltipDisplayEventArgs e)
        {
            var cmp = Owner as SelectTemplateCMP;

            if (ButtonBounds.Contains(System.Drawing.Point.Round(canvasLocation)))
            {
                if (cmp != null && cmp.IsFetching)
                {
                    e.Title = "Syncing Templates";
                    e.Text = "Downloading the latest template list from GitHub. Please wait...";
                }
                else if (cmp != null && cmp.ErrorMessage != null)
                {
                    e.Title = "Sync Error";
                    e.Text = cmp.ErrorMessage + "\n\nRight-click to retry fetch.";
                }
                else if (cmp != null && cmp.UpdateAvailable)
                {
                    e.Title = "Update Templates";
                    e.Text = "A newer version of templates is available on GitHub. Click to synchronize.";
                }
                else
                {
                    e.Title = "Select Template";
                    e.Text = "Click to browse and load example templates from GitHub or local folders. Right-click for more options.";
                }
                if (Owner.Locked) { e.Text += "\n\n(Disabled)"; }
                e.Icon = Owner.Icon_24x24;
            }
            else if (BranchBounds.Contains(System.Drawing.Point.Round(canvasLocation)) && cmp != null && cmp.PluginUpdateAvailable)
            {
                e.Title = "⬆ Eddy3D Update Available";
                e.Text = $"Eddy3D {cmp.LatestPluginVersion} is available on the Rhino Package Manager.\n\nClick to open the Package Manager and update.";
                e.Icon = Owner.Icon_24x24;
            }
            else if (BranchBounds.Contains(System.Drawing.Point.Round(canvasLocation)))
            {
                e.Title = "🌐 Template Source";
                // Without a SelectTemplateCMP owner, the shown cache path falls back to the
                // roaming application-data folder.
                string baseDir = cmp != null ? cmp.MainRepoDir : System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "OutdoorPlus", "Templates", "GitHub");
                e.Text = $"Templates are fetched from the Eddy3D-Dev/Eddy3D-Templates repository.\n\n" +
                         $"{(cmp != null ? cmp.TemplateRepoBranchLabel : "Current Branch")}\n\n" +
                         $"Local cache: {baseDir}\n\n" +
                         $"Left-click to open local cache folder.\n" +
                         $"Right-click to view repository on GitHub.";
                
                if (Owner.Locked) { e.Text += "\n\n(Disabled)"; }
                e.Icon = Owner.Icon_24x24;
            }
            else
            {
                base.SetupTooltip(canvasLocation, e);
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Clicks are ignored entirely when the strips are not drawn at this zoom.
            if (CentralSettings.CanvasZuiZoomLevel >= GH_Canvas.ZoomFadeLow) { return GH_ObjectResponse.Ignore; }
            // Locked components get only the default behaviour, so no strip action runs.
            if (Owner.Locked) { return base.RespondToMouseDown(sender, e); }

            var canvas_location = System.Drawing.Point.Round(e.CanvasLocation);

            // Only left clicks are handled on the button; other buttons fall through to the base
            // handler at the end.
            if (ButtonBounds.Contains(canvas_location))
            {
                if (e.Button == MouseButtons.Left)
                {
                    // The previous menu is disposed before a new one replaces it, and the field
                    // keeps the new one for the next click.
                    m_menu?.Dispose();
                    ContextMenuStrip rcmenu = m_menu = new ContextMenuStrip();
                    var cmp = Owner as SelectTemplateCMP;
                    if (cmp != null)
                    {
                        cmp.AppendTemplateMenuItems(rcmenu);
                    }
                    // The menu is placed at the control location, not the canvas location used for
                    // hit testing.
                    rcmenu.Show(sender, e.ControlLocation);
                    return GH_ObjectResponse.Handled;
                }
            }
            else if (BranchBounds.Contains(canvas_location))
            {
                if (e.Button == MouseButtons.Left)
                {
                    var cmp = Owner as SelectTemplateCMP;
                    if (cmp != null)
                    {
                        // Left-click follows what the label shows: an update notice opens the
                        // package manager, otherwise the local template folder opens.
                        if (cmp.PluginUpdateAvailable)
                            cmp.OpenPackageManager();
                        else
                            cmp.OpenLocalTemplateFolder();
                    }
                    // The click is consumed even without a SelectTemplateCMP owner, so the base
                    // handler never sees it.
                    return GH_ObjectResponse.Handled;
                }
                else if (e.Button == MouseButtons.Right)
                {
                    var cmp = Owner as SelectTemplateCMP;
                    if (cmp != null)
                    {
                        cmp.OpenGitHubRepository();
                    }
                    return GH_ObjectResponse.Handled;
                }
            }

            return base.RespondToMouseDown(sender, e);
        }
    }
}
