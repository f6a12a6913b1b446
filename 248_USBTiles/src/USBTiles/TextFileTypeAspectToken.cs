/*
 * Two-method contract: one takes a PrepareEventArgs, the other a ValueEventArgs.
 */
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    public interface TextFileTypeAspectToken
    {
        void RebuildDomain(PrepareEventArgs queryID);
        void SaveDisk(ValueEventArgs queryID);
    }
}
