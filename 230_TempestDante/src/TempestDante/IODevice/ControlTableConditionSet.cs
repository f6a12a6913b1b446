/*
 * Gates the building of Dante device drivers for domain hosts on a readiness flag, which turns
 * true once a non-null ConMon client is delivered through ClosePage and false when null is
 * delivered. While ready, BuildDeviceDriverFromDomainSchema only queues the work on the shared
 * DeviceUpdateAndConstructionQueue. The queued task skips hosts that already have a hosted device
 * and otherwise hands the host's settings to the imported settings builder. Readiness changes are
 * announced through IsReadyChanged, whose handler list is updated without locks.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    using PRIRORA;
    using PRIRORA.DanteDotNet.ConMon;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Snapshotting;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// A <see cref="IBuildsDeviceDriversFromDomainSchema"/> that produces Fenrovo Dante device
    /// drivers applicable to the provided domain.
    /// </summary>
    [Export(typeof(IBuildsDeviceDriversFromDomainSchema))]
    [Export(typeof(ReferenceFactoryConditionSet))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ControlTableConditionSet : IBuildsDeviceDriversFromDomainSchema, ReferenceFactoryConditionSet
    {
        #region Constants

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("TempestDante.IODevice.Construction.DomainSchemaDeviceDriversBuilder", SourceLevels.Information);
        #endregion Constants

        #region Fields

        private readonly IBuildsDeviceDriversFromSettings settingsBuilder;

        private bool isReady;

        private EventHandler isReadyChanged;

        #endregion Fields

        #region Constructors and Destructors

        #region Properties

        public bool IsReady
        {
            get
            {
                return this.isReady;
            }

            // The event is raised only on an actual change, so two non-null clients delivered in a
            // row raise IsReadyChanged once, not twice.
            private set
            {
                if (this.isReady == value)
                {
                    return;
                }

                this.isReady = value;
                this.HandleIsReadyChanged();
            }
        }
        #endregion

        #region ReferenceFactoryConditionSet implementations

        void ReferenceFactoryConditionSet.ClosePage(Client conMonClient)
        {
            this.IsReady = conMonClient != null;
        }

        #endregion

        [ImportingConstructor]
        private ControlTableConditionSet(IBuildsDeviceDriversFromSettings settingsBuilder)
        {
            this.settingsBuilder = settingsBuilder;
        }
        #endregion

        #region Events
        /// <summary>
        /// Each accessor is a compare-and-swap loop. It builds the new delegate from the value it
        /// last read and stores it only if the field still holds that value. If another thread
        /// changed the field in between, CompareExchange returns the newer delegate and the loop
        /// retries with it, so no concurrent subscription or removal is lost.
        /// </summary>
        public event EventHandler IsReadyChanged
        {
            add
            {
                var handler = this.isReadyChanged;
                EventHandler assumedHandler;
                do
                {
                    assumedHandler = handler;
                    var desiredHandler = (EventHandler)Delegate.Combine(assumedHandler, value);
                    handler = Interlocked.CompareExchange(ref this.isReadyChanged, desiredHandler, assumedHandler);
                }
                while (handler != assumedHandler);
            }

            remove
            {
                var handler = this.isReadyChanged;
                EventHandler assumedHandler;
                do
                {
                    assumedHandler = handler;
                    var desiredHandler = (EventHandler)Delegate.Remove(assumedHandler, value);
                    handler = Interlocked.CompareExchange(ref this.isReadyChanged, desiredHandler, assumedHandler);
                }
                while (handler != assumedHandler);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns false without queuing anything while not ready. A true result only means the
        /// work was queued: the build runs later on the queue, and a failure there is reported only
        /// through the trace source.
        /// </summary>
        public bool BuildDeviceDriverFromDomainSchema(Host hostDomain)
        {
            if (!this.IsReady)
            {
                return false;
            }

            DeviceUpdateAndConstructionQueue.Instance.EnqueueTask(
                () =>
                {
                    // If the device host already contains a device instance for the device, no further work is required
                    if (DevicesHost.Instance.HostedDevices.FirstOrDefault(device => device.NetHost == hostDomain) != null)
                    {
                        return;
                    }

                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Building IO device driver for host {0}.", hostDomain);
                    // A null result from the settings builder is the only failure signal; it is
                    // logged and the host is not retried here.
                    if (this.settingsBuilder.BuildDeviceDriverFromSettings(hostDomain.GetSettings()) == null)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to build an IO device driver for host {0}.", hostDomain);
                    }
                });

            return true;
        }

        private void HandleIsReadyChanged()
        {
            // The null-conditional reads the field once, so a handler list emptied by a concurrent
            // remove cannot cause a null invocation.
            this.isReadyChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
