/*
 * Boolean device parameter with an inverted native encoding: a native 0 reads as true and any
 * non-zero value reads as false. True is written as 0 and false as 1.
 */
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IOCard.Adc
{
    internal abstract class InvertedBoolDeviceParameter : BoolDeviceParameter
    {
        protected InvertedBoolDeviceParameter(IHostsDeviceParameters host) : base(host)
        {
        }

        public override bool ConvertNativeValueToFormattedValue(ushort nativeValue, out bool formattedValue)
        {
            formattedValue = 0 == nativeValue;
            return true;
        }

        public override bool ConvertFormattedValueToNativeValue(bool formattedValue, out ushort nativeValue)
        {
            nativeValue = (ushort)(formattedValue ? 0 : 1);
            return true;
        }
    }
}
