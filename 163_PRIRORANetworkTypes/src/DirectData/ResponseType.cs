/*
 * Enumerates dialog response values; the default value is None, the first member.
 */
namespace PRIRORA.NetworkTypes.DirectData
{
    public enum ResponseType
    {
        None, Ok, Cancel, Yes, No
    }
}
