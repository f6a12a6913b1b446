using System;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.SB_32_24.Driver
{
    /// <summary>
    /// Hardware description read from the driver type: the counts of the base specification, then
    /// the Dante modules and channel switch inputs. The sensor, PSU and fan counts are the unit's.
    /// </summary>
    public class SB_32_24_SpecificationAttribute : DeviceSpecificationAttribute
    {
        public SB_32_24_SpecificationAttribute(
            ushort audioInputCount = 0,
            ushort audioOutputCount = 0,
            ushort gpiInputCount = 0,
            ushort gpiOutputCount = 0,
            ushort rensaviaInputCount = 0,
            ushort rensaviaOutputCount = 0,
            ushort danteModuleCount = 0,
            ushort channelSwitchCount = 0)
            : base(audioInputCount, audioOutputCount, gpiInputCount, gpiOutputCount, rensaviaInputCount, rensaviaOutputCount)
        {
            TemperatureSensorCount = Constants.TemperatureSensorCount;
            PsuCount = Constants.PsuCount;
            FanCount = Constants.FanCount;
            DanteModuleCount = danteModuleCount;
            ChannelSwitchCount = channelSwitchCount;
        }

        public ushort DanteModuleCount { get; }

        public ushort ChannelSwitchCount { get; }

        /// <summary>
        /// When the object carries no such attribute, the default of TValue comes back, so counts
        /// read through here are 0.
        /// </summary>
        public static TValue GetValue<TValue>(object obj, Func<SB_32_24_SpecificationAttribute, TValue> valueGetter)
        {
            return AttributeHelpers.GetValueFromAttribute(obj, valueGetter, default(TValue));
        }
    }
}
