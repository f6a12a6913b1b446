using System;
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.Severity
{
    /// <summary>
    /// The trace source of the whole program. On construction it registers itself with the
    /// <see cref="SeveritySetter"/>, which gives it its listeners (the early in-memory listener,
    /// then the console listener whose output also goes to the log file) and lets its level be
    /// changed with the TRACE commands.
    /// </summary>
    public class SeverityTraceSource : TraceSource
    {
        /// <summary>
        /// The level a trace source gets when none is given: warnings and errors.
        /// </summary>
        private const SourceLevels DefaultLevel = SourceLevels.Warning;

        /// <summary>
        /// Event ids that callers pass with their events.
        /// </summary>
        public enum TraceEventsToTrap
        {
            General
        }

        /// <summary>
        /// Trace source for code that has none of its own.
        /// </summary>
        private static readonly Lazy<SeverityTraceSource> defaultTrace =
            new Lazy<SeverityTraceSource>(() => new SeverityTraceSource("Default"));

        public SeverityTraceSource(string name)
            : this(name, DefaultLevel, true, false)
        {
        }

        public SeverityTraceSource(string name, SourceLevels defaultLevel)
            : this(name, defaultLevel, true, false)
        {
        }

        /// <param name="name">Name of the trace source.</param>
        /// <param name="register">Whether to register with the <see cref="SeveritySetter"/>.</param>
        public SeverityTraceSource(string name, bool register)
            : this(name, DefaultLevel, register, false)
        {
        }

        /// <param name="name">Name of the trace source.</param>
        /// <param name="defaultLevel">Level of the trace source until it is set by a TRACE command.</param>
        /// <param name="register">Whether to register with the <see cref="SeveritySetter"/>.</param>
        /// <param name="notToConsoleOnDevsSystems">
        /// Marks a source whose events are not meant for the console on development systems.
        /// </param>
        public SeverityTraceSource(string name, SourceLevels defaultLevel, bool register, bool notToConsoleOnDevsSystems = false)
            : base(name, defaultLevel)
        {
            NotToConsoleOnDevsSystems = notToConsoleOnDevsSystems;
            if (register)
            {
                Singleton<SeveritySetter>.Instance.Add(this);
            }
        }

        /// <summary>
        /// True for a source whose events are not meant for the console on development systems.
        /// </summary>
        public bool NotToConsoleOnDevsSystems { get; private set; }

        /// <summary>
        /// A trace source named after the type that traces through it.
        /// </summary>
        /// <param name="register">Whether to register with the <see cref="SeveritySetter"/>.</param>
        public static SeverityTraceSource RebuildNode<T>(bool register)
        {
            return new SeverityTraceSource(typeof(T).Name, register);
        }

        /// <summary>
        /// The trace source for code that has none of its own.
        /// </summary>
        public static SeverityTraceSource GetDefaultTrace()
        {
            return defaultTrace.Value;
        }

        /// <summary>
        /// Writes an information event. TraceSource's own TraceInformation only calls TraceEvent, a
        /// call that is left out of a System.dll built without TRACE (Mono's), where it then traces
        /// nothing.
        /// </summary>
        [Conditional("TRACE")]
        public new void TraceInformation(string message)
        {
            TraceEvent(TraceEventType.Information, 0, message);
        }

        [Conditional("TRACE")]
        public new void TraceInformation(string format, params object[] args)
        {
            TraceEvent(TraceEventType.Information, 0, format, args);
        }

        public void TraceError(string message)
        {
            TraceEvent(TraceEventType.Error, 0, message);
        }

        public void TraceError(string format, params object[] args)
        {
            TraceEvent(TraceEventType.Error, 0, format, args);
        }

        public void TraceWarning(string message)
        {
            TraceEvent(TraceEventType.Warning, 0, message);
        }

        public void TraceWarning(string format, params object[] args)
        {
            TraceEvent(TraceEventType.Warning, 0, format, args);
        }

        public void TraceVerbose(string message)
        {
            TraceEvent(TraceEventType.Verbose, 0, message);
        }

        public void TraceVerbose(string format, params object[] args)
        {
            TraceEvent(TraceEventType.Verbose, 0, format, args);
        }

        /// <summary>
        /// Short forms of TraceInformation, TraceWarning, TraceError and TraceVerbose.
        /// </summary>
        public void Information(string message) => TraceEvent(TraceEventType.Information, 0, message);

        public void Information(string format, params object[] args) => TraceEvent(TraceEventType.Information, 0, format, args);

        public void Warning(string message) => TraceEvent(TraceEventType.Warning, 0, message);

        public void Warning(string format, params object[] args) => TraceEvent(TraceEventType.Warning, 0, format, args);

        public void Error(string message) => TraceEvent(TraceEventType.Error, 0, message);

        public void Error(string format, params object[] args) => TraceEvent(TraceEventType.Error, 0, format, args);

        public void Verbose(string message) => TraceEvent(TraceEventType.Verbose, 0, message);

        public void Verbose(string format, params object[] args) => TraceEvent(TraceEventType.Verbose, 0, format, args);

        /// <summary>
        /// Writes an event with id 0.
        /// </summary>
        [Conditional("TRACE")]
        public void TraceEvent(TraceEventType eventType, string message)
        {
            TraceEvent(eventType, 0, message);
        }

        [Conditional("TRACE")]
        public void TraceEvent(TraceEventType eventType, string format, params object[] args)
        {
            TraceEvent(eventType, 0, format, args);
        }

        /// <summary>
        /// Writes the event to the listeners whatever the level of this source.
        /// </summary>
        public void TraceEventAlways(TraceEventType eventType, int id, string message)
        {
            TraceEventAlways(eventType, id, message, null);
        }

        /// <summary>
        /// Writes the event to the listeners whatever the level of this source.
        /// </summary>
        public void TraceEventAlways(TraceEventType eventType, int id, string format, params object[] args)
        {
            TraceEventCache eventCache = new TraceEventCache();
            for (int i = 0; i < Listeners.Count; i++)
            {
                TraceListener listener = Listeners[i];
                lock (listener)
                {
                    if (args == null)
                    {
                        listener.TraceEvent(eventCache, Name, eventType, id, format);
                    }
                    else
                    {
                        listener.TraceEvent(eventCache, Name, eventType, id, format, args);
                    }
                    if (Trace.AutoFlush)
                    {
                        listener.Flush();
                    }
                }
            }
        }

        /// <summary>
        /// Marks the start of the traced program in the log.
        /// </summary>
        public void Begin()
        {
            TraceEventAlways(TraceEventType.Start, 0, "Begin");
        }

        /// <summary>
        /// Marks the start of the traced program in the log, with a description of the system it
        /// runs on.
        /// </summary>
        public void Begin(string systemInformation)
        {
            TraceEventAlways(TraceEventType.Start, 0, "Begin {0}", systemInformation);
        }

        /// <summary>
        /// Marks the end of the traced program in the log.
        /// </summary>
        public void End()
        {
            TraceEventAlways(TraceEventType.Stop, 0, "End");
        }

        /// <summary>
        /// Logs that the program's start-up has completed and how long it took.
        /// </summary>
        /// <param name="startTime">When the start-up began.</param>
        public void StatupComplete(DateTime startTime)
        {
            TraceEventAlways(TraceEventType.Information, 0, "Startup complete in {0:0.000} s",
                (DateTime.Now - startTime).TotalSeconds);
        }
    }
}
