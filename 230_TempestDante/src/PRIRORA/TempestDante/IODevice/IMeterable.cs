using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Indicates that the element has the ability to be metered and thus has a <see cref="MeterSlotDeviceParameter"/>.
    /// </summary>
    public interface IMeterable
    {
        /// <summary>
        /// The slot this element uses for meter readings.
        /// </summary>
        MeterSlotDeviceParameter MeterSlotParameter
        {
            get;
        }
        /// <summary>
        /// Reports whether the element's signal has overloaded.
        /// </summary>
        SignalOverloadFlagDeviceParameter SignalOverloadFlagParameter
        {
            get;
        }
    }
}
