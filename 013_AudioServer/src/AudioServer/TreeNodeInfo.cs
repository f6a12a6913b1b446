/*
 * Defines a real-valued control for a ReferenceEditor block that starts at 0 and passes the 0.0 to
 * 100.0 pair to the base. It is a knob displayed as a real number with its own legends, keeps
 * offset snapshots in the block's AutoSection, groups by relative offset, and calls the block's
 * CleanForm on each hardware update without tracing.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
    class TreeNodeInfo : RealGenericFunction
    {
        private static readonly string[] _alternateLegend = { "Drv", "Drive" };
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0);
        private readonly ReferenceEditor _vhdBlock;
        public TreeNodeInfo(string name, int regular, AssignerRegularity regularity, int index, ReferenceEditor vhdBlock)
            : base(DefaultValue,0.0, 100.0, Double.NaN, Double.NaN, false) 
        { 
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.DisplayAsReal, _alternateLegend, this, false),
                new OffsetRealSnapshotStorageGenericStorage(this, vhdBlock.AutoSection), 
                new OffsetRelativeMasterSlaveGenericGrouping(this) 
            );
            _vhdBlock = vhdBlock;
        }

        #region Private Methods
        protected override void UpdateHardware()
        {
            _vhdBlock.CleanForm();
        }
        #endregion
    }
}
