using System;
using System.ComponentModel.Composition;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// MEF component that uses a queue to dispatch device construction tasks to a separate thread.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class DeviceUpdateAndConstructionQueue
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("TempestDante.IODevice.Construction.DeviceUpdateAndConstructionQueue");
        /// <summary>
        /// All enqueued actions run in order on this single worker thread, so construction tasks
        /// never overlap each other.
        /// </summary>
        private readonly PcQueue queue = new PcQueue("TempestDante.IODevice.Construction.DeviceUpdateAndConstructionQueue", Trace, ThreadPriority.Normal);

        [ImportingConstructor]
        private DeviceUpdateAndConstructionQueue()
        {
        }

        /// <summary>
        /// Registers the action to be performed by the worker thread of the DeviceUpdateAndConstructionQueue.
        /// </summary>
        /// <param name="action">The action to be performed.</param>
        public void Enqueue(Action action)
        {
            queue.EnqueueTask(action);
        }
    }
}
