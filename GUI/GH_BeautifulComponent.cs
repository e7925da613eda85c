using System;
using System.Collections.Generic;
using System.Threading;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace GUI
{
    /// <summary>
    /// A component with a button and status labels drawn under it. <see cref="SolveInstance"/>
    /// hands on to <see cref="Solve"/>; subclasses override either.
    /// </summary>
    public abstract class GH_BeautifulComponent : GH_Component
    {
        /// <summary>Labels longer than this are cut with an ellipsis.</summary>
        protected const int LabelMaxChars = 40;

        Timer _transient;

        protected GH_BeautifulComponent(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        public string ButtonText { get; set; }
        public string ButtonToolTip { get; set; }
        public Action<GH_Canvas, GH_CanvasMouseEvent> OnButtonClick { get; set; }

        /// <summary>The lines drawn under the component; null clears them.</summary>
        public string[] Labels { get; set; }

        /// <summary>True once the component draws its parameters' widgets (toggles, dropdowns).</summary>
        public bool ParamUI { get; private set; }

        protected void UseParamUI() => ParamUI = true;

        protected override void SolveInstance(IGH_DataAccess DA) => Solve(DA);

        protected virtual void Solve(IGH_DataAccess DA) { }

        /// <summary>Unticks the named toggle input.</summary>
        public void ResetToggle(string input)
        {
            (Params.Input.Find(p => p.Name == input) as GH_ToggleParam)?.SetToggle(false);
        }

        public void Error(string message) => AddRuntimeMessage(GH_RuntimeMessageLevel.Error, message);

        public void Warning(string message) => AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, message);

        /// <summary>Shows a label for a while, then calls <paramref name="onExpired"/> on the UI thread.</summary>
        public void SetTransientLabel(string text, int durationMs, Action onExpired)
        {
            Labels = new[] { text };
            Later(durationMs, onExpired);
        }

        /// <summary>Shows a Message for a while, then calls <paramref name="onExpired"/> on the UI thread.</summary>
        public void SetTransientMessage(string text, int durationMs, Action onExpired)
        {
            Message = text;
            Later(durationMs, onExpired);
        }

        void Later(int durationMs, Action onExpired)
        {
            _transient?.Dispose();
            _transient = new Timer(_ => Rhino.RhinoApp.InvokeOnUiThread(onExpired ?? (() => { })), null, durationMs, Timeout.Infinite);
        }
    }

    /// <summary>The button of a <see cref="GH_BeautifulComponent"/>.</summary>
    public static class ButtonUI
    {
        public static void SetButtonText(GH_BeautifulComponent component, string text) => component.ButtonText = text;

        public static void SetButtonClickHandler(GH_BeautifulComponent component, Action<GH_Canvas, GH_CanvasMouseEvent> handler) => component.OnButtonClick = handler;
    }

    /// <summary>The labels of a <see cref="GH_BeautifulComponent"/> and their colours.</summary>
    public static class LabelUI
    {
        public static System.Drawing.Color TextColor => System.Drawing.Color.FromArgb(40, 40, 40);
        public static System.Drawing.Color FadedTextColor => System.Drawing.Color.FromArgb(130, 130, 130);
        public static System.Drawing.Color FadedLockedTextColor => System.Drawing.Color.FromArgb(190, 190, 190);

        public static void SetLabel(GH_BeautifulComponent component, string text) => component.Labels = new[] { text };

        /// <summary>An empty array clears the labels.</summary>
        public static void SetLabels(GH_BeautifulComponent component, string[] texts) => component.Labels = texts.Length == 0 ? null : texts;
    }
}
