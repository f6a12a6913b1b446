using System;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    ///     A thread-safe and thread-apartment-safe queue of actions related to driver management.
    /// </summary>
    /// <remarks>
    ///     This class must be a singleton, since its serial operation assures that queued
    ///     actions don't interact.
    /// </remarks>
    public sealed class DriverOperationQueue
    {
        /// <summary>
        /// A single action queue behind the singleton runs queued actions one at a time, which is
        /// why the queue must not be instantiated twice.
        /// </summary>
        private readonly PcActionQueue m_pcActionQueue = new PcActionQueue("TempestDante.IODevice.Construction.DriverOperationQueue",
            ms_traceSource, System.Threading.ThreadPriority.Normal);

        private DriverOperationQueue()
        {
        }

        /// <summary>
        /// Lazy initialization creates the singleton once, on first access, and its default mode is
        /// thread-safe.
        /// </summary>
        private static readonly Lazy<DriverOperationQueue> ms_lazyInstance =
            new Lazy<DriverOperationQueue>(() => new DriverOperationQueue());

        private static readonly SeverityTraceSource ms_traceSource =
            new SeverityTraceSource("TempestDante.IODevice.Construction.DriverOperationQueue");

        /// <summary>
        ///     Gets the singleton instance of DriverOperationQueue.
        /// </summary>
        /// <remarks>
        ///     This member is thread-apartment-safe.
        /// </remarks>
        public static DriverOperationQueue Instance
        {
            get { return DriverOperationQueue.ms_lazyInstance.Value; }
        }

        #region Public Enqueue Methods

        /// <summary>
        ///     Enqueues an integration function.
        /// </summary>
        /// <param name="action">
        ///     Provides the function.
        /// </param>
        /// <remarks>
        ///     This member is thread-apartment-safe.
        /// </remarks>
        public void EnqueueAction(Action action)
        {
            // A null action is asserted but still passed on to the queue.
            PriroraAssert.Assert(action != null, "action is null");
            m_pcActionQueue.EnqueueTask(action);
        }

        #endregion
    }
}
