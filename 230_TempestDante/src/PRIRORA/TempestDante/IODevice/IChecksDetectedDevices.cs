/*
 * Declares a yes-or-no check applied to a detected DanteDeviceDriver.
 */
namespace PRIRORA.TempestDante.IODevice
{
    public interface IChecksDetectedDevices
    {
        bool CheckDevice(DanteDeviceDriver danteDevice);
    }
}
