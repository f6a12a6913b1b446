/*
 * Tracks master-slave grouping for a generic function and turns each master change into events,
 * but never alters values: the ungrouped value is the desired value and the display value is the
 * pre-grouping value. ProcessingBlockGroupingAwareFunction subscribes to both events to learn when
 * its links change.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
    /// <summary>
    /// A call to the grouping interface as the funstion is being grouped
    /// </summary>
    internal class GroupingAwareGenericGrouping : MasterSlaveGenericGrouping
    {
        public GroupingAwareGenericGrouping(GenericFunction function) : base(function, true, false)
        {
        }

        public event EventHandler SlavesChanged;
        public event EventHandler MastersChanged;

        /// <summary>
        /// MastersChanged fires on this grouping for every call, but SlavesChanged fires on the
        /// changed master's grouping only when the batch ends; e.g. adding masters A, B and C with
        /// flags true, true, false raises MastersChanged three times and SlavesChanged once, on C's
        /// grouping.
        /// </summary>
        private void NotifyGroupingChanged(GenericFunction changedMaster, bool moreMasterChangesToFollow)
        {
            MastersChanged?.Invoke(this, EventArgs.Empty);
            if (!moreMasterChangesToFollow)
            {
                (changedMaster.GenericGrouping as GroupingAwareGenericGrouping).SlavesChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void MasterAdded(GenericFunction newMaster, bool moreMasterChangesToFollow = false)
        {
            NotifyGroupingChanged(newMaster, moreMasterChangesToFollow);
        }

        protected override void MasterRemoved(GenericFunction masterRemoved, bool moreMasterChangesToFollow = false)
        {
            NotifyGroupingChanged(masterRemoved, moreMasterChangesToFollow);
        }

        protected override ValueEventArgs GetUngroupedValue(ValueEventArgs masterDisplayVal, ValueEventArgs masterDisplayValWhenGrouped, ValueEventArgs desiredDisplayVal, bool respectLockout)
        {
            return desiredDisplayVal;
        }

        protected override ValueEventArgs GetDisplayValue(ValueEventArgs masterDisplayVal, ValueEventArgs masterDisplayValWhenGrouped, ValueEventArgs preGroupingVal)
        {
            return preGroupingVal;
        }
    }
}
