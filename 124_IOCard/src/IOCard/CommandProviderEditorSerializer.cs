using PRIRORA.IOCard;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// Boolean parameter stored active low: a zero native value means true.
    /// </summary>
    internal abstract class CommandProviderEditorSerializer : BoolDeviceParameter
    {
        protected CommandProviderEditorSerializer(IHostsDeviceParameters hostParameter)
            : base(hostParameter) { }

        public override bool ConvertNativeValueToFormattedValue(ushort nativeValue, out bool formattedValue)
        {
            // Any nonzero native value, including a masked bit such as 0x4000, converts to false.
            formattedValue = (nativeValue == 0); // NB: Values are swapped with 'active low' behavior.
            return true;
        }

        public override bool ConvertFormattedValueToNativeValue(bool formattedValue, out ushort nativeValue)
        {
            nativeValue = (ushort)((formattedValue) ? 0 : 1); // NB: Values are swapped with 'active low' behavior.
            return true;
        }
    }
}
