/*
 * Runs Eto.Forms message boxes, the clipboard and a modal dialog after Definition.LoadPlugins,
 * with no screen. Message boxes return at once: OK for an OK box and the chosen default for
 * Yes/No. Each shown message is recorded in HeadlessPlatform.Messages as "caption: text".
 */
using System.Linq;
using Eto.Forms;
using Eto.Headless;
using Example;
using Xunit;

namespace Tests
{
    public class EtoTests
    {
        [Fact]
        public void HostRunsMessageBoxesAndTheClipboardWithoutAScreen()
        {
            Definition.LoadPlugins();
            Assert.Equal(DialogResult.Ok, MessageBox.Show("Failed to open the template document.", "Template Load Error", MessageBoxButtons.OK, MessageBoxType.Error));
            Assert.Equal("Template Load Error: Failed to open the template document.", HeadlessPlatform.Messages.Last());
            Assert.Equal(DialogResult.No, MessageBox.Show("Replace?", MessageBoxButtons.YesNo, MessageBoxType.Question, MessageBoxDefaultButton.No));
            Clipboard.Instance.Text = "/tmp/case";
            // A new Clipboard instance reads the text set through Clipboard.Instance, so instances
            // share one clipboard.
            Assert.Equal("/tmp/case", new Clipboard().Text);
        }

        [Fact]
        public void ModalDialogReturnsAtOnceKeepingWhatItsControlsHold()
        {
            Definition.LoadPlugins();
            var log = new TextArea { ReadOnly = true };
            var bar = new ProgressBar { MinValue = 0, MaxValue = 100 };
            var dialog = new Dialog<bool> { Title = "Progress", Result = true, Content = new StackLayout { Items = { new Label { Text = "Step 1/2" }, bar, log, new Button { Text = "Cancel" } } } };
            log.Append("meshing", true);
            log.Append(" done", true);
            bar.Value = 45;
            // ShowModal returns the Result set beforehand instead of waiting, and the controls
            // keep the values set before it.
            Assert.True(dialog.ShowModal());
            Assert.Equal("meshing done", log.Text);
            Assert.Equal(45, bar.Value);
        }
    }
}
