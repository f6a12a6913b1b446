/*
 * Keeps one lock flag per port and sends the whole flag array to the object held in UncheckMethod
 * whenever a port is locked or unlocked. QuoteReference allocates the array, sized by
 * GenerateDockingPane, so it must run before AttachNode. AttachNode maps a port to an index pair
 * and writes the primary entry. It writes the secondary entry only when DisableWindow is true,
 * then sends the array, all under one lock.
 */
namespace PRIRORA.IODevice {
    using PRIRORA.NetworkTypes.IODevice;
    using System;

    public sealed class DockingPaneListServerLayout : MemorySiteServerLayout {
        private bool[] portLocks;
        private readonly object syncRoot = new object();

        protected override void QuoteReference() {
            base.QuoteReference();
            portLocks = new bool[GenerateDockingPane];
        }

        /// <summary>
        /// Returns false with no change when UncheckMethod is null. An out-of-range index throws
        /// instead, and ApplyLocks is then skipped.
        /// </summary>
        public bool AttachNode(int portIndex, bool locked) {
            lock (syncRoot) {
                if (UncheckMethod == null)
                    return false;
                ServerScopeServerLayout indices = UncheckMethod.ExitActivator(portIndex);
                SetPrimaryLock(locked, indices);
                SetSecondaryLock(locked, indices);
                ApplyLocks();
                return true;
            }
        }

        private void SetPrimaryLock(bool locked, ServerScopeServerLayout indices) {
            int index = indices.PrimaryIndex;
            if (!ExitActivator(index))
                throw new ArgumentOutOfRangeException("indicesPair", "PrimaryIndex variable with value " + index + " is out of range.");
            portLocks[index] = locked;
        }

        private void SetSecondaryLock(bool locked, ServerScopeServerLayout indices) {
            if (!UncheckMethod.DisableWindow)
                return;
            int index = indices.SecondaryIndex;
            if (!ExitActivator(index))
                throw new ArgumentOutOfRangeException("indicesPair", "SecondaryIndex variable with value " + index + " is out of range.");
            portLocks[index] = locked;
        }

        private void ApplyLocks() {
            UncheckMethod.AttachNode(portLocks);
        }
    }
}
