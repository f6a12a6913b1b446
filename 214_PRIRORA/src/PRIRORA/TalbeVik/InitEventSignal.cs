/*
 * An init step that, when reached, sets an auto-reset event it shares with a matching
 * InitEventWait, releasing that wait step, which may be blocked on another init thread. Its name
 * is the event name prefixed with "InitEventSignal: ", and CreateSignalAndWaitPair builds it
 * together with its waiter.
 */
using System.Threading;
using PRIRORA.Severity;

namespace PRIRORA.TalbeVik
{
    public class InitEventSignal : IPerformsInit
    {
        private readonly SeverityTraceSource initTrace;

        private readonly AutoResetEvent autoResetEvent;

        private readonly string name;

        internal InitEventSignal(SeverityTraceSource initTrace, string eventName, AutoResetEvent autoResetEvent)
        {
            this.initTrace = initTrace;
            this.name = "InitEventSignal: " + eventName;
            this.autoResetEvent = autoResetEvent;
        }

        private SeverityTraceSource InitTrace
        {
            get
            {
                return initTrace;
            }
        }

        private AutoResetEvent AutoResetEvent
        {
            get
            {
                return autoResetEvent;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public void PerformInit(InitParameters parameters)
        {
            InitTrace.TraceInformation(Name + ": signalling");

            // If no waiter is blocked yet, the event stays set and a later WaitOne returns at
            // once; setting it twice before a wait still releases only one wait.
            AutoResetEvent.Set();
        }

        public void Print(System.Text.StringBuilder stringBuilder, string prefix = "")
        {
            stringBuilder.Append(prefix).AppendLine(Name);
        }
    }
}
