/*
 * Builds a matched signal step and wait step that share one auto-reset event starting unset, so
 * the wait step blocks until the signal step has run.
 */
using System.Threading;
using PRIRORA.Severity;

namespace PRIRORA.TalbeVik
{
    public static class InitEventSignalWait
    {
        public static void CreateSignalAndWaitPair(SeverityTraceSource initTrace, string eventName, out InitEventSignal initEventSignal, out InitEventWait initEventWait)
        {
            AutoResetEvent autoResetEvent = new AutoResetEvent(false);

            initEventSignal = new InitEventSignal(initTrace, eventName, autoResetEvent);
            initEventWait = new InitEventWait(initTrace, eventName, autoResetEvent);
        }
    }
}
