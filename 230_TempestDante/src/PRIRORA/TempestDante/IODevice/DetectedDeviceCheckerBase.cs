using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Default IChecksDetectedDevices implementation that never accepts a detected device.
    /// </summary>
    internal abstract class DetectedDeviceCheckerBase : IChecksDetectedDevices
    {
        protected DetectedDeviceCheckerBase()
        {
        }

        /// <summary>
        /// Implemented explicitly, so it is reached only through the interface and always rejects
        /// the device.
        /// </summary>
        bool IChecksDetectedDevices.CheckDevice(DanteDeviceDriver device) => false;
    }
}
