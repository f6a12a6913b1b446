using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    /// Static class to provide a creator for a InitEventSignal and InitEventWait pair.
    /// </summary>
    public static class InitEventSignalWait
    {
        /// <summary>
        /// Construct a pair of IPerformsInit objects - a signaller and a waiter.
        /// These objects will work together to synchronise the point in the
        /// initialisation sequence at which they are located.
        /// </summary>
        /// <param name="initTrace">SeverityTraceSource to use for logging.</param>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="initEventSignal">Signal object.</param>
        /// <param name="initEventWait">Wait object.</param>
        public static void CreateSignalAndWaitPair
        (
            [NotNull] SeverityTraceSource initTrace,
            [NotNull] string eventName,
            [NotNull] out InitEventSignal initEventSignal,
            [NotNull] out InitEventWait initEventWait
        )
        {
            // The event starts unsignalled, so the waiter blocks until the signaller has run. Both
            // objects share this one instance, and it is never disposed here.
            var autoResetEvent = new AutoResetEvent(false);
            // The constructors are internal, so this method is the only way for outside code to
            // get a matched pair sharing one event.
            initEventSignal = new InitEventSignal(initTrace, eventName, autoResetEvent);
            initEventWait = new InitEventWait(initTrace, eventName, autoResetEvent);
        }
    }
}
