/*
 * Two pass-through groupings. NoGenericGrouping returns the desired value unchanged and sends the
 * ungrouped value straight to SearchAction. NoGroupingMasterSlaveGenericGrouping keeps the
 * master/slave links and the pushing to slaves, but its per-master hooks change nothing, so
 * grouped and ungrouped values are equal.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class NoGenericGrouping : GenericGrouping
    {
        public NoGenericGrouping(GenericFunction genericFunction)
            : base(genericFunction)
        {
        }

        /// <summary>
        /// No grouping, so simply return the desired output
        /// </summary>
        /// <param name="desiredDisplayVal"></param>
        /// <param name="respectLockout"></param>
        /// <returns></returns>
        public override ValueEventArgs FindUngroupedVal(ValueEventArgs desiredDisplayVal, bool respectLockout = true)
        {
            return desiredDisplayVal;
        }

        /// <summary>
        /// No grouping, so simply apply the ungrouped value as the grouped value
        /// </summary>
        /// <param name="ungroupedVal"></param>
        public override void ProcessGrouping(ValueEventArgs ungroupedVal)
        {
            // Unlike the master/slave version, nothing is passed on to other functions.
            GenericFunction.SearchAction(ungroupedVal);
        }

        public override ValueEventArgs ApplyUndisplayedVcaGrouping(ValueEventArgs displayVal)
        {
            // There are no masters, so there is no offset to add.
            return displayVal;
        }
    }

    public class NoGroupingMasterSlaveGenericGrouping : MasterSlaveGenericGrouping
    {
        /// <summary>
        /// Uses the base defaults: multiple masters are allowed and the slave is not linked to the
        /// master's ungrouped value.
        /// </summary>
        public NoGroupingMasterSlaveGenericGrouping(GenericFunction genericFunction)
            : base(genericFunction)
        {
        }

        protected override ValueEventArgs GetUngroupedValue(ValueEventArgs masterDisplayVal, ValueEventArgs masterDisplayValWhenGrouped, ValueEventArgs desiredDisplayVal, bool respectLockout)
        {
            // Never returns null, so no master can stop FindUngroupedVal.
            return desiredDisplayVal;
        }

        protected override ValueEventArgs GetDisplayValue(ValueEventArgs masterDisplayVal, ValueEventArgs masterDisplayValWhenGrouped, ValueEventArgs preGroupingVal)
        {
            return preGroupingVal;
        }
    }
}
