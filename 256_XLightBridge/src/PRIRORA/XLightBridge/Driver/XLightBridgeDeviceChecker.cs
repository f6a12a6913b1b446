/*
 * Singleton check that accepts a detected device only when its classification equals this device
 * kind's shared classification instance.
 */
namespace PRIRORA.XLightBridge.Driver {
    using TempestDante.IODevice;

    public sealed class XLightBridgeDeviceChecker :
        IChecksDetectedDevices
    {
        private XLightBridgeDeviceChecker()
        {
        }

        private static readonly XLightBridgeDeviceChecker instance = new XLightBridgeDeviceChecker();

        public static XLightBridgeDeviceChecker Instance => instance;

        public bool CheckDevice(DanteDeviceDriver danteDevice)
        {
            // The argument must not be null, because its Classification is read without a check.
            return DeviceClassification.Instance.Equals(danteDevice.Classification);
        }
    }
}
