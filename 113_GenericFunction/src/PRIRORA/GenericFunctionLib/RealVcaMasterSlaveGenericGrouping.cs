/*
 * Real-valued grouping with two modes set by slaveShowsMasterOffsetMode. In offset mode, the
 * slave's display value is its ungrouped value plus the master's display value, and the inverse
 * subtracts it, subject to lockout. In absolute mode, values pass through unchanged, and the
 * master's level is added only through AddUndisplayedVcaOffset. A master can be disabled as a VCA,
 * which changes what that offset adds. When AutoNullMasterAssignments is on, adding or removing a
 * master shifts the slave's ungrouped value so that the slave's total stays the same.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class RealVcaMasterSlaveGenericGrouping : MasterSlaveGenericGrouping, IHasMasterLevelGroupLockout
    {
        private readonly MasterLevelGroupLockout masterLevelGroupLockout;
        /// <summary>
        /// Not readonly, because SetSlaveShowsMasterOffsetMode changes it at run time.
        /// </summary>
        private bool slaveShowsMasterOffsetMode;
        /// <summary>
        /// Read only by SlaveUngroupedValueRequiredByGroupChange, which the base calls from
        /// AddMaster with preserveValue and from RemoveMaster.
        /// </summary>
        private bool autoNullMasterAssignments;
        /// <summary>
        /// Slaves read this through their master's grouping in AddUndisplayedVcaOffset.
        /// </summary>
        private bool disabledAsVcaMaster;

        public RealVcaMasterSlaveGenericGrouping(RealGenericFunction realGenericFunction, bool slaveShowsMasterOffsetMode, MasterLevelGroupLockout masterLevelGroupLockout = null)
            : base(realGenericFunction)
        {
            this.masterLevelGroupLockout = masterLevelGroupLockout;
            this.slaveShowsMasterOffsetMode = slaveShowsMasterOffsetMode;
        }

        public bool AutoNullMasterAssignments
        {
            get => autoNullMasterAssignments;
            set => autoNullMasterAssignments = value;
        }

        /// <summary>
        /// Controls lockout of slaves from the groups of masters
        /// </summary>
        public MasterLevelGroupLockout MasterLevelGroupLockout => masterLevelGroupLockout;

        public bool DisabledAsVcaMaster => disabledAsVcaMaster;

        public void SetSlaveShowsMasterOffsetMode(bool slaveShowsMasterOffset, bool refreshDisplayValue = true)
        {
            slaveShowsMasterOffsetMode = slaveShowsMasterOffset;
            // With false, only the mode changes, and the outputs keep their old value until the
            // next refresh.
            if (refreshDisplayValue)
            {
                GenericFunction.RefreshOutputs();
            }
        }

        public void SetDisabledAsVcaMaster(bool disabledAsVcaMaster)
        {
            this.disabledAsVcaMaster = disabledAsVcaMaster;
            // Refreshes only this function's outputs.
            GenericFunction.RefreshOutputs();
        }

        protected override ValueEventArgs GetUngroupedValue(ValueEventArgs masterDisplayVal, ValueEventArgs masterDisplayValWhenGrouped, ValueEventArgs desiredDisplayVal, bool respectLockout)
        {
            // The as-casts give null for values that are not real, and reading RealValue from that
            // null would throw; in absolute mode slaveVal is returned as it is.
            var masterVal = masterDisplayVal as RealValueEventArgs;
            var slaveVal = desiredDisplayVal as RealValueEventArgs;
            
            if (slaveShowsMasterOffsetMode)
            {
                if (respectLockout && masterLevelGroupLockout != null
                    && masterLevelGroupLockout.MasterLevelBlocksSlaveMoves(masterVal.RealValue))
                {
                    return null;
                }
                // Example: a desired display of -5 with the master at -10 gives an ungrouped 5,
                // since display equals ungrouped plus master.
                return new RealValueEventArgs(slaveVal.RealValue - masterVal.RealValue);
            }
            // In absolute mode there is no lockout check and the value passes straight through.
            return slaveVal;
        }

        protected override ValueEventArgs GetDisplayValue(ValueEventArgs masterDisplayVal, ValueEventArgs masterDisplayValWhenGrouped, ValueEventArgs preGroupingVal)
        {
            var masterVal = masterDisplayVal as RealValueEventArgs;
            var slaveVal = preGroupingVal as RealValueEventArgs;
            
            if (slaveShowsMasterOffsetMode)
            {
                // Example: an ungrouped 5 with the master at -10 shows -5.
                return AddValues(masterVal, slaveVal);
            }
            return preGroupingVal;
        }

        private RealValueEventArgs AddValues(RealValueEventArgs masterVal, RealValueEventArgs slaveVal)
        {
            return new RealValueEventArgs(slaveVal.RealValue + masterVal.RealValue);
        }

        protected override ValueEventArgs AddUndisplayedVcaOffset(GenericFunction masterGenericFunction, ValueEventArgs displayVal)
        {
            var slaveVal = displayVal as RealValueEventArgs;
            // A master whose grouping is not of this type counts as live. Example: an absolute
            // slave at 2 under a live master at 3 gives 5, while an offset slave already includes
            // the master and is kept.
            if (!((masterGenericFunction.GenericGrouping as RealVcaMasterSlaveGenericGrouping)?.DisabledAsVcaMaster ?? false))
            {
                if (slaveShowsMasterOffsetMode)
                {
                    // slave is offset from master, and master vca is live
                    return displayVal;
                }

                // slave is absolute, and master vca is live
                var masterValue = masterGenericFunction.CurrentDisplayValue as RealValueEventArgs;
                return AddValues(masterValue, slaveVal);
            }

            if (slaveShowsMasterOffsetMode)
            {
                // slave is offset from master, and master vca is disabled
                var masterValue = masterGenericFunction.CurrentUngroupedValue as RealValueEventArgs;
                // Example: an offset slave at 5 whose disabled master has an ungrouped value of 3
                // gives 2.
                return AddValues(new RealValueEventArgs(masterValue.RealValue * -1), slaveVal);
            }
            
            // slave is absolute, and master vca is disabled
            return slaveVal;   // no change to slave
        }

        protected override ValueEventArgs SlaveUngroupedValueRequiredByGroupChange(GroupingAction action, ValueEventArgs masterVal, ValueEventArgs slaveUngroupedVal)
        {
            // Off by default, in which case the slave's ungrouped value stays as it is.
            if (!AutoNullMasterAssignments)
            {
                return null;
            }

            RealValueEventArgs m = (RealValueEventArgs)masterVal;
            RealValueEventArgs s = (RealValueEventArgs)slaveUngroupedVal;
            // Adding a master at 6 to a slave with an ungrouped 10 gives 4, and removing it gives
            // 16, so the slave's ungrouped value plus the master stays the same.
            double delta = (action == GroupingAction.Add? 1.0 : -1.0) * m.RealValue;
            return new RealValueEventArgs(s.RealValue - delta);
        }
    }
}
