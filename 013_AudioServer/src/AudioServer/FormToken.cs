/*
 * Defines a real-valued control for a ReferenceEditor block that starts at 0, the midpoint of the
 * -50.0 to 50.0 pair passed to the base. It appears as a knob displayed as a real number with its
 * own legends and keeps offset snapshots in the block's AutoSection. It groups by relative offset,
 * and on each hardware update it traces the value and calls the block's UpdateConfig.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;
using TraceEventType = System.Diagnostics.TraceEventType;

namespace AudioServer
{
    class FormToken : RealGenericFunction
    {
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0);
        private readonly ReferenceEditor _vhdBlock;
        private static readonly string[] _alternateLegend = { "Shpe", "Shape" };
        public FormToken( string name, int regular, AssignerRegularity regularity ,int index, ReferenceEditor vhdBlock)
            : base(DefaultValue,-50.0, 50.0, Double.NaN, Double.NaN, false) 
        {
            _vhdBlock = vhdBlock;
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.DisplayAsReal, _alternateLegend, this, false),
                new OffsetRealSnapshotStorageGenericStorage(this, _vhdBlock.AutoSection), 
                new OffsetRelativeMasterSlaveGenericGrouping(this) 
            );
        }

        #region Private Methods
        protected override void UpdateHardware()
        {
            ReferenceEditor.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "VhdCurveFunction: Update Hardware called with value {0}", CurrentRealValue);
            _vhdBlock.UpdateConfig();
        }
        #endregion
    }
}
