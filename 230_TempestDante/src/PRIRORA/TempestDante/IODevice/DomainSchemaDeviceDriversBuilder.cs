/*
 * Builds IO device drivers for network hosts from their domain settings. The build work runs on
 * the shared DeviceUpdateAndConstructionQueue worker. The builder becomes ready when DisposeIcon
 * receives a non-null ConMon client and stops being ready when it receives null. IsReadyChanged is
 * raised only when that state actually flips. BuildDeviceDriverFromDomainSchema returns false
 * while not ready. Otherwise it queues the work and returns true at once, so true means queued,
 * not built. On the worker, a host that already has a hosted driver is skipped. Other hosts are
 * built with settingsBuilder, and a null result is only traced. Event subscription uses a
 * lock-free compare-and-swap loop.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Snapshotting;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Builds IO device drivers for network hosts from their domain schema settings.
    /// </summary>
    [Export(typeof(ViewAttributeMemoryResolver))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IBuildsDeviceDriversFromDomainSchema))]
    internal sealed class DomainSchemaDeviceDriversBuilder : DeviceDriversBuilderBase, IBuildsDeviceDriversFromDomainSchema, ViewAttributeMemoryResolver
    {
        private readonly IBuildsDeviceDriversFromSettings settingsBuilder;
        private readonly DeviceUpdateAndConstructionQueue constructionQueue;
        private bool isReady;
        /// <summary>
        /// This is the backing delegate for the custom IsReadyChanged accessors.
        /// </summary>
        private EventHandler isReadyChanged;
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("TempestDante.IODevice.Construction.DomainSchemaDeviceDriversBuilder", System.Diagnostics.SourceLevels.Information);

        [ImportingConstructor]
        private DomainSchemaDeviceDriversBuilder(IBuildsDeviceDriversFromSettings settingsBuilder, DeviceUpdateAndConstructionQueue constructionQueue)
        {
            this.settingsBuilder = settingsBuilder;
            this.constructionQueue = constructionQueue;
        }

        public bool IsReady
        {
            get
            {
                return isReady;
            }

            private set
            {
                // Setting the same value is a no-op, so repeated calls with the same client state
                // raise no event.
                if (isReady == value)
                {
                    return;
                }
                isReady = value;
                OnIsReadyChanged();
            }
        }

        void ViewAttributeMemoryResolver.DisposeIcon(DanteDotNet.ConMon.Client client)
        {
            // For example, the first non-null client sets true and raises the event once. A second
            // non-null client changes nothing. A null client sets false and raises it again. The
            // handlers run on the thread that calls this method.
            IsReady = client != null;
        }

        /// <summary>
        /// Queues the building of a device driver for the provided host, unless a driver for that host is already hosted.
        /// </summary>
        /// <param name="hostDomain">The host domain object whose settings are used to build the device driver.</param>
        /// <returns>True if the builder is ready and the build was queued; otherwise false.</returns>
        public bool BuildDeviceDriverFromDomainSchema(Host hostDomain)
        {
            if (!IsReady)
            {
                return false;
            }

            // The lambda captures hostDomain and runs later on the queue's worker thread, after
            // this method has returned.
            constructionQueue.Enqueue
                (
                    () =>
                    {
                        Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Building IO device driver for host {0}.", hostDomain);
                        // The duplicate check runs on the worker when the task executes, not when
                        // it is queued. A second queued build for the same host is skipped only if
                        // an earlier one has hosted its driver by then.
                        if (DevicesHost.HostedDevices.FirstOrDefault(device => device.NetHost == hostDomain) != null)
                        {
                            return;
                        }
                        // The host's settings are read when the task runs, not when it was queued.
                        var deviceDriver = settingsBuilder.BuildDeviceDriverFromSettings(hostDomain.GetSettings());
                        if (deviceDriver == null)
                        {
                            Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to build an IO device driver for host {0}.", hostDomain);
                        }
                    }
                );

            // True is returned even if the queued build later fails, since that failure is only
            // traced.
            return true;
        }

        public event EventHandler IsReadyChanged
        {
            add
            {
                EventHandler current = isReadyChanged;
                EventHandler original;
                // The loop retries when another thread changes the field between the read and
                // CompareExchange, so concurrent subscriptions are not lost.
                do
                {
                    original = current;
                    var combined = (EventHandler)Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref isReadyChanged, combined, original);
                } while (current != original);
            }
            remove
            {
                EventHandler current = isReadyChanged;
                EventHandler original;
                do
                {
                    original = current;
                    // Removing a handler that is not subscribed leaves the delegate unchanged, and
                    // the exchange still succeeds.
                    var remaining = (EventHandler)Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref isReadyChanged, remaining, original);
                } while (current != original);
            }
        }

        private void OnIsReadyChanged()
        {
            // The local copy ensures that a concurrent unsubscribe setting the field to null
            // cannot cause a null invocation after the check.
            var handler = isReadyChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
