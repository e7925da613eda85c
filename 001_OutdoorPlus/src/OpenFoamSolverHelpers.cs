namespace OutdoorPlus
{
    using Eto.Forms;
    using MetaFOAM;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using UtilityWorker;

    /// <summary>
    /// Displays progress of a background work item with console redirection.
    /// </summary>
    public class ProgressDialog<T> : Dialog
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressDialog{T}"/> class.
        /// </summary>
        /// <param name="function">Work item.</param>
        public ProgressDialog(Func<CancellationToken, T> function)
        {
            // set dialog properties
            this.Resizable = true;
            this.Title = "Progress";
            this.ClientSize = new Eto.Drawing.Size(500, 300);
            this.ShowInTaskbar = true;

            // Initialize controls with enhanced display
            this.Status = new TextArea
            {
                Enabled = true,
                ReadOnly = true, // Make read-only to prevent accidental edits
                ToolTip = "Process log output",
            };

            // Progress bar with percentage display
            this.pbar = new ProgressBar
            {
                Height = 20,
                MinValue = 0,
                MaxValue = 100,
                ToolTip = "Overall progress",
            };

            // Cancel button with dynamic text
            var cancel = new Button
            {
                Text = "Cancel",
                Height = 20,
                ToolTip = "Cancel the current operation (Esc)",
            };
            this.AbortButton = cancel;

            // Copy Log button for debugging
            var copyLog = new Button
            {
                Text = "Copy Log",
                ToolTip = "Copy log output to clipboard",
                Height = 20,
            };

            // Start the work
            var cancelToken = new CancellationTokenSource();
            // The work starts here, before the dialog is shown, so the completion continuation
            // below can fire even if ShowModal is never called.
            var task = UMFUtil.DoWorkAsync(cancelToken, function);

            // very important: get the sync context from *within the dialog*, not before you call ShowModal, because
            // a different synchronization context could be returned depending on if the dialog is modal or not
            var uiThread = SynchronizationContext.Current;

            // Enhanced progress information labels
            this.StepInfo = new Label
            {
                Width = -1,
                Wrap = WrapMode.Word,
                ToolTip = "Current step information",
            };
            this.StepInfo.Text = "Progress:";

            this.PercentageInfo = new Label
            {
                Text = "0%",
                ToolTip = "Overall completion percentage",
            };

            this.Spinner = new Spinner
            {
                Height = 20,
                Enabled = true,
                ToolTip = "Processing indicator",
            };

            // Track if we're in a cancellation state
            bool isCanceling = false;

            // Button state management
            cancel.Click += async (s, e) =>
            {
                // Once the work has finished this button acts as "Close"; the isCanceling flag
                // stops repeated clicks from cancelling twice or awaiting the task more than once.
                if (task.IsCompleted)
                {
                    this.Close();
                }
                else if (!isCanceling)
                {
                    isCanceling = true;
                    // Set before waiting so callers reading Canceled after the dialog closes see
                    // it even if the worker returns a normal result.
                    this.Canceled = true;
                    cancel.Text = "🛑 Canceling...";
                    cancel.ToolTip = "Canceling operation... (Esc)";

                    // cancel the token
                    // need note: this does *not* mean that task will cancel as well, we've written our worker method to actually watch this
                    cancelToken.Cancel();
                    // This goes through the redirected console, so it appears in the log like any
                    // other worker output.
                    Console.WriteLine("Canceling ...");

                    // wait for the task to finish; a cancelled or failed task ends the wait without
                    // throwing here, and the continuation below handles its outcome
                    await Task.WhenAny(task);

                    // close the dialog
                    this.Close();
                }
            };

            // Guards against overlapping clicks during the two-second feedback, which would
            // otherwise record the temporary text as the "original" and restore to it.
            bool isCopying = false;
            copyLog.Click += async (s, e) =>
            {
                if (!isCopying)
                {
                    isCopying = true;
                    string originalText = copyLog.Text;
                    string originalToolTip = copyLog.ToolTip;
                    // Null and empty logs both show the warning, and nothing is written to the
                    // clipboard.
                    if (string.IsNullOrEmpty(this.Status.Text))
                    {
                        // Show temporary warning
                        copyLog.Text = "⚠️ Log empty";
                        copyLog.ToolTip = "There is no log output to copy";
                        await Task.Delay(2000);
                    }
                    else
                    {
                        // Copy log content to clipboard
                        Clipboard.Instance.Text = this.Status.Text;

                        // Show visual feedback in the Copy Log button
                        copyLog.Text = "✅ Copied!";
                        copyLog.ToolTip = "Log copied to clipboard";
                        await Task.Delay(2000);
                    }

                    // Restore the button to its original state
                    copyLog.Text = originalText;
                    copyLog.ToolTip = originalToolTip;
                    isCopying = false;
                }
            };

            // Handle form closing (X button)
            this.Closing += (s, e) =>
            {
                // Closing the window always requests cancellation, even when the work is already
                // done; the dialog does not wait for the worker here. The window is already
                // closing, so Close is not called again.
                cancelToken.Cancel();
            };

            // Modern layout organization
            var layout = new DynamicLayout
            {
                Padding = 10,
                Spacing = new Eto.Drawing.Size(5, 5),
            };

            // Progress section
            layout.BeginVertical();
            layout.BeginHorizontal();
            layout.Add(this.StepInfo);
            // An empty cell with scaling pushes the percentage label and spinner to the right
            // edge.
            layout.Add(null, xscale: true, yscale: true);
            layout.Add(this.PercentageInfo);
            layout.Add(this.Spinner, false, false);
            layout.EndHorizontal();
            layout.EndVertical();

            // Progress bar
            layout.BeginVertical();
            layout.Add(this.pbar, xscale: true, yscale: false);
            layout.EndVertical();

            // Log section
            layout.BeginVertical();
            layout.BeginHorizontal();
            layout.Add(new Label { Text = "Log Output:" }, false, false);
            // Same spacer trick: keeps the Copy Log button right-aligned above the log.
            layout.Add(null, xscale: true, yscale: true);
            layout.Add(copyLog, false, false);
            layout.EndHorizontal();
            layout.Add(this.Status, xscale: true, yscale: true);
            layout.Add(new Label { }); // Add spacing

            // Control buttons
            layout.Add(cancel, xscale: true, yscale: false);
            layout.EndVertical();
            this.Content = layout;

            // Redirect console output to our UI, and back to where it went when the dialog closes
            var consoleOut = Console.Out;
            Console.SetOut(new ProgressWriter<T>(this, SynchronizationContext.Current));
            this.Closed += (s, e) => Console.SetOut(consoleOut);

            // The continuation runs whether the task succeeded, faulted or was cancelled; Output is
            // set only from a task that ran to completion, and the button turns into Close in
            // every case.
            task.ContinueWith((r) =>
            {
                if (uiThread != null)
                {
                    // Send blocks the continuation thread until the UI update finishes, so Output
                    // is set before the continuation completes.
                    uiThread.Send(
                        (object state) =>
                        {
                            this.Spinner.Visible = false;
                            if (task.Status == TaskStatus.RanToCompletion) this.Output = task.Result;
                            cancel.Text = "Close";
                            cancel.ToolTip = "Close the dialog (Enter/Esc)";
                            this.DefaultButton = cancel;
                            cancel.Focus();
                        },
                        null);

                    // any *UI modifications within this block* will be on the UI thread
                }
            });
        }

        /// <summary>
        /// Indicates whether the operation was canceled.
        /// </summary>
        public bool Canceled;

        public T Output;
        public Spinner Spinner;
        public TextArea Status;
        public Label StepInfo;
        public Label PercentageInfo;
        private readonly ProgressBar pbar;

        /// <summary>
        /// Gets or sets progress representation.
        /// </summary>
        public float Progress { 
            get {
                // Returns 0..1 although the bar stores 0..100; for example a bar value of 45 reads
                // back as 0.45.
                return (float)this.pbar.Value / this.pbar.MaxValue;
            }
            set {
                // Input is clamped to 0..1 before scaling, so 1.7 shows as 100% and -0.2 as 0%;
                // truncation means 0.999 shows 99%.
                float progressToSet = Math.Max(0, Math.Min(1, value));
                this.pbar.Value = (int)(progressToSet * 100);
                this.PercentageInfo.Text = $"{(int)(progressToSet * 100)}%"; // Update percentage label
            }
        }

        /// <summary>
        /// Updates progress step information.
        /// </summary>
        internal void SetStepInfo(string value)
        {
            this.StepInfo.Text = value;
        }
    }

    /// <summary>
    /// A console output interface.
    /// </summary>
    public class ProgressWriter<T> : System.IO.TextWriter
    {
        /// <summary>
        /// Number which indicate progress.
        /// </summary>
        public const string ProgressKey = "{%} ";

        /// <summary>
        /// Marks a line as step text for the label instead of the log; the marker is stripped
        /// before display.
        /// </summary>
        public const string StepKey = "{s} ";

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressWriter{T}"/> class.
        /// </summary>
        public ProgressWriter(ProgressDialog<T> prog_dialog, SynchronizationContext ui_context)
        {
            this.dialog = prog_dialog;
            this.context = ui_context;
        }

        /// <inheritdoc/>
        public override System.Text.Encoding Encoding => System.Text.Encoding.Unicode;

        /// <inheritdoc/>
        public override void Write(string value)
        {
            // With no synchronization context captured, output is dropped entirely rather than
            // written from a worker thread.
            if (this.context != null)
            {
                this.context.Send(
                    delegate(object state)
                    {
                        // Add breathing room between output entries
                        this.dialog.Status.Append(value, false);
                        this.dialog.Status.Append("\n\n", false); // Add extra blank line for better readability
                        this.dialog.Status.CaretIndex = this.dialog.Status.Text.Length;
                    },
                    null);
            }
        }

        /// <inheritdoc/>
        public override void WriteLine(string value)
        {
            if (this.context != null)
            {
                this.context.Send(
                    delegate(object state)
                    {
                        // A line beginning with the progress marker is parsed as a 0..1 fraction,
                        // not a percentage; text that fails to parse is silently ignored and never
                        // reaches the log.
                        if (value.StartsWith(ProgressKey))
                        {
                            float progressPercent;
                            // Parsing uses the current culture, matching UpdateProgressBar which
                            // formats with the current culture too.
                            if (float.TryParse(value.Remove(0, ProgressKey.Length), out progressPercent))
                            {
                                this.dialog.Progress = progressPercent;
                            }
                        }
                        else if (value.StartsWith(StepKey))
                        {
                            // StepKey and ProgressKey have the same length, so removing
                            // ProgressKey.Length strips exactly the step marker.
                            this.dialog.SetStepInfo(value.Remove(0, ProgressKey.Length)); // Extract step info
                        }
                        else
                        {
                            // Add more space between log entries for better readability
                            this.dialog.Status.Append(value, false);
                            this.dialog.Status.Append("\n\n", false);
                        }

                        // Moving the caret to the end keeps the newest output in view.
                        this.dialog.Status.CaretIndex = this.dialog.Status.Text.Length;
                    },
                    null);
            }
        }

        private readonly SynchronizationContext context;
        private readonly ProgressDialog<T> dialog;
    }

    /// <summary>
    /// Extension for progress dialog.
    /// </summary>
    public static class ProgressDialogExtension
    {
        /// <summary>
        /// Generates step info in the format "Step x/N".
        /// </summary>
        public static string GenerateStepInfo(int currentStep, int totalStep)
        {
            return $"Step {currentStep}/{totalStep}";
        }

        /// <summary>
        /// Updating progress bar.
        /// </summary>
        public static void UpdateProgressBar(float progressPercent0To1)
        {
            // The generic argument only selects the constant; any ProgressWriter instantiation has
            // the same key.
            Console.WriteLine(ProgressWriter<double>.ProgressKey + progressPercent0To1.ToString());
        }

        /// <summary>
        /// Atomic progress implemented when loop exists.
        /// </summary>
        public static float AddLoopProgress(int totalIter, float totalLoopProgressPercent = 1)
        {
            // Gives the share of progress per iteration, e.g. 10 iterations over 0.5 gives 0.05
            // each; totalIter of zero yields infinity, not an exception.
            return totalLoopProgressPercent / totalIter;
        }

        /// <summary>
        /// Adds constant value to the current progress until it reaches the total percentage.
        /// </summary>
        public static void AddConstantLoopProgress(float constantStep, float currentProgressPercent, ref float updatedProgressBar, float totalLoopProgressPercent = 1)
        {
            // Stops reporting once the accumulated amount reaches the total, so the bar never goes
            // past currentProgressPercent plus the loop total by more than one step.
            if (updatedProgressBar < totalLoopProgressPercent)
            {
                UpdateProgressBar(currentProgressPercent + updatedProgressBar + constantStep);
                updatedProgressBar += constantStep;
            }
        }
    }

    /// <summary>
    /// Provide Eto Platform.
    /// </summary>
    public static class HandleEto
    {
        /// <summary>
        /// The Eto platform option changes when there are different CAD platforms.
        /// When using Rhino, we need to get Instance of eco.
        /// When using gh -cs, it's fine to just call eco UI/UX.
        /// Eto.Platform.Instance could return null, when running inside Grasshopper.
        /// </summary>
        public static void HandleEtoPlatform()
        {
            // A null instance means no Eto platform is set up yet, so an application is created
            // and attached to supply one.
            if (Eto.Platform.Instance == null) //Rhino (not gh-cs)
            {
                Eto.Forms.Application application = new Eto.Forms.Application();
                application.Attach(null);
            }
        }
    }
}
