/*
 * Holds two trace sources passed in at construction and exposes them as read-only properties.
 */
using System.Diagnostics;

namespace PRIRORA.DanteDotNet
{
    /// <summary>
    /// provides access to the
    /// regular and system events trace sources
    /// </summary>
    public sealed class TraceSourcesProvider
    {
        /// <summary>
        /// Both fields are set once in the constructor and never reassigned. The constructor does
        /// not check for null, so a property may return null.
        /// </summary>
        private readonly TraceSource regularTraceSource;
        private readonly TraceSource systemEventsTraceSource;

        public TraceSourcesProvider(
            TraceSource regularTraceSource,
            TraceSource systemEventsTraceSource)
        {
            this.regularTraceSource = regularTraceSource;
            this.systemEventsTraceSource = systemEventsTraceSource;
        }

        public TraceSource RegularTraceSource => regularTraceSource;

        public TraceSource SystemEventsTraceSource => systemEventsTraceSource;
    }
}
