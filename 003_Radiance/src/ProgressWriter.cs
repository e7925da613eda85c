using System;
using System.IO;

namespace Radiance
{
    // TextWriter that routes Console progress writes onto the dialog's UI thread.
    public class ProgressWriter : System.IO.TextWriter
    {
        private readonly ProgressDialog _dialog;
        private readonly System.Threading.SynchronizationContext _uiContext;
        private readonly System.IO.TextWriter _chained;

        // CLI lines starting with this prefix drive the progress bar instead of the log.
        public const string ProgressKey = "{%} ";

        public ProgressWriter(ProgressDialog dialog, System.Threading.SynchronizationContext uiContext, System.IO.TextWriter chained = null)
        {
            _dialog = dialog;
            _uiContext = uiContext;
            _chained = chained;
        }

        /// <summary>
        /// Raw writes skip progress parsing, so only WriteLine can move the bar.
        /// </summary>
        public override void Write(string value)
        {
            // Forward raw writes and append them to the log as they arrive.
            _chained?.Write(value);
            _uiContext?.Post(_ => _dialog.StatusLog.Append(value, true), null);
        }

        public override void WriteLine(string value)
        {
            _chained?.WriteLine(value);
            // Dialog updates run later on the UI thread; without a context only the chained writer
            // sees the text.
            _uiContext?.Post(_ =>
            {
                if (value != null && value.StartsWith(ProgressKey))
                {
                    // "{%} 42.5" gives 0.425; lines that fail to parse are dropped, not logged.
                    if (float.TryParse(value.AsSpan(ProgressKey.Length), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float pct))
                        _dialog.Progress = pct / 100f;
                }
                else
                {
                    // Blank lines keep the previous status but still add a line to the log.
                    if (!string.IsNullOrWhiteSpace(value))
                        _dialog.Status.Text = value;
                    _dialog.StatusLog.Append(value + Environment.NewLine, true);
                }
            }, null);
        }

        public override System.Text.Encoding Encoding => System.Text.Encoding.Unicode;
    }
}
