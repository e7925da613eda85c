using System;
using System.Threading;
using System.Threading.Tasks;
using Eto.Forms;

namespace Radiance
{
    /// <summary>
    /// Runs a work item in the background behind a progress window: Console lines go to the window
    /// through a <see cref="ProgressWriter"/>, and the completion is called back on the UI thread.
    /// </summary>
    public class ProgressDialog : Form
    {
        private readonly Func<CancellationTokenSource, Task> _work;
        private readonly Action<bool, Exception> _onDone;
        private readonly double _showDelayMs;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private readonly ProgressBar _bar = new ProgressBar { MinValue = 0, MaxValue = 100 };
        private bool _done;

        public Label Status { get; } = new Label { Text = "Starting…" };
        public TextArea StatusLog { get; } = new TextArea { ReadOnly = true };

        /// <summary>0..1, shown on the bar in whole percent.</summary>
        public float Progress
        {
            get => _bar.Value / 100f;
            set => _bar.Value = (int)(Math.Max(0, Math.Min(1, value)) * 100);
        }

        /// <param name="showDelayMs">The window appears only when the work outlasts this many milliseconds.</param>
        public ProgressDialog(Func<CancellationTokenSource, Task> work, string title, Action<bool, Exception> onDone, double showDelayMs)
        {
            _work = work;
            _onDone = onDone;
            _showDelayMs = showDelayMs;
            Title = title;
            var cancel = new Button { Text = "Cancel" };
            cancel.Click += (s, e) => _cts.Cancel();
            // Closing the window while the work runs asks it to stop.
            Closed += (s, e) => { if (!_done) _cts.Cancel(); };
            Content = new StackLayout { Items = { Status, _bar, StatusLog, cancel } };
        }

        /// <summary>Starts the work; returns at once.</summary>
        public new void Show()
        {
            var previous = Console.Out;
            Console.SetOut(new ProgressWriter(this, SynchronizationContext.Current ?? new UiContext(), previous));
            Task task;
            try { task = _work(_cts) ?? Task.CompletedTask; }
            catch (Exception ex) { task = Task.FromException(ex); }
            Task.Delay(TimeSpan.FromMilliseconds(_showDelayMs)).ContinueWith(_ =>
                Rhino.RhinoApp.InvokeOnUiThread((Action)(() => { if (!_done) base.Show(); })));
            task.ContinueWith(t => Rhino.RhinoApp.InvokeOnUiThread((Action)(() =>
            {
                bool canceled = t.IsCanceled || _cts.IsCancellationRequested;
                _done = true;
                Console.SetOut(previous);
                Close();
                _onDone(canceled, t.Exception?.GetBaseException());
            })));
        }

        /// <summary>Posts the writer's updates to the host's UI thread where the caller has no context of its own.</summary>
        private sealed class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Rhino.RhinoApp.InvokeOnUiThread((Action)(() => d(state)));
        }
    }
}
