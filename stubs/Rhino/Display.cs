// Stand-in for Rhino's display, file, runtime, render and node-in-code namespaces (Rhino.Display,
// Rhino.FileIO, Rhino.Runtime, Rhino.Render.DataSources, Rhino.NodeInCode): there is no
// viewport here, so drawing calls do nothing; a text log collects text; no Grasshopper component
// is callable from code, so FindComponent finds none.
using System;
using System.Drawing;
using System.Text;
using Rhino.Geometry;

namespace Rhino.Display
{
    public enum PointStyle { Simple, ControlPoint, ActivePoint, X, RoundSimple, RoundControlPoint, RoundActivePoint, Square }

    public class DisplayMaterial : IDisposable
    {
        public DisplayMaterial(Color diffuse, double transparency) { Diffuse = diffuse; Transparency = transparency; }
        public Color Diffuse { get; set; }
        public double Transparency { get; set; }
        public void Dispose() { }
    }

    /// <summary>A viewport's drawing calls: no viewport here, so they draw nothing.</summary>
    public class DisplayPipeline
    {
        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) { }
        public void DrawMeshWires(Mesh mesh, Color color) { }
        public void DrawCurve(Curve curve, Color color, int thickness) { }
        public void DrawPoint(Point3d point, PointStyle style, int radius, Color color) { }
    }
}

namespace Rhino.FileIO
{
    public class TextLog
    {
        readonly StringBuilder _text = new StringBuilder();
        public void Print(string text) => _text.Append(text);
        public override string ToString() => _text.ToString();
    }
}

namespace Rhino.NodeInCode
{
    public class ComponentFunctionInfo
    {
        public Delegate Delegate { get; internal set; }
    }

    public static class Components
    {
        /// <summary>No component is callable from code here, so none is found.</summary>
        public static ComponentFunctionInfo FindComponent(string fullName) => null;
    }
}

namespace Rhino.Runtime
{
    // The files import this namespace but call nothing in it.
    internal static class Namespace { }
}

namespace Rhino.Render.DataSources
{
    // The files import this namespace but call nothing in it.
    internal static class Namespace { }
}
