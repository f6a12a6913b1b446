using System.Text;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    /// IPerformsInit which synchronises two threads by signalling an event.
    /// </summary>
    public class InitEventSignal : IPerformsInit
    {
        [NotNull] private readonly SeverityTraceSource initTrace;
        [NotNull] private readonly string name;
        [NotNull] private readonly AutoResetEvent autoResetEvent;

        internal InitEventSignal
        (
            [NotNull] SeverityTraceSource initTrace,
            [NotNull] string eventName,
            [NotNull] AutoResetEvent autoResetEvent
        )
        {
            this.initTrace = initTrace;
            // The prefix keeps the signaller's name distinct from the waiter's, which is built
            // from the same event name; FindByName can therefore tell the two apart.
            name = "InitEventSignal: " + eventName;
            this.autoResetEvent = autoResetEvent;
        }

        [NotNull]
        private SeverityTraceSource InitTrace
        {
            get { return initTrace; }
        }

        [NotNull]
        private AutoResetEvent AutoResetEvent
        {
            get { return autoResetEvent; }
        }

        /// <summary>
        /// Gets the name of this event.
        /// </summary>
        [NotNull]
        public string Name
        {
            get { return name; }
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
            // Set never blocks, so the signalling thread carries straight on. If no waiter is
            // blocked yet, the event stays signalled until one arrives.
            InitTrace.TraceInformation(Name + ": signalling");
            AutoResetEvent.Set();
        }

        /// <summary>
        /// Method to write a string representation of this object into the provided StringBuilder.
        /// </summary>
        /// <param name="stringBuilder">StringBuilder into which to write the string representation.</param>
        /// <param name="prefix">Prefix to use.</param>
        public void Print(StringBuilder stringBuilder, string prefix = "")
        {
            // Prints only the prefixed name, so the signalling point shows up in the printed
            // sequence.
            stringBuilder.Append(prefix).AppendLine(Name);
        }
    }
}
