/*
 * Contract that produces a DanteDeviceDriver from a DeviceSettings value.
 */
using PRIRORA.TempestDante.IODevice;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    public interface IBuildsDeviceDriversFromSettings
    {
        DanteDeviceDriver BuildDeviceDriverFromSettings(DeviceSettings deviceSettings);
    }
}
