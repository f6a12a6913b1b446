/*
 * Groups functions under a master without changing any value, and signals listeners when a master
 * joins or leaves. Adding and removing a master both run through one helper. It raises BusRemoved
 * on this grouping and, unless more master changes are pending, BusAdded on the master's own
 * grouping, with this grouping as sender. Display and ungrouped values are returned exactly as
 * given.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common {
    /// <summary>
    /// This implementation of <see cref="MasterSlaveGenericGrouping"/> passes values through unchanged
    /// and raises events when a master is added or removed.
    /// </summary>
    internal class DeviceConverter : MasterSlaveGenericGrouping {
        public DeviceConverter(GenericFunction function) : base(function, true, false) { }

        public event EventHandler BusAdded;

        public event EventHandler BusRemoved;

        /// <summary>
        /// BusRemoved fires on every call. BusAdded fires only when moreMasterChangesToFollow is
        /// false, so in a batch it waits for the call marked as the last change.
        /// </summary>
        private void UpdateGenericGrouping(GenericFunction master, bool moreMasterChangesToFollow = false) {
            var ev = this.BusRemoved;
            ev?.Invoke(this, EventArgs.Empty);

            if (!moreMasterChangesToFollow) {
                // Expects the master's grouping to be a DeviceConverter as well, because the event
                // is raised on that instance.
                var grouping = (master.GenericGrouping as DeviceConverter);
                grouping.BusAdded?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void MasterAdded(GenericFunction newMaster, bool moreMasterChangesToFollow = false) {
            UpdateGenericGrouping(newMaster, moreMasterChangesToFollow);
        }

        protected override void MasterRemoved(GenericFunction masterRemoved, bool moreMasterChangesToFollow = false) {
            UpdateGenericGrouping(masterRemoved, moreMasterChangesToFollow);
        }

        protected override ValueEventArgs GetUngroupedValue(ValueEventArgs masterDisplayVal,
                                                             ValueEventArgs masterDisplayValWhenGrouped,
                                                             ValueEventArgs desiredDisplayVal,
                                                             bool respectLockout) {
            // Master values play no part. Example: a desired value of 0.5 stays 0.5 whatever the
            // master shows.
            return desiredDisplayVal;
        }

        protected override ValueEventArgs GetDisplayValue(ValueEventArgs masterDisplayVal,
                                                           ValueEventArgs masterDisplayValWhenGrouped,
                                                           ValueEventArgs preGroupingVal) {
            return preGroupingVal;
        }
    }
}
