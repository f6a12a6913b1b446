namespace PRIRORA.DawControl
{
    /// <summary>
    /// Enumerated value from or to a controller, such as a channel's automation mode
    /// </summary>
    public class EnumDawControlValue<TEnum> : DawControlValue where TEnum : struct
    {
        readonly TEnum enumValue;

        public EnumDawControlValue(TEnum value)
        {
            enumValue = value;
        }

        public TEnum Value { get { return enumValue; } }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
