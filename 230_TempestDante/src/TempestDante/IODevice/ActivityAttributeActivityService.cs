/*
 * Implements the detected-device check explicitly so that it returns false for every device, and
 * derived classes inherit this.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using PRIRORA.TempestDante.IODevice;

    internal abstract class ActivityAttributeActivityService :
        IChecksDetectedDevices
    {
        #region IChecksDetectedDevices
        bool IChecksDetectedDevices.CheckDevice(DanteDeviceDriver device)
        {
            return false;
        }
        #endregion
    }
}
