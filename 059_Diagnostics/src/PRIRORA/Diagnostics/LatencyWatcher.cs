using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Watches a ThreadTest's latency events: counts the late runs of each thread priority, keeps
    /// the worst latency seen and traces both with every late run.
    /// </summary>
    public class LatencyWatcher
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("LatencyWatcher");

        private readonly object sync = new object();
        private readonly Dictionary<ThreadPriority, int> lateRuns = new Dictionary<ThreadPriority, int>();
        private readonly Dictionary<ThreadPriority, float> worstLatency = new Dictionary<ThreadPriority, float>();

        public LatencyWatcher(ThreadTest threadTest)
        {
            threadTest.ThreadTestLatencyEvent += OnLatency;
        }

        private void OnLatency(object sender, ThreadTestLatencyEventArgs e)
        {
            int count;
            float worst;
            lock (sync)
            {
                lateRuns.TryGetValue(e.Priority, out count);
                lateRuns[e.Priority] = ++count;
                worstLatency.TryGetValue(e.Priority, out worst);
                if (e.Latency > worst)
                {
                    worst = e.Latency;
                    worstLatency[e.Priority] = worst;
                }
            }
            Trace.TraceEvent(TraceEventType.Warning, 0, "{0} priority thread late {1} times, worst {2}ms, now {3}ms",
                e.Priority, count, worst, e.Latency);
        }
    }
}
