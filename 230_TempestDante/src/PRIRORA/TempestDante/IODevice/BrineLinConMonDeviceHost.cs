namespace PRIRORA.TempestDante.IODevice
{
    using PRIRORA.DanteDotNet.ConMon;
    using PRIRORA.DanteBrineLinVendor.Device;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.UtilsLib;

    /// <summary>
    ///     ConMon Device container.
    /// </summary>
    /// <seealso cref="ConMonDeviceHost" />
    public class BrineLinConMonDeviceHost : ConMonDeviceHost
    {
        /// <summary>
        /// Device driver object.
        /// </summary>
        private DanteDeviceDriver deviceDriver;

        /// <summary>
        ///     The brinelin ConMon device.
        /// </summary>
        public BrineLinConMonDevice m_conMonDevice;

        /// <summary>
        /// Indication whether device implements the protocol.
        /// </summary>
        private readonly bool implementsConMonProtocol;

        /// <summary>
        /// Initializes a new instance of the <see cref="BrineLinConMonDeviceHost" /> class.
        /// </summary>
        /// <param name="deviceDriver">
        /// The device driver.
        /// </param>
        public BrineLinConMonDeviceHost(DanteDeviceDriver deviceDriver)
        {
            // Assertion only; the next lines dereference deviceDriver regardless.
            PriroraAssert.Assert(deviceDriver != null);

            this.deviceDriver = deviceDriver;
            // Read once here and kept, so the protocol flag never changes for the life of the
            // host.
            this.implementsConMonProtocol = GetImplementsConMonProtocol(this.deviceDriver);
        }

        /// <summary>
        /// Indication whether device implements the protocol.
        /// </summary>
        /// <param name="deviceDriver">The device driver.</param>
        /// <returns>Indication whether device implements the protocol.</returns>
        private static bool GetImplementsConMonProtocol(DanteDeviceDriver deviceDriver)
        {
            PriroraAssert.Assert(deviceDriver != null);

            return DeviceSpecificationAttribute.GetValue<bool>(deviceDriver, d => d.ImplementsBrineLinConMonProtocol);
        }

        /// <summary>
        /// Gets the ConMon device.
        /// </summary>
        /// <value>
        /// The ConMon device.
        /// </value>
        public override ConMonDevice ConMonDevice
        {
            get { return this.m_conMonDevice; }
        }

        /// <summary>
        /// Gets a value indicating whether [device implements conMon protocol].
        /// </summary>
        /// <value>
        /// <c>true</c> if [device implements conMon protocol]; otherwise, <c>false</c>.
        /// </value>
        public override bool DeviceImplementsConMonProtocol
        {
            get { return this.implementsConMonProtocol; }
        }

        /// <summary>
        /// Builds the ConMon device, online or offline.
        /// </summary>
        /// <param name="gateway">The ConMon messaging gateway.</param>
        /// <param name="client">The ConMon client.</param>
        /// <returns><see langword="true"/> if the device implements the ConMon protocol; otherwise <see langword="false"/>.</returns>
        internal override bool ChangeConfigAndAddCommand(ConMonMessagingGateway gateway, Client client)
        {
            PriroraAssert.Assert(gateway != null);
            PriroraAssert.Assert(client != null);

            // Devices that do not implement the protocol get no ConMon device, and m_conMonDevice
            // stays null.
            if (!this.DeviceImplementsConMonProtocol)
            {
                return false;
            }

            // Device Instance
            var deviceConstructionArguments = new DeviceConstructionArguments(this.deviceDriver.Name, client, this.deviceDriver);

            // Dante device id, if known.
            SolteRen.DeviceId danteDeviceId = this.deviceDriver.DanteDeviceId;

            // Online device if the id is known, otherwise offline.
            var deviceConMonDevice = (SolteRen.ByteArrayId)danteDeviceId != null
                ? gateway.BuildOnlineDevice(danteDeviceId, deviceConstructionArguments)
                : gateway.BuildOfflineDevice(deviceConstructionArguments);

            // If the gateway returns another device type, this is null, yet the method still
            // reports true.
            this.m_conMonDevice = deviceConMonDevice as BrineLinConMonDevice;

            // The device driver acts as the message processor of the ConMon device
            this.m_conMonDevice?.SetMessageProcessor(this.deviceDriver as IMessageProcessor);

            return true;
        }

        /// <summary>
        /// Submits a RequestDeviceState command to the device ConMon stream for the BrineLinAudioDevice object.
        /// </summary>
        internal override void RebuildDeviceAndAddCommand()
        {
            if (!this.DeviceImplementsConMonProtocol)
            {
                return;
            }

            // Does nothing until ChangeConfigAndAddCommand has run and produced a
            // BrineLinConMonDevice.
            this.m_conMonDevice?.RequestDeviceState();
        }

        #region Dispose

        /// <summary>
        /// Clean up.
        /// </summary>
        /// <param name="canDisposeManagedResources">
        /// If <see langword="true"/>, release managed Resources too.
        /// </param>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // Clearing these references makes any later command on this host fail with a
                    // null reference.
                    this.deviceDriver = null;
                    this.m_conMonDevice = null;
                }
            }
            finally
            {
                // The base is always disposed, even if clearing the fields throws.
                base.Dispose(canDisposeManagedResources);
            }
        }

        #endregion Dispose
    }
}
