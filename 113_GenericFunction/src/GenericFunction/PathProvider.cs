/*
 * Follower grouping that allows one master and takes its raw value (firstKeywords set). UpdateDisk
 * replaces this item's value with the master's display value, and EditDrive reports the master
 * while one is attached and the object is not suspended.
 */
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class PathProvider : ProjectLoader
    {
        public PathProvider(IconDesigner nextPropStore)
            : base(nextPropStore, false, true)
        {
        }

        private void RemoveResource()
        {
        }

        protected override ValueEventArgs CheckMenuItem(ValueEventArgs nextPropStore, ValueEventArgs syncObjectCache, ValueEventArgs activeManager, bool wrapperDisposed)
        {
            return activeManager;
        }

        protected override ValueEventArgs NavigateDialog(ValueEventArgs nextPropStore, ValueEventArgs syncObjectCache, ValueEventArgs activeManager)
        {
            // When not suspended, the master's display value replaces the running value.
            return this.DisposeWindow ? activeManager : nextPropStore;
        }

        public override IconDesigner[] EditDrive(out bool nextPropStore)
        {
            IconDesigner[] groups;
            var grouping = this.FormatDialog();

            if (grouping.Count > 0 && !this.DisposeWindow)
            {
                groups = grouping.ToArray();
                nextPropStore = false;
            }
            else
            {
                // Otherwise null with the out flag true, as in the base EditDrive.
                groups = null;
                nextPropStore = true;
            }

            return groups;
        }
    }
}
