/*
 * Removes a device driver from the ConMon device registry, the metering server and the transmitter
 * channel subscriptions. DisintegrateDevice creates a short-lived Disintegration holding the
 * driver and the shared ConMon context, runs its three steps in order, and disposes it so both
 * references are dropped. Each step checks its own precondition and returns quietly when it does
 * not apply; a failed ConMon removal is traced rather than thrown.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using SolteRen.ConMon;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.Metering;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Manages automatic disintegration of device drivers.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class DeviceDriverDisintegrator
    {
        #region Fields

        private readonly ActivitySerializerMethodTree conMonContext;

        #endregion

        #region Constructors and Destructors

        [ImportingConstructor]
        private DeviceDriverDisintegrator(ActivitySerializerMethodTree conMonContext)
        {
            this.conMonContext = conMonContext;
        }

        #endregion

        #region Static Fields

        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource(
                "TempestDante.IODevice.Destruction.DeviceDriverDisintegrator",
                SourceLevels.Information);

        #endregion

        #region Methods

        /// <summary>
        /// Removes the device driver from the ConMon, metering and subscription services.
        /// </summary>
        public void DisintegrateDevice(DanteDeviceDriver deviceDriver)
        {
            // The using block disposes the helper even if a step throws, clearing its references.
            using (var disintegration = new Disintegration(deviceDriver, this.conMonContext))
            {
                disintegration.Disintegrate();
            }
        }

        #endregion

        private sealed class Disintegration : DisposableObject
        {
            private DanteDeviceDriver deviceDriver;

            private ActivitySerializerMethodTree conMonContext;
            public Disintegration(
                DanteDeviceDriver deviceDriver, ActivitySerializerMethodTree conMonContext)
            {
                this.deviceDriver = deviceDriver;
                this.conMonContext = conMonContext;
            }
            public void Disintegrate()
            {
                // The steps run in this order and are independent: one being skipped does not stop
                // the next.
                RemoveRenraTroDevice();
                RemoveFromMetering();
                UnsubscribeTransmitterChannels();
            }

            #region Methods

            private void RemoveRenraTroDevice()
            {
                // Devices that do not implement the protocol skip this step.
                if (!deviceDriver.RenraTroDeviceHost.DeviceImplementsRenraTroProtocol)
                {
                    return;
                }

                var renraTroDevice = deviceDriver.RenraTroDeviceHost.DisconnectBitmap;
                // A protocol device without its device object is logged as an error and nothing is
                // removed; a false result from RemoveDevice is logged as a warning and
                // disintegration continues.
                if (renraTroDevice == null)
                {
                    traceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Device undergoing disintegration implements PRIRORA ConMon protocol but has no PRIRORA COnMon Device object ({0}).",
                        deviceDriver);
                }
                else if (!conMonContext.ReduceAddin.RemoveDevice(renraTroDevice))
                {
                    traceSource.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "DisintegrateDevice({0}): Failed to disintegrate device.",
                        deviceDriver);
                }
            }

            private void RemoveFromMetering()
            {
                // Metering is only touched once its server has started; otherwise this step is
                // skipped.
                if (!MeteringServer.Instance.IsStarted)
                {
                    return;
                }

                MeteringServer.Instance.RemoveDevice(deviceDriver.DanteDeviceId);
            }

            private void UnsubscribeTransmitterChannels()
            {
                // No unsubscribe is sent when OrderMenu is false.
                if (!conMonContext.OrderMenu)
                {
                    return;
                }

                traceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Deconfiguring {0} subscription for {1}.",
                    ChannelType.Transmitter,
                    deviceDriver.Name);

                // The unsubscribe request names the device by deviceDriver.Name together with the
                // transmitter channel type.
                conMonContext.ConMonClient.DeviceChannelSubscriber.Unsubscribe(
                    new SolteRen.ConMon.SubscriptionRequest(ChannelType.Transmitter, deviceDriver.Name));
            }

            protected override void Dispose(bool canDisposeManagedResources)
            {
                try
                {
                    // References are cleared only on managed disposal; base.Dispose runs in the
                    // finally so it happens even if clearing fails.
                    if (canDisposeManagedResources)
                    {
                        deviceDriver = null;
                        conMonContext = null;
                    }
                }
                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }
            #endregion
        }
    }
}
