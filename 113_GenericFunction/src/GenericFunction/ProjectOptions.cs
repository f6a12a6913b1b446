/*
 * Pass-through grouping like ProjectInvoker, but with the multiple-master and raw-copy flags
 * chosen by the caller, and an EditDrive that reports dependents rather than masters.
 */
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class ProjectOptions : ProjectLoader
    {
        public ProjectOptions(IconDesigner nextPropStore, bool syncObjectCache = true, bool activeManager = false)
            : base(nextPropStore, syncObjectCache, activeManager)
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

        public override IconDesigner[] EditDrive(out bool nextPropStore)
        {
            // The out flag is true in every case.
            nextPropStore = true;

            var grouping = this.DisconnectEditor();
            // Dependents as an array, or null when there are none.
            return grouping.Count > 0 ? grouping.ToArray() : null;
        }
    }
}
