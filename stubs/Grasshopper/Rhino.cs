// Stand-in for RhinoApp: the host's UI-thread queue, which the Grasshopper stand-in's document
// runs after the current solution.
using System;
using System.Collections.Concurrent;

namespace Rhino
{
    public static partial class RhinoApp
    {
        internal static readonly ConcurrentQueue<Action> UiQueue = new ConcurrentQueue<Action>();
        public static void InvokeOnUiThread(Delegate method, params object[] args) => UiQueue.Enqueue(() => method.DynamicInvoke(args));
        public static void WriteLine(string message) => Console.WriteLine(message);
        public static void WriteLine(string format, params object[] args) => Console.WriteLine(format, args);
        /// <summary>Runs the queued UI work; true when anything ran.</summary>
        public static bool RunQueuedUiWork()
        {
            bool any = false;
            while (UiQueue.TryDequeue(out var a)) { any = true; a(); }
            return any;
        }
    }
}
