namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.Threading;

    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// A queue on which device driver construction and update work is run on a single thread.
    /// </summary>
    internal sealed class DeviceUpdateAndConstructionQueue
    {
        #region Fields

        /// <summary>
        /// One producer-consumer queue behind a singleton, so all construction and update tasks run
        /// one at a time in enqueue order.
        /// </summary>
        private readonly PcQueue pcQueue = new PcQueue("TempestDante.IODevice.Construction.DeviceUpdateAndConstructionQueue", TraceSource, ThreadPriority.Normal);
        #endregion Fields

        #region Static Fields

        /// <summary>
        /// Lazy creation keeps instantiation thread-safe and defers starting the queue until the
        /// first task is enqueued.
        /// </summary>
        private static readonly Lazy<DeviceUpdateAndConstructionQueue> LazyInstance =
            new Lazy<DeviceUpdateAndConstructionQueue>(() => new DeviceUpdateAndConstructionQueue());

        /// <summary>
        /// This static field is declared after the instance field that reads it; that is safe only
        /// because the lazy factory runs after all static initializers have completed.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("TempestDante.IODevice.Construction.DeviceUpdateAndConstructionQueue");
        #endregion Static Fields

        #region Constructors and Destructors

        private DeviceUpdateAndConstructionQueue()
        {
        }
        #endregion Constructors and Destructors

        #region Static Properties

        /// <summary>
        /// Gets the singleton instance of the <see cref="DeviceUpdateAndConstructionQueue"/>.
        /// </summary>
        /// <value>
        /// The singleton instance of the <see cref="DeviceUpdateAndConstructionQueue"/>.
        /// </value>
        public static DeviceUpdateAndConstructionQueue Instance
        {
            get
            {
                return LazyInstance.Value;
            }
        }
        #endregion Static Properties

        #region Public Methods and Operators

        /// <summary>
        /// Returns as soon as the task is queued; the task runs later on the queue's worker thread.
        /// </summary>
        public void EnqueueTask(Action task)
        {
            this.pcQueue.EnqueueTask(task);
        }

        #endregion Public Methods and Operators
    }
}
