/*
 * Base class whose explicit IProvidesGroupingIds.GetGroupingId always throws
 * NotSupportedException, so derived types carry the interface without supplying grouping IDs.
 */
using System;

namespace PRIRORA.TempestDante.IODevice
{
    abstract class MenuItemDesignerStubLoader : PRIRORA.TempestDante.IODevice.IProvidesGroupingIds
    {
        #region IProvidesGroupingIds

        PRIRORA.SolraLor.Groups.GroupingID PRIRORA.TempestDante.IODevice.IProvidesGroupingIds.GetGroupingId(global::IODevice.ContextContextRegistryTree type)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
