// Stand-in for the Eto platform that Rhino hosts (Eto.Forms' widgets drawn by the host): a headless
// platform. Widgets keep the values set on them (enabled and visible until set otherwise) and show
// nothing; a dialog's ShowModal is recorded and printed, presses the button named by DialogButton (if
// any) and returns at once, Form.Show does nothing visible, a message box is recorded, printed and
// answered with its default button (or MessageBoxResult), the clipboard keeps its text in memory, and
// Application.Invoke runs the action (AsyncInvoke queues it on the host's UI queue).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Eto.Forms;

namespace Eto.Headless
{
    public class HeadlessPlatform : Platform
    {
        static readonly Type[] Handlers =
        {
            typeof(Application.IHandler), typeof(Clipboard.IHandler), typeof(MessageBox.IHandler),
            typeof(Dialog.IHandler), typeof(Form.IHandler), typeof(Panel.IHandler), typeof(TableLayout.IHandler),
            typeof(Label.IHandler), typeof(Button.IHandler), typeof(TextArea.IHandler), typeof(ProgressBar.IHandler), typeof(Spinner.IHandler),
        };

        /// <summary>The messages the message boxes showed, in order.</summary>
        public static List<string> Messages { get; } = new List<string>();
        /// <summary>What a message box answers; null answers with its default button.</summary>
        public static DialogResult? MessageBoxResult { get; set; }
        internal static string ClipboardText;
        /// <summary>The titles of the modal dialogs shown, in order.</summary>
        public static List<string> Dialogs { get; } = new List<string>();
        /// <summary>The button (by its text) a modal dialog's user presses (ETO_DIALOG_BUTTON); null presses none.</summary>
        public static string DialogButton { get; set; } = Environment.GetEnvironmentVariable("ETO_DIALOG_BUTTON");

        public override string ID => "headless";

        public HeadlessPlatform()
        {
            foreach (var t in Handlers) Add(t, () => new Handler(t).GetTransparentProxy());
        }

        /// <summary>Sets the platform up once, as the host does before it loads plug-ins.</summary>
        public static void Initialize()
        {
            if (Application.Instance == null) new Application(new HeadlessPlatform());
        }

        /// <summary>A widget handler: properties keep what is set; the calls below do their headless part.</summary>
        class Handler : RealProxy
        {
            readonly Dictionary<string, object> _values = new Dictionary<string, object>();
            readonly Type _type;

            public Handler(Type type) : base(type) { _type = type; }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var ret = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                object result = ret.IsValueType && ret != typeof(void) ? Activator.CreateInstance(ret) : null;
                var name = call.MethodName;
                bool clipboard = _type == typeof(Clipboard.IHandler);
                if (name.StartsWith("set_")) { if (clipboard && name == "set_Text") ClipboardText = (string)call.Args[0]; else _values[name.Substring(4)] = call.Args[0]; }
                else if (name.StartsWith("get_")) { if (clipboard && name == "get_Text") result = ClipboardText; else if (_values.TryGetValue(name.Substring(4), out var v)) result = v; else if (name == "get_Enabled" || name == "get_Visible") result = true; }
                else if (name == "Append") _values["Text"] = (_values.TryGetValue("Text", out var t) ? (string)t : "") + call.Args[0];
                else if (name == "Invoke") ((Action)call.Args[0])();
                else if (name == "AsyncInvoke") Rhino.RhinoApp.InvokeOnUiThread((Action)call.Args[0]);
                else if (name == "ShowDialog" && _type == typeof(MessageBox.IHandler)) result = ShowMessage();
                else if (name == "ShowModal" && _values.TryGetValue("Widget", out var w) && w is Dialog dialog) ShowModal(dialog);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }

            static void ShowModal(Dialog dialog)
            {
                Dialogs.Add(dialog.Title);
                Console.WriteLine("[dialog] " + dialog.Title);
                dialog.Children.OfType<Button>().FirstOrDefault(b => b.Text == DialogButton)?.PerformClick();
            }

            DialogResult ShowMessage()
            {
                T Get<T>(string key) => _values.TryGetValue(key, out var v) ? (T)v : default;
                var text = Get<string>("Caption") is string caption && caption.Length > 0 ? caption + ": " + Get<string>("Text") : Get<string>("Text");
                Messages.Add(text);
                Console.WriteLine("[message box] " + text);
                if (MessageBoxResult is DialogResult r) return r;
                var buttons = Get<MessageBoxButtons>("Buttons");
                switch (Get<MessageBoxDefaultButton>("DefaultButton"))
                {
                    case MessageBoxDefaultButton.No: return DialogResult.No;
                    case MessageBoxDefaultButton.Cancel: return DialogResult.Cancel;
                    default: return buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel ? DialogResult.Yes : DialogResult.Ok;
                }
            }
        }
    }
}
