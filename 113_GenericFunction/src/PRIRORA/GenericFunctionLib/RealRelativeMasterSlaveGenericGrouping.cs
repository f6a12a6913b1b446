/*
 * Base class for real-valued relative groupings. It unwraps the three RealValueEventArgs, lets a
 * subclass apply or remove the master's relative effect on a double, and wraps the result. Lockout
 * is checked only when finding the ungrouped value, and only if respectLockout is set and a
 * lockout object was given. A master level that blocks slave moves then returns null, so the slave
 * cannot be moved. Grouped display values are always computed, even during lockout.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public abstract class RealRelativeMasterSlaveGenericGrouping : MasterSlaveGenericGrouping, IHasMasterLevelGroupLockout
    {
        private readonly MasterLevelGroupLockout masterLevelGroupLockout;

        protected RealRelativeMasterSlaveGenericGrouping(
                RealGenericFunction realGenericFunction,
                MasterLevelGroupLockout masterLevelGroupLockout)
                : base(realGenericFunction, true)
        {
            this.masterLevelGroupLockout = masterLevelGroupLockout;
        }

        /// <summary>
        /// Controls lockout of slaves from the groups of masters
        /// </summary>
        public MasterLevelGroupLockout MasterLevelGroupLockout => masterLevelGroupLockout;

        protected override ValueEventArgs GetUngroupedValue(ValueEventArgs masterDisplayVal, ValueEventArgs masterDisplayValWhenGrouped, ValueEventArgs desiredDisplayVal, bool respectLockout)
        {
            // The direct casts throw if any value is not a RealValueEventArgs.
            var masterVal = ((RealValueEventArgs)masterDisplayVal).RealValue;
            if (respectLockout && (masterLevelGroupLockout != null) && masterLevelGroupLockout.MasterLevelBlocksSlaveMoves(masterVal))
            {
                return null;
            }
            // The subclass receives the desired display value, the master's current value and the
            // master's value at grouping time, in that order.
            return new RealValueEventArgs(RemoveRelativeGrouping(((RealValueEventArgs)desiredDisplayVal).RealValue, masterVal, ((RealValueEventArgs)masterDisplayValWhenGrouped).RealValue));
        }

        protected override ValueEventArgs GetDisplayValue(ValueEventArgs masterDisplayVal, ValueEventArgs masterDisplayValWhenGrouped, ValueEventArgs preGroupingVal)
        {
            // No lockout check here, so the display value always follows the master.
            return new RealValueEventArgs(ApplyRelativeGrouping(((RealValueEventArgs)preGroupingVal).RealValue, ((RealValueEventArgs)masterDisplayVal).RealValue, ((RealValueEventArgs)masterDisplayValWhenGrouped).RealValue));
        }

        protected abstract double ApplyRelativeGrouping(double ungroupedSlave, double currentMaster, double masterWhenGrouped);
        protected abstract double RemoveRelativeGrouping(double groupedSlave, double currentMaster, double masterWhenGrouped);
    }
}
