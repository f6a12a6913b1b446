/*
 * An init step that blocks its thread until the paired InitEventSignal sets the shared auto-reset
 * event, tracing before and after the wait. Its name is the event name prefixed with
 * "InitEventWait: ".
 */
using System.Threading;
using PRIRORA.Severity;

namespace PRIRORA.TalbeVik
{
    public class InitEventWait : IPerformsInit
    {
        private readonly SeverityTraceSource initTrace;

        private readonly string name;

        private readonly AutoResetEvent autoResetEvent;

        internal InitEventWait(SeverityTraceSource initTrace, string eventName, AutoResetEvent autoResetEvent)
        {
            this.initTrace = initTrace;
            this.name = "InitEventWait: " + eventName;
            this.autoResetEvent = autoResetEvent;
        }

        private SeverityTraceSource InitTrace
        {
            get
            {
                return initTrace;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        private AutoResetEvent AutoResetEvent
        {
            get
            {
                return autoResetEvent;
            }
        }

        public void PerformInit(InitParameters parameters)
        {
            InitTrace.TraceInformation(Name + ": waiting");

            // The wait has no timeout, so if the signal step never runs, this thread and the rest
            // of its section never continue.
            AutoResetEvent.WaitOne();

            InitTrace.TraceInformation(Name + ": continuing");

            // Clears any further Set that arrived after the wait returned, leaving the event unset
            // afterwards.
            AutoResetEvent.Reset();
        }

        public void Print(System.Text.StringBuilder stringBuilder, string prefix = "")
        {
            stringBuilder.Append(prefix).AppendLine(Name);
        }
    }
}
