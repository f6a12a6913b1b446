/*
 * Explicitly implements IProvidesGroupingIds so that asking for a grouping ID of any device origin
 * throws NotSupportedException for derived classes.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor.Groups;
    using PRIRORA.TempestDante.IODevice;

    internal abstract class StubStackActivityService : IProvidesGroupingIds
    {
        #region IProvidesGroupingIds
        GroupingID IProvidesGroupingIds.GetGroupingId(DeviceOrigin whichGroup)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
