/*
 * Relative grouping that adds the master's change since grouping to the slave. For example, a
 * master grouped at 0 and now at 3 turns slave value 2 into 5, and removing the grouping subtracts
 * the 3 again.
 */
namespace PRIRORA.GenericFunctionLib
{
    public class OffsetRelativeMasterSlaveGenericGrouping : RealRelativeMasterSlaveGenericGrouping
    {
        public OffsetRelativeMasterSlaveGenericGrouping(RealGenericFunction realGenericFunction, MasterLevelGroupLockout masterLevelGroupLockout = null)
            : base(realGenericFunction, masterLevelGroupLockout)
        {
        }

        protected override double ApplyRelativeGrouping(double ungroupedSlave, double currentMaster, double masterWhenGrouped)
        {
            var masterDiff = currentMaster - masterWhenGrouped;
            return ungroupedSlave + masterDiff;
        }

        protected override double RemoveRelativeGrouping(double groupedSlave, double currentMaster, double masterWhenGrouped)
        {
            var masterDiff = currentMaster - masterWhenGrouped;
            // An infinite difference, such as a master now at negative infinity that was grouped
            // at 0, is traced, and the master's grouping-time value is returned in place of an
            // infinite slave value.
            if(double.IsInfinity(masterDiff))
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                    "OffsetRelativeMasterSlaveGenericGrouping.RemoveRelativeGrouping trapped infinity value for {0}.",
                    GenericFunction.GenericAssignerFunction.Id);
                return masterWhenGrouped;
            }
            return groupedSlave - masterDiff;
        }
    }
}
