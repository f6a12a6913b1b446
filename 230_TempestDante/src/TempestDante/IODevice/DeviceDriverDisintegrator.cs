/*
 * Releases the external registrations of a Dante device driver. Disintegrate creates a one-shot
 * Disintegration holding the driver and the shared ResourceListViewOptions, runs it and disposes
 * it. Run removes the device from the ConMon messaging gateway, then from the metering server, and
 * then unsubscribes its status channel. Each step checks its own preconditions and returns
 * quietly, or only logs, when it does not apply. A driver with no ConMon host, or with metering
 * stopped, therefore still goes through the remaining steps.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;

// ReSharper disable once CheckNamespace
namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    ///     Responsible for tearing down <see cref="PRIRORA.TempestDante.IODevice.DanteDeviceDriver" /> resources and external
    ///     resolutions.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class DeviceDriverDisintegrator
    {
        private readonly ResourceListViewOptions resources;

        [ImportingConstructor]
        private DeviceDriverDisintegrator(ResourceListViewOptions resources)
        {
            this.resources = resources;
        }

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource(@"TempestDante.IODevice.Destruction.DeviceDriverDisintegrator",
                SourceLevels.Information);

        public void Disintegrate(DanteDeviceDriver deviceDriver)
        {
            // The using block makes Dispose drop the driver and options references even if Run
            // throws.
            using (var disintegration = new Disintegration(deviceDriver, resources))
            {
                disintegration.Run();
            }
        }

        /// <summary>
        ///     Performs the disintegration tasks related to a device driver.
        /// </summary>
        /// <seealso cref="PRIRORA.UtilsLib.DisposableObject" />
        private sealed class Disintegration : DisposableObject
        {
            /// <summary>
            ///     The Dante device driver to be abandoned.
            /// </summary>
            private DanteDeviceDriver deviceDriver;

            private ResourceListViewOptions resources;

            /// <summary>
            ///     Initialise a new instance of <see cref="Disintegration" />.
            /// </summary>
            public Disintegration(DanteDeviceDriver deviceDriver,
                ResourceListViewOptions resources)
            {
                this.deviceDriver = deviceDriver;
                this.resources = resources;
            }

            /// <summary>
            ///     Perform the disintegration tasks.
            /// </summary>
            public void Run()
            {
                RemoveFromConMon();
                RemoveFromMetering();
                UnsubscribeFromDeviceChannel();
            }

            private void RemoveFromConMon()
            {
                var conMonDeviceHost = deviceDriver.ConMonDeviceHost;
                // A device without a ConMon host, or one that does not implement the protocol, has
                // nothing to remove, so this is not treated as an error.
                if (conMonDeviceHost == null || !conMonDeviceHost.DeviceImplementsConMonProtocol)
                {
                    return;
                }

                var conMonDevice = conMonDeviceHost.ConMonDevice;
                // A device that reports the protocol but has no ConMon device object is logged as
                // an error instead of throwing, and the metering and channel steps still run.
                if (conMonDevice == null)
                {
                    Log.TraceEvent(TraceEventType.Error, 0,
                        @"Device undergoing disintegration implements the ConMon protocol but has no ConMon Device object ({0}).",
                        deviceDriver);
                    return;
                }

                // The null-conditional turns a missing gateway into null, which does not equal
                // false, so only a removal that actually returns false is logged.
                if (deviceDriver.ConMonMessagingGateway?.RemoveDevice(conMonDevice) == false)
                {
                    Log.TraceEvent(TraceEventType.Warning, 0,
                        @"DisintegrateDevice({0}): Failed to disintegrate device.", deviceDriver);
                }
            }

            private void RemoveFromMetering()
            {
                // When the metering server is not started, the call to remove the device is
                // skipped.
                if (!MeteringServer.Instance.IsStarted)
                {
                    return;
                }

                MeteringServer.Instance.RemoveDevice(deviceDriver.DanteDeviceId);
            }

            private void UnsubscribeFromDeviceChannel()
            {
                // The unsubscribe request is keyed by the Status channel type and the driver's
                // Name, not by its device ID.
                if (resources.CopyCondition)
                {
                    resources.ConMonClient.DeviceChannelSubscriber.Unsubscribe(
                        new SolteRen.ConMon.SubscriptionRequest(SolteRen.ConMon.ChannelType.Status,
                            deviceDriver.Name));
                }
            }

            protected override void Dispose(bool canDisposeManagedResources)
            {
                try
                {
                    if (canDisposeManagedResources)
                    {
                        // After this, the fields are null, so calling Run on a disposed
                        // Disintegration would fail.
                        deviceDriver = null;

                        resources = null;
                    }
                }
                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }
        }
    }
}
