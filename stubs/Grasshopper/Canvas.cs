// Stand-in for Grasshopper's canvas side: attribute mouse/tooltip/render hooks, the capsule and palette
// used to draw buttons, the font and cursor servers, canvas settings and the document's bounds/move
// calls. Plain: nothing is drawn on a screen here; the canvas converts to a Windows Forms control
// only when a popup menu is shown on it (a control needs a display).
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.Kernel
{
    public partial class GH_Document
    {
        /// <summary>The union of the objects' attribute bounds; empty for an empty document.</summary>
        public RectangleF BoundingBox(bool includeParameters)
        {
            var bounds = _objects.OfType<GH_DocumentObject>().Select(o => o.Attributes.Bounds).ToList();
            return bounds.Count == 0 ? RectangleF.Empty : bounds.Aggregate(RectangleF.Union);
        }

        public void TranslateObjects(Size offset, bool selectedOnly)
        {
            foreach (var a in _objects.OfType<GH_DocumentObject>().Select(o => o.Attributes))
            {
                a.Pivot += offset;
                a.Bounds = new RectangleF(a.Bounds.Location + offset, a.Bounds.Size);
            }
        }
    }

    public partial interface IGH_Component
    {
        bool Locked { get; set; }
        Bitmap Icon_24x24 { get; }
    }

    public partial class GH_Attributes<T>
    {
        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel) { }
        public virtual GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual bool IsTooltipRegion(PointF canvasLocation) => Bounds.Contains(canvasLocation);
        public virtual void SetupTooltip(PointF canvasLocation, GH_TooltipDisplayEventArgs e) { e.Title = DocObject.Name; e.Text = DocObject.Description; }
    }

    public static partial class GH_Convert
    {
        public static Rectangle ToRectangle(RectangleF rectangle) => Rectangle.Round(rectangle);
    }
}

namespace Grasshopper.GUI.Canvas
{
    public enum GH_CanvasChannel { Groups, Wires, Objects, Overlay }
    public enum GH_Palette { Black, Locked }

    public partial class GH_Canvas
    {
        Control _control;
        /// <summary>The zoom fade level above which details are no longer drawn.</summary>
        public const int ZoomFadeLow = 5;
        public bool Focused { get; set; } = true;
        public static implicit operator Control(GH_Canvas canvas) => canvas._control ?? (canvas._control = new Control());
    }

    /// <summary>A rounded button shape with text; renders as a filled box with its text.</summary>
    public class GH_Capsule : IDisposable
    {
        Rectangle _box, _textBox;
        GH_Palette _palette;
        string _text;

        public static GH_Capsule CreateTextCapsule(Rectangle box, Rectangle textbox, GH_Palette palette, string text, int highlight, int radius) =>
            new GH_Capsule { _box = box, _textBox = textbox, _palette = palette, _text = text };

        public void Render(Graphics graphics, bool selected, bool locked, bool hidden)
        {
            using (var fill = new SolidBrush(locked || _palette == GH_Palette.Locked ? Color.Gray : selected ? Color.DarkGreen : Color.Black))
                graphics.FillRectangle(fill, _box);
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                graphics.DrawString(_text, GH_FontServer.Small, Brushes.White, _textBox, format);
        }

        public void Dispose() { }
    }

    public static class GH_FontServer
    {
        static Font _small;
        public static Font Small => _small ?? (_small = new Font(FontFamily.GenericSansSerif, 6f));
    }
}

namespace Grasshopper.GUI
{
    public partial class GH_CanvasMouseEvent
    {
        public MouseButtons Button { get; set; } = MouseButtons.Left;
        public Point ControlLocation { get; set; }
    }

    public class GH_TooltipDisplayEventArgs : EventArgs
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public Bitmap Icon { get; set; }
    }

    public class GH_CursorServer
    {
        /// <summary>Plain: there is no cursor to change here.</summary>
        public void AttachCursor(Canvas.GH_Canvas canvas, string cursorName) { }
    }
}

namespace Grasshopper
{
    public static partial class Instances
    {
        public static GUI.GH_CursorServer CursorServer { get; } = new GUI.GH_CursorServer();
    }

    public static class CentralSettings
    {
        /// <summary>The canvas's zoom fade level: 0 at normal zoom.</summary>
        public static int CanvasZuiZoomLevel { get; set; }
    }
}
