namespace PRIRORA.IOCard
{
    using PRIRORA.IOCard;
    using PRIRORA.IODevice.Parameter;

    /// <summary>
    /// A boolean parameter where a native value of 0 maps to true and any other
    /// native value maps to false; true is written as 0 and false as 1.
    /// </summary>
    internal abstract class InvertedBoolDeviceParameter : BoolDeviceParameter
    {
        protected InvertedBoolDeviceParameter(IHostsDeviceParameters host)
            : base(host)
        {
        }

        public override bool ConvertNativeValueToFormattedValue(ushort nativeValue, out bool formattedValue)
        {
            // Any nonzero value, such as 0x4000 from a masked bit, gives false.
            formattedValue = nativeValue == 0;
            return true;
        }

        public override bool ConvertFormattedValueToNativeValue(bool formattedValue, out ushort nativeValue)
        {
            // False is written as 1; hosts storing it in a bit field only test for nonzero.
            nativeValue = (ushort)(formattedValue ? 0 : 1);
            return true;
        }
    }
}
