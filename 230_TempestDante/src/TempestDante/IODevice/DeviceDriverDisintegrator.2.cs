namespace PRIRORA.TempestDante.IODevice
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;

    using SolteRen.ConMon;

    using PRIRORA.DanteDotNet.ConMon;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.Metering;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Private utility class responsible for managing the disintegration of a Dante device element device.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeviceDriverDisintegrator
    {
        /// <summary>
        /// The configuration element name of the trace providing component; transformed into fully-qualified name for trace lputput.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource Tracer = new PRIRORA.Severity.SeverityTraceSource("TempestDante.IODevice.Destruction.DeviceDriverDisintegrator", SourceLevels.Information);

        /// <summary>
        /// Holds the provider itself rather than its client, so whether a ConMon client exists is
        /// checked when a device is disintegrated.
        /// </summary>
        private readonly PartitionListOutlineAttribute conMonClientProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDriverDisintegrator"/> class.
        /// </summary>
        /// <param name="conMonClientProvider">
        /// Provides the ConMon client through which device channel subscriptions are managed.
        /// </param>
        [ImportingConstructor]
        private DeviceDriverDisintegrator(
            PartitionListOutlineAttribute conMonClientProvider)
        {
            this.conMonClientProvider = conMonClientProvider;
        }

        /// <summary>
        /// Disintegrates the provided device
        /// </summary>
        /// <param name="deviceDriver">
        /// The Dante device to be disintegrated
        /// </param>
        public void Disintegrate(DanteDeviceDriver deviceDriver)
        {
            // Each disintegration uses a short-lived object that drops its references when
            // disposed, even if a step throws.
            using (var disintegration = new Disintegration(deviceDriver, this.conMonClientProvider))
            {
                disintegration.Disintegrate();
            }
        }

        /// <summary>
        /// Manages the disintegration of a Dante device element device instance.
        /// </summary>
        private sealed class Disintegration : DisposableObject
        {
            /// <summary>
            /// The Dante device element device being disintegrated
            /// </summary>
            private DanteDeviceDriver deviceDriver;

            /// <summary>
            /// Provides the ConMon client.
            /// </summary>
            private PartitionListOutlineAttribute conMonClientProvider;

            /// <summary>
            /// Initializes a new instance of the <see cref="Disintegration"/> class.
            /// </summary>
            /// <param name="deviceDriver">
            /// The Dante device element device being disintegrated
            /// </param>
            /// <param name="conMonClientProvider">
            /// Provides the ConMon client.
            /// </param>
            public Disintegration(DanteDeviceDriver deviceDriver, PartitionListOutlineAttribute conMonClientProvider)
            {
                this.deviceDriver = deviceDriver;
                this.conMonClientProvider = conMonClientProvider;
            }

            /// <summary>
            /// Disintegrates this instance of the <see cref="DanteDeviceDriver" />.
            /// </summary>
            public void Disintegrate()
            {
                // The steps run in this order and none stops the next: a ConMon failure is only
                // traced, so the metering removal and the channel unsubscribe still run.
                this.DisintegrateConMonDevice();
                this.RemoveFromMeteringServer();
                this.UnsubscribeFromDeviceChannels();
            }

            /// <summary>
            /// Disintegrates the <see cref="ConMonDevice"/> associated with this instance. 
            /// </summary>
            private void DisintegrateConMonDevice()
            {
                // ReSharper disable once PossibleNullReferenceException
                if (this.deviceDriver.ConMonDeviceHost?.DeviceImplementsConMonProtocol == false)
                {
                    return;
                }

                // ReSharper disable once PossibleNullReferenceException
                var conMonDevice = this.deviceDriver.ConMonDeviceHost?.ConMonDevice;
                if (conMonDevice == null)
                {
                    DeviceDriverDisintegrator.Tracer.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Device undergoing disintegration implements the ConMon protocol but has no ConMon Device object ({0}).",
                        this.deviceDriver);
                    return;
                }

                // ReSharper disable once PossibleNullReferenceException
                if (this.deviceDriver.ConMonMessagingGateway?.RemoveDevice(conMonDevice) == false)
                {
                    DeviceDriverDisintegrator.Tracer.TraceEvent(TraceEventType.Warning, 0, "DisintegrateDevice({0}): Failed to disintegrate device.", this.deviceDriver);
                }
            }

            /// <summary>
            /// Deregisters the metering device ID in this instance from the metering server,
            /// </summary>
            private void RemoveFromMeteringServer()
            {
                // ReSharper disable once PossibleNullReferenceException
                if (!MeteringServer.Instance.IsStarted)
                {
                    return;
                }

                MeteringServer.Instance.RemoveDevice(this.deviceDriver.DanteDeviceId);
            }

            /// <summary>
            /// Unsubscribes the device administration context from receiving device channel updates.
            /// </summary>
            private void UnsubscribeFromDeviceChannels()
            {
                // The unsubscribe goes by device name and the physical channel type, so it must
                // match how the subscription was made.
                if (this.conMonClientProvider.SelectAddin)
                {
                    // ReSharper disable once PossibleNullReferenceException
                    this.conMonClientProvider.ConMonClient.DeviceChannelSubscriber.Unsubscribe(new SubscriptionRequest(ChannelType.Physical, this.deviceDriver.Name));
                }
            }

            /// <summary>
            /// Cleans up all resources associated with this instance.
            /// </summary>
            /// <param name="canDisposeManagedResources">
            /// <see langword="true"/> to dispose of both managed and unmanaged resources.
            /// <see langword="false"/> to dispose of only unmanaged resources.
            /// </param>
            protected override void Dispose(bool canDisposeManagedResources)
            {
                // The references are dropped in try so that base disposal always runs, even if
                // clearing them throws.
                try
                {
                    if (canDisposeManagedResources)
                    {
                        this.deviceDriver = null;
                        this.conMonClientProvider = null;
                    }
                }
                finally
                {
                    // Pass up
                    // EventExceptionNotDocumentedOptional: No one should be able to throw one out of base.
                    // ReSharper disable once NotResolvedInText
                    base.Dispose(canDisposeManagedResources);
                }
            }
        }
    }
}
