/*
 * Exposes one MultiSwitchStateDeviceParameter through the read-only RecalibrateAllParameter
 * property.
 */
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.TempestDante.IODevice
{
    public interface IHasRecalibrateAllParameter
    {
        MultiSwitchStateDeviceParameter RecalibrateAllParameter
        {
            get;
        }
    }
}
