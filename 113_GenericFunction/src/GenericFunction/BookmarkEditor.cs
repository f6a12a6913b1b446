/*
 * Boolean grouping with several masters allowed: UpdateDisk ORs every master's display value into
 * this item's value, while CopyEmulator hands values through unchanged.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class BookmarkEditor : ProjectLoader
    {
        public BookmarkEditor(ConnectionType nextPropStore)
            : base(nextPropStore, true)
        {
        }

        protected override ValueEventArgs CheckMenuItem(ValueEventArgs nextPropStore, ValueEventArgs syncObjectCache, ValueEventArgs activeManager, bool wrapperDisposed)
        {
            return activeManager;
        }

        protected override ValueEventArgs NavigateDialog(ValueEventArgs nextPropStore, ValueEventArgs syncObjectCache, ValueEventArgs activeManager)
        {
            bool groupVal = (nextPropStore as BoolValueEventArgs).BoolValue;
            // A logical OR folded over the masters: a running false with a master true gives true,
            // and once true the value stays true for the rest of the fold.
            bool outVal = ((activeManager as BoolValueEventArgs).BoolValue ? true : groupVal);
            return BoolValueEventArgs.GetBoolValueEventArgs(outVal);
        }
    }
}
