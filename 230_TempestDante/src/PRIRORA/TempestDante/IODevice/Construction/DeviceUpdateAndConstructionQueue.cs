using System;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    /// Implements a single-threaded task queue on which device update and
    /// construction tasks are run on a background thread.
    /// </summary>
    internal sealed class DeviceUpdateAndConstructionQueue
    {
        #region Private Member Functions

        /// <summary>
        /// Private, so the Lazy instance is the only queue; every task shares one background thread
        /// and runs in submission order.
        /// </summary>
        private DeviceUpdateAndConstructionQueue()
        {
            queue =
                new PcQueue(
                    "TempestDante.IODevice.Construction.DeviceUpdateAndConstructionQueue",
                    traceSource, ThreadPriority.Normal);
        }

        #endregion Private Member Functions

        #region Public Static Properties

        /// <summary>
        /// Gets the shared instance.
        /// </summary>
        public static DeviceUpdateAndConstructionQueue Instance
        {
            get { return instance.Value; }
        }

        #endregion Public Static Properties

        #region Public Instance Methods

        /// <summary>
        /// Causes a task passed using a delegate to be invoked on a background thread.
        /// </summary>
        /// <param name="task">Delegate that implements the task to invoke.</param>
        public void EnqueueTask(Action task)
        {
            queue.EnqueueTask(task);
        }

        #endregion Public Instance Methods

        #region Private Static Fields

        /// <summary>
        /// Lazy creates the queue and its thread on first access, thread-safely.
        /// </summary>
        private static readonly Lazy<DeviceUpdateAndConstructionQueue> instance =
            new Lazy<DeviceUpdateAndConstructionQueue>(() => new DeviceUpdateAndConstructionQueue());

        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource(
                "TempestDante.IODevice.Construction.DeviceUpdateAndConstructionQueue");

        #endregion Private Static Fields

        #region Private Instance Fields

        private readonly PcQueue queue;

        #endregion Private Instance Fields
    }

    //      *    *    *    *    *    *    *    *    *    *    *    *    *    *    *    *    *
}
