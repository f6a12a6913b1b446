/*
 * Abstract base implementing the detected-device checker interface explicitly; its CheckDevice
 * ignores the driver argument and always returns false.
 */
using System.Diagnostics.CodeAnalysis;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
    internal abstract class DetectedDeviceCheckerBase : IChecksDetectedDevices
    {
        protected DetectedDeviceCheckerBase()
        {
        }

        bool IChecksDetectedDevices.CheckDevice(DanteDeviceDriver _)
        {
            return false;
        }
    }
}
