/*
 * Maps a DeviceOrigin to a GroupingID through a single lookup method.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Groups;

namespace PRIRORA.TempestDante.IODevice
{
    public interface IProvidesGroupingIds
    {
        GroupingID GetGroupingId(DeviceOrigin deviceOrigin);
    }
}
