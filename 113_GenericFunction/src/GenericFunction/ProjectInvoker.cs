/*
 * Pass-through grouping: both hooks return the running value, so attaching masters leaves values
 * unchanged but still links the items for propagation; several masters are allowed and raw copying
 * is off.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class ProjectInvoker : ProjectLoader
    {
        public ProjectInvoker(IconDesigner nextPropStore)
            : base(nextPropStore)
        {
        }

        protected override ValueEventArgs CheckMenuItem(ValueEventArgs nextPropStore, ValueEventArgs syncObjectCache, ValueEventArgs activeManager, bool wrapperDisposed)
        {
            return activeManager;
        }

        protected override ValueEventArgs NavigateDialog(ValueEventArgs nextPropStore, ValueEventArgs syncObjectCache, ValueEventArgs activeManager)
        {
            return activeManager;
        }

        // Do nothing but pass pointers
    }
}
