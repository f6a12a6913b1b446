/*
 * Maps booleans to native values in reverse: native 0 means true and any nonzero value means
 * false. Writing true produces 0 and writing false produces 1.
 */
using PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard;

namespace PRIRORA.IOCard
{
    abstract class InvertedBoolDeviceParameter : BoolDeviceParameter
    {
        protected InvertedBoolDeviceParameter(IHostsDeviceParameters host)
            : base(host)
        {
        }

        public override bool ConvertNativeValueToFormattedValue(ushort nativeValue, out bool formattedValue)
        {
            // A masked bit such as 0x4000 from the ADC word therefore reads as false.
            formattedValue = (nativeValue == 0);
            return true;
        }

        public override bool ConvertFormattedValueToNativeValue(bool formattedValue, out ushort nativeValue)
        {
            nativeValue = (ushort)(formattedValue ? 0 : 1);
            return true;
        }
    }
}
