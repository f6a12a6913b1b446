using SolteRen;
using PRIRORA.DanteZenbeniaVendor.Device;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using JetBrains.Annotations;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// <see cref="ConMonDeviceHost"/> implementation acting as interface between a <see cref="ZenbeniaConMonDevice"/> and the system.
    /// </summary>
    public class ZenbeniaConMonDeviceHost : ConMonDeviceHost
    {
        private DanteDeviceDriver driver;
        [CanBeNull]
        public ZenbeniaConMonDevice m_conMonDevice;
        private readonly bool implementsConMonProtocol;

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="ZenbeniaConMonDeviceHost"/> class.
        /// </summary>
        /// <param name="deviceDriver">The device IO interface to which this instance acts as host/interface.</param>
        public ZenbeniaConMonDeviceHost(DanteDeviceDriver deviceDriver)
        {
            PriroraAssert.Assert(deviceDriver != null);

            driver = deviceDriver;
            // Read once at construction; a later change to the driver's specification is not
            // picked up.
            implementsConMonProtocol = GetImplementsConMonProtocol(driver);
        }
        #endregion
        #region Private methods
        private static bool GetImplementsConMonProtocol([NotNull] DanteDeviceDriver deviceDriver)
        {
            PriroraAssert.Assert(deviceDriver != null);

            return DeviceSpecificationAttribute.GetValue(deviceDriver, specification => specification.ImplementsZenbeniaConMonProtocol);
        }
        #endregion
        #region IConsumesConMonMessages-like implementation
        /// <summary>
        /// A reference to the <see cref="ZenbeniaConMonDevice"/> instance.
        /// </summary>
        /// <remarks>
        /// This property does not maintain ownership of the referenced object. Pertinent code requires higher-level management of the <see cref="ZenbeniaConMonDevice"/> lifespan.
        /// </remarks>
        [CanBeNull]
        public override ConMonDevice ConMonDevice => m_conMonDevice;
        /// <summary>
        /// Flag indicating whether the <see cref="ConMonDeviceHost"/> supports ConMon
        /// </summary>
        public override bool DeviceImplementsConMonProtocol => implementsConMonProtocol;
        internal override bool ChangeConfigAndAddCommand([NotNull] ConMonMessagingGateway gateway, [NotNull] Client client)
        {
            PriroraAssert.Assert(gateway != null);
            PriroraAssert.Assert(client != null);

            // Returns false without touching the gateway when the device does not speak the
            // protocol.
            if (!DeviceImplementsConMonProtocol) return false;

            var constructionArguments = new DeviceConstructionArguments(driver.Name, client, driver);
            var deviceId = driver.DanteDeviceId;
            // A driver with no Dante device id gets an offline device, otherwise an online one
            // bound to that id.
            var device = deviceId != null ? gateway.BuildOnlineDevice(deviceId, constructionArguments) : gateway.BuildOfflineDevice(constructionArguments);
            // If the gateway builds some other ConMonDevice type, the field becomes null and no
            // message processor is set.
            m_conMonDevice = device as ZenbeniaConMonDevice;
            // The driver is passed as processor only if it implements IMessageProcessor; otherwise
            // null is passed.
            m_conMonDevice?.SetMessageProcessor(driver as IMessageProcessor);

            // True means the protocol is supported, even when the built device was not a
            // ZenbeniaConMonDevice.
            return true;
        }
        internal override void RebuildDeviceAndAddCommand()
        {
            // Only protocol devices proceed; m_conMonDevice is expected to be set by
            // ChangeConfigAndAddCommand first.
            if (!DeviceImplementsConMonProtocol) return;

            m_conMonDevice?.RequestDeviceState();
        }
        #endregion
    }
}
