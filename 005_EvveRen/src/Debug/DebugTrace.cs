using System.Diagnostics;

namespace EvveRen.Debug
{
    /// <summary>
    /// Listens to data binding trace output and breaks into the debugger on each message
    /// </summary>
    public static class DebugTrace
    {
        internal class Listener : TraceListener
        {
            public override void Write(string message)
            {
            }

            public override void WriteLine(string message)
            {
                // Breaks on every complete trace line. Write is ignored, so partial writes never
                // break.
                Debugger.Break();
            }
        }

        public static void Listen()
        {
            PresentationTraceSources.Refresh();
            PresentationTraceSources.DataBindingSource.Listeners.Add(new ConsoleTraceListener());
            PresentationTraceSources.DataBindingSource.Listeners.Add(new Listener());
            // The Warning level passes warnings, errors and critical events, and filters out
            // informational binding traces.
            PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Warning;
        }
    }
}
