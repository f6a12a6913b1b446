/*
 * Filter order choices; the stored value is the order minus two, so Four is 2.
 */
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum BassManagementFilterOrder
    {
        Two,
        Three,
        Four
    }
}
