namespace PRIRORA.SolraLor.GenericControl
{
    /// <summary>
    /// Converts between the values of an enum parameter and the on/off state of the switch that
    /// shows it.
    /// </summary>
    public interface IConvertsBoolToEnum<TEnum>
    {
        bool ToBool(TEnum value);

        TEnum ToEnum(bool status);
    }
}
