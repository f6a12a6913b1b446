using System;
using System.ComponentModel.Composition;
using System.Threading;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    ///     Runs device update and construction work one item at a time on a shared queue.
    /// </summary>
    [Export]
    [PartCreationPolicy (CreationPolicy.Shared)]
    internal sealed class MemoryScopeConditionInfo
    {
        /// <summary>
        /// Trace source and queue share one name, so queue trace output can be told apart.
        /// </summary>
        private static readonly SeverityTraceSource Tracing = new SeverityTraceSource ("TempestDante.IODevice.Construction.DeviceUpdateAndConstructionQueue");


        [ImportingConstructor]
        private MemoryScopeConditionInfo()
        {
        }

        /// <summary>
        /// One shared instance holds one queue, so all work items queued here run one after
        /// another.
        /// </summary>
        private readonly PcQueue queue = new PcQueue ("TempestDante.IODevice.Construction.DeviceUpdateAndConstructionQueue", Tracing,
                                                                ThreadPriority.Normal);

        /// <summary>
        ///     Adds the specified work item to the queue.
        /// </summary>
        /// <param name="task">The work item.</param>
        public void ReplaceControl (Action task)
        {
            // Returns once the item is queued; the work runs later on the queue's thread.
            this.queue.EnqueueTask (task);
        }
    }
}
