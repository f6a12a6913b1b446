using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    /// <summary>
    /// Allows a slave function to read the grouping of the master function 
    /// to determine if a change to the master will affect the slave
    /// </summary>
    internal class GroupingAwareMasterSlaveGenericGrouping : MasterSlaveGenericGrouping
    {
        /// <summary>
        /// Raised by this grouping when it is the master and one of its slaves has had its last
        /// master change in a batch.
        /// </summary>
        public event EventHandler SlaveGroupsChangedEvent;
        /// <summary>
        /// Raised on every master add or remove, including those with more changes still to follow.
        /// </summary>
        public event EventHandler MasterGroupsChangedEvent;

        public GroupingAwareMasterSlaveGenericGrouping(GenericFunction groupingAwareGenericFunction)
            : base(groupingAwareGenericFunction, true, false)
        {
        }

        /// <summary>
        /// Both master added and master removed end here, so listeners cannot tell which of the two
        /// happened.
        /// </summary>
        private void MasterChanged(GenericFunction masterFunction, bool moreMasterChangesToFollow)
        {
            MasterGroupsChangedEvent?.Invoke(this, EventArgs.Empty);
            // Within a batch of master changes, the master only hears about the last one, so its
            // listeners react once per batch.
            if (!moreMasterChangesToFollow)
            {
                // To aid listeners, we really do want to fire the notify event on the *master group* since that 
                // is the key event in terms of assessing group availability of all functions. Otherwise they end up 
                // having to resubscribe when their own group changes. 
                var grouping = masterFunction.GenericGrouping as GroupingAwareMasterSlaveGenericGrouping;
                // A master whose grouping is of another type has no such event to raise.
                grouping?.SlaveGroupsChangedEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void MasterAdded(GenericFunction newMaster, bool moreMasterChangesToFollow = false)
        {
            MasterChanged(newMaster, moreMasterChangesToFollow);
        }

        protected override void MasterRemoved(GenericFunction masterRemoved, bool moreMasterChangesToFollow = false)
        {
            MasterChanged(masterRemoved, moreMasterChangesToFollow);
        }

        /// <summary>
        /// The desired value passes through unchanged, so the master's value never shifts this
        /// function's ungrouped value.
        /// </summary>
        protected override ValueEventArgs GetUngroupedValue(ValueEventArgs masterDisplayVal,
                                                            ValueEventArgs masterDisplayValWhenGrouped,
                                                            ValueEventArgs desiredDisplayVal,
                                                            bool respectLockout)
        {
            return desiredDisplayVal;
        }

        /// <summary>
        /// The displayed value is always the pre-grouping value, so grouping affects listeners
        /// only, never what is shown.
        /// </summary>
        protected override ValueEventArgs GetDisplayValue(ValueEventArgs masterDisplayVal,
                                                          ValueEventArgs masterDisplayValWhenGrouped,
                                                          ValueEventArgs preGroupingVal)
        {
            return preGroupingVal;
        }
    }
}
