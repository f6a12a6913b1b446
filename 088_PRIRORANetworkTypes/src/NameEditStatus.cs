/*
 * Defines two statuses by declaration order: Default = 0 and User = 1.
 */
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum NameEditStatus
    {
        Default,
        User
    }
}
