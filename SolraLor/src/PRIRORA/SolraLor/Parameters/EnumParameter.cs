namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// A parameter whose value is one member of the enumeration TEnum.
    /// </summary>
    public class EnumParameter<TEnum> : Parameter<TEnum>
        where TEnum : struct
    {
        public EnumParameter(string name, ISetsValue valueSetter)
            : base(name, valueSetter)
        {
        }
    }
}
