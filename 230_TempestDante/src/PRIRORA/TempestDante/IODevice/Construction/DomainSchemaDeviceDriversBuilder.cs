using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    ///     Builds device drivers from the settings held by host domains once a ConMon client
    ///     is available.
    /// </summary>
    /// <remarks>
    ///     This class and the code that it invokes are insensitive to thread apartment considerations.
    /// </remarks>
    [Export]
    [Export(typeof (DockingPaneSetDriveConverter))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class DomainSchemaDeviceDriversBuilder : DockingPaneSetDriveConverter
    {
        private readonly OfflineDeviceDriversBuilder m_builder;

        private static readonly SeverityTraceSource ms_traceSource =
            new SeverityTraceSource("TempestDante.IODevice.Construction.DomainSchemaDeviceDriversBuilder",
                SourceLevels.Information);

        /// <summary>
        ///     Initializes a new instance.
        /// </summary>
        /// <param name="builder">
        ///     Helper object that can build a driver sans environment.
        /// </param>
        [ImportingConstructor]
        private DomainSchemaDeviceDriversBuilder(OfflineDeviceDriversBuilder builder)
        {
            m_builder = builder;
        }

        /// <summary>
        /// This flag is set through the ConMon client callback and read by
        /// BuildDeviceDriverFromDomainSchema.
        /// </summary>
        private bool m_isReady;
        private EventHandler m_isReadyChanged;

        /// <summary>
        ///     Gets a value indicating whether the object is ready to generate drivers.
        /// </summary>
        /// <remarks>
        ///     This member is thread-apartment-safe.
        /// </remarks>
        public bool IsReady
        {
            get { return m_isReady; }
            private set
            {
                // The change event is raised only on a real transition, so repeatedly passing the
                // same client does not fire it again.
                if (m_isReady == value)
                    return;

                m_isReady = value;
                this.OnIsReadyChanged();
            }
        }

        void DockingPaneSetDriveConverter.ReplacePage(DanteDotNet.ConMon.Client conMonClient)
        {
            // Readiness simply follows whether a client is present; passing null withdraws it.
            this.IsReady = conMonClient != null;
        }

        /// <summary>
        ///     Queues the building of a single device driver from the settings of a host domain.
        /// </summary>
        /// <param name="hostDomain">
        ///     The domain of the device driver to be built.
        /// </param>
        /// <returns>
        ///     True if the build was queued; false if the object is not ready.
        /// </returns>
        public bool BuildDeviceDriverFromDomainSchema(Host hostDomain)
        {
            if (!this.IsReady)
            {
                return false;
            }

            // Building runs later on the serial driver queue, so true means only that the work was
            // queued, not that a driver was built.
            DriverOperationQueue.Instance.EnqueueAction(() =>
            {
                // The duplicate check runs on the queue, so two queued builds for the same host
                // are serialized and the second one finds the first driver. The check uses
                // reference identity on the host domain.
                DeviceDriverBase existingDriver =
                    DanteDevicesHost.Instance.HostedDevices.FirstOrDefault(d => ReferenceEquals(d.NetHost, hostDomain));

                if (existingDriver != null)
                {
                    return; // Skip a device for which we already have a driver.
                }

                ms_traceSource.TraceEvent(TraceEventType.Verbose, 0, "Building IO device driver for host {0}.",
                    hostDomain);

                DanteDeviceSettings settings = hostDomain.GetSettings();

                // A host without settings is skipped silently.
                if (settings == null)
                {
                    return;
                }

                DeviceDriverBase newDriver = this.m_builder.BuildDeviceDriverFromSettings(settings);

                if (newDriver == null)
                {
                    ms_traceSource.TraceEvent(TraceEventType.Error, 0,
                        "Failed to build an IO device driver for host {0}.", hostDomain);
                }
            });

            return true;
        }

        /// <summary>
        ///     An event that gets signaled when the object's readiness state changes.
        /// </summary>
        public event EventHandler IsReadyChanged
        {
            add
            {
                // A lock-free compare-and-swap loop retries until no other thread has changed the
                // delegate in between, so concurrent subscribes are never lost.
                EventHandler current = m_isReadyChanged;
                EventHandler previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref m_isReadyChanged,
                        (EventHandler) Delegate.Combine(previous, value), previous);
                } while (!ReferenceEquals(current, previous));
            }
            remove
            {
                EventHandler current = m_isReadyChanged;
                EventHandler previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref m_isReadyChanged,
                        (EventHandler) Delegate.Remove(previous, value), previous);
                } while (!ReferenceEquals(current, previous));
            }
        }

        private void OnIsReadyChanged()
        {
            // The field is read once before invoking, so a handler removed at the same moment
            // cannot cause a null dereference.
            m_isReadyChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
