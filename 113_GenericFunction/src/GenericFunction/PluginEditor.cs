/*
 * Numeric grouping with several masters allowed and an optional ClientList lock. Both hooks unpack
 * RealValueEventArgs and delegate to arithmetic from subclasses: NavigateDialog, used by
 * UpdateDisk, calls BatchBuildIcon, and CheckMenuItem, used by CopyEmulator, calls ChangeGroup; in
 * DeploymentToken and EmulatorTree the two are inverses. All three values must be
 * RealValueEventArgs.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public abstract class PluginEditor : ProjectLoader, AddinConverter
    {
        /// <summary>
        /// May be null, in which case nothing is ever blocked.
        /// </summary>
        private readonly ClientList nextLock;

        protected PluginEditor(AssistantQueue nextPropStore, ClientList syncObjectCache)
            : base(nextPropStore, true)
        {
            this.nextLock = syncObjectCache;
        }

        private void RemoveResource()
        {
        }

        public ClientList ExitPlugin
        {
            get { return nextLock; }
        }

        // Function used when processing intermediate group items, that is items under a master item that have another item below them
        protected abstract double BatchBuildIcon(double nextPropStore, double syncObjectCache, double activeManager);

        // Function to perform when processing the root item in a grouping
        protected abstract double ChangeGroup(double nextPropStore, double syncObjectCache, double activeManager);

        protected override ValueEventArgs CheckMenuItem(ValueEventArgs nextPropStore, ValueEventArgs syncObjectCache, ValueEventArgs activeManager, bool wrapperDisposed)
        {
            ValueEventArgs toChain;

            double oldAmt = (nextPropStore as RealValueEventArgs).RealValue;

            // Blocking happens only when the caller's flag is true, so UpdateDisk's refresh of
            // dependents (flag false) bypasses the lock; a null return ends the CopyEmulator fold.
            if (wrapperDisposed && this.nextLock != null && this.nextLock.PrintStub(oldAmt))
            {
                toChain = null;
            }
            else
            {
                // Argument order is running value, master display value, stored value.
                double newVal = this.ChangeGroup((activeManager as RealValueEventArgs).RealValue, oldAmt, (syncObjectCache as RealValueEventArgs).RealValue);
                toChain = new RealValueEventArgs(newVal);
            }

            return toChain;
        }

        protected override ValueEventArgs NavigateDialog(ValueEventArgs nextPropStore, ValueEventArgs syncObjectCache, ValueEventArgs activeManager)
        {
            // Same argument order as ChangeGroup: running value, master display value, stored
            // value.
            double val = this.BatchBuildIcon((activeManager as RealValueEventArgs).RealValue, (nextPropStore as RealValueEventArgs).RealValue, (syncObjectCache as RealValueEventArgs).RealValue);

            return new RealValueEventArgs(val);
        }
    }
}
