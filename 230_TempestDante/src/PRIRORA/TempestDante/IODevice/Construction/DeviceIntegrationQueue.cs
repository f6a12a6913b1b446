using System;
using System.Threading;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>Provides a single-threaded task queue on which device integration and destruction occur.</summary>
    public sealed class DeviceIntegrationQueue
    {
        /// <summary>Singleton instance of the container.</summary>
        public static DeviceIntegrationQueue Instance => instance.Value;

        /// <summary>Dispatches an action to be invoked by the task queue.</summary>
        /// <param name="action">The action to invoke.</param>
        public void EnqueueAction(Action action) => queue.EnqueueTask(action);

        #region Construction

        /// <summary>
        /// Private so that the lazy Instance is the only queue.
        /// </summary>
        private DeviceIntegrationQueue() {}

        #endregion Construction

        #region Data

        private const string QueueName = "TempestDante.IODevice.Construction.DeviceIntegrationQueue";

        /// <summary>
        /// Lazy creates the instance once, on first access, thread-safely by default.
        /// </summary>
        private static readonly Lazy<DeviceIntegrationQueue> instance = new Lazy<DeviceIntegrationQueue>(() => new DeviceIntegrationQueue());
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(QueueName);

        /// <summary>
        /// One PcQueue thread runs the actions, so integration and destruction tasks run one at a
        /// time in enqueue order.
        /// </summary>
        private readonly PcQueue queue = new PcQueue(
            name: QueueName, logSource: traceSource, threadPriority: ThreadPriority.Normal);

        #endregion Data
    }
}
