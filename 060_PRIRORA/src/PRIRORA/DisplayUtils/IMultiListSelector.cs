/*
 * Selector spanning several lists, refreshed per list with added and removed items.
 */
using System.Collections;

namespace PRIRORA.DisplayUtils
{
    public interface IMultiListSelector
    {
        void RefreshSelections(int listIndex, IList added, IList removed);
        event System.EventHandler SelectionsChanged;
    }
}
