/*
 * Four sidechain sources at 0 to 3; without Flags, Ext1AndExt2 is a separate value, 3.
 */
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum BusPlusSidechainInputSource
    {
        [MenuItemHeader("Internal")]
        Internal,
        [MenuItemHeader("Ext 1")]
        Ext1,
        [MenuItemHeader("Ext 2")]
        Ext2,
        [MenuItemHeader("Ext 1+2")]
        Ext1AndExt2
    }
}
