/*
 * Bool device parameter with an inverted native word: native 0 reads as true and any other value
 * as false, while true writes 0 and false writes 1.
 */
using PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard;

namespace PRIRORA.IOCard
{
    internal abstract class InvertedBoolDeviceParameter : BoolDeviceParameter
    {
        
        protected InvertedBoolDeviceParameter(IHostsDeviceParameters host)
            : base(host)
        {
        }

        public override bool ConvertNativeValueToFormattedValue(ushort nativeValue, out bool formattedValue)
        {
            // For example, 16384 reads as false.
            formattedValue = nativeValue == 0 ? true : false;
            return true;
        }

        public override bool ConvertFormattedValueToNativeValue(bool formattedValue, out ushort nativeValue)
        {
            nativeValue = (ushort)(formattedValue ? 0 : 1);
            return true;
        }
    }
}
