/*
 * Base for bool parameters whose register value is active-low: reading maps native 0 to true and
 * any nonzero native value to false, writing gives 0 for true and 1 for false, and both
 * conversions always succeed.
 */
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IOCard
{
    internal abstract class InvertedBoolDeviceParameter
        : BoolDeviceParameter
    {
        protected InvertedBoolDeviceParameter(IHostsDeviceParameters host)
            : base(host)
        {
        }

        public override bool ConvertNativeValueToFormattedValue(ushort nativeValue, out bool formattedValue)
        {
            formattedValue = nativeValue == 0;
            return true;
        }

        public override bool ConvertFormattedValueToNativeValue(bool formattedValue, out ushort nativeValue)
        {
            nativeValue = (ushort)(formattedValue ? 0 : 1);
            return true;
        }
    }
}
