/*
 * Process-wide singleton that wraps one PcQueue, through which callers such as
 * DomainSchemaDeviceDriversBuilder hand off device work as actions. Instance is created lazily on
 * first access.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.Threading;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    internal sealed class DeviceUpdateAndConstructionQueue
    {
        #region Static Fields

        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe execution and publication, so concurrent first
        /// reads of Instance still create exactly one queue.
        /// </summary>
        private static readonly Lazy<DeviceUpdateAndConstructionQueue> instance =
            new Lazy<DeviceUpdateAndConstructionQueue>(
                () => new DeviceUpdateAndConstructionQueue());

        private static readonly SeverityTraceSource Tracer =
            new SeverityTraceSource(
                "TempestDante.IODevice.Construction.DeviceUpdateAndConstructionQueue");

        #endregion

        #region Fields

        private readonly PcQueue queue = new PcQueue("TempestDante.IODevice.Construction.DeviceUpdateAndConstructionQueue",
            Tracer, ThreadPriority.Normal);

        #endregion

        private DeviceUpdateAndConstructionQueue()
        {
        }

        public static DeviceUpdateAndConstructionQueue Instance
        {
            get { return instance.Value; }
        }

        /// <summary>
        /// This method only passes the task to PcQueue, which decides when the task runs and on
        /// which thread.
        /// </summary>
        public void Enqueue(Action task)
        {
            queue.EnqueueTask(task);
        }
    }
}
