/*
 * A value holder that pairs a device parameter and its value manager with a formatted value.
 */
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.TempestDante.IODevice.Control
{
    public struct ParameterValueForHost<TValueType>
    {
        internal DeviceParameter Parameter { get; set; }
        internal IConMonValueManager ValueManager { get; set; }

        internal TValueType FormattedValue { get; set; }
    }
}
