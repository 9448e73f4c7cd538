/*
 * Sends debug messages both to the console and to an EventSource named PriviDorInterop, reached
 * through the lazily created Logger.Instance singleton.
 */
using System;
using System.Diagnostics.Tracing;

namespace BrideNor
{
    [EventSource(Name = "PriviDorInterop")]
    public sealed class PriviDorInteropEventSource : EventSource
    {
        public static readonly PriviDorInteropEventSource Instance = new PriviDorInteropEventSource();

        private PriviDorInteropEventSource()
            : base(EventSourceSettings.EtwSelfDescribingEventFormat) { }

        /// <summary>
        /// The id passed to WriteEvent must match the 1 in this attribute.
        /// </summary>
        [Event(1, Level = EventLevel.Informational)]
        public void DebugInfo(string message)
        {
            // A null message is logged as empty rather than passed to WriteEvent.
            WriteEvent(1, message ?? string.Empty);
        }
    }

    public sealed class Logger
    {
        private static readonly Lazy<Logger> _instance = new(() => new Logger());
        private readonly PriviDorInteropEventSource _eventSource;

        public static Logger Instance => _instance.Value;

        private Logger()
        {
            _eventSource = PriviDorInteropEventSource.Instance;
        }

        public void DebugInfo(string message)
        {
            Console.WriteLine(message);
            _eventSource.DebugInfo(message);
        }

        /// <summary>
        /// string.Format throws FormatException when the format refers to more arguments than are
        /// given.
        /// </summary>
        public void DebugInfo(string format, params object[] args)
        {
            var message = string.Format(format, args);
            Console.WriteLine(message);
            _eventSource.DebugInfo(message);
        }
    }
}
