using System.Text;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    /// IPerformsInit which synchronises two threads by waiting for an event.
    /// </summary>
    public class InitEventWait : IPerformsInit
    {
        [NotNull] private readonly SeverityTraceSource initTrace;
        [NotNull] private readonly string name;
        [NotNull] private readonly AutoResetEvent autoResetEvent;

        internal InitEventWait(
            [NotNull] SeverityTraceSource initTrace,
            [NotNull] string eventName,
            [NotNull] AutoResetEvent autoResetEvent
        )
        {
            this.initTrace = initTrace;
            // The "InitEventWait: " prefix keeps this name distinct from the paired signal's name
            // for lookups and printing.
            name = "InitEventWait: " + eventName;
            this.autoResetEvent = autoResetEvent;
        }

        [NotNull]
        private SeverityTraceSource InitTrace
        {
            get { return initTrace; }
        }

        /// <summary>
        /// Gets the name of this event.
        /// </summary>
        [NotNull]
        public string Name
        {
            get { return name; }
        }

        [NotNull]
        private AutoResetEvent AutoResetEvent
        {
            get { return autoResetEvent; }
        }

        /// <summary>
        /// Method to perform initialisation.
        /// </summary>
        /// <param name="parameters">User parameters.</param>
        public void PerformInit
        (
            [NotNull] InitParameters parameters
        )
        {
            InitTrace.TraceInformation(Name + ": waiting");
            // This blocks with no timeout. If the paired signal is never reached, for example
            // because its section failed first, initialisation hangs here.
            AutoResetEvent.WaitOne();
            InitTrace.TraceInformation(Name + ": continuing");
            // WaitOne on an AutoResetEvent already resets it on release, so this Reset normally
            // has no further effect. A Set that lands in between is cleared.
            AutoResetEvent.Reset();
        }

        /// <summary>
        /// Method to write a string representation of this object into the provided StringBuilder.
        /// </summary>
        /// <param name="stringBuilder">StringBuilder into which to write the string representation.</param>
        /// <param name="prefix">Prefix to use.</param>
        public void Print(StringBuilder stringBuilder, string prefix = "")
        {
            stringBuilder.Append(prefix).AppendLine(Name);
        }
    }
}
