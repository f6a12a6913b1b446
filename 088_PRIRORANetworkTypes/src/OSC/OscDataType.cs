/*
 * OSC argument data kinds; None is explicitly 0, and the rest follow as 1 to 4.
 */
namespace PRIRORA.NetworkTypes.OSC
{
    public enum OscDataType
    {
        None = 0,
        FloatData,
        IntegerData,
        StringData,
        BooleanData
    }
}
