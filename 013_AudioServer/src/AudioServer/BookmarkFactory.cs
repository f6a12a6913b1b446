/*
 * Defines a real-valued control for a ReferenceEditor block that starts at 0 and passes the -24.0
 * to 0.0 pair to the base, so the default sits at the top of that pair. It is a percent knob using
 * the standard FX output gain legends, stores offset snapshots in the block's AutoSection, groups
 * relatively, and traces each hardware update before calling SelectQueue.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;
using TraceEventType = System.Diagnostics.TraceEventType;

namespace AudioServer
{
    class BookmarkFactory : RealGenericFunction
    {
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0);
        private readonly ReferenceEditor _vhdBlock;
        /// <summary>
        /// vhdBlock must not be null, since its AutoSection is read during construction.
        /// </summary>
        public BookmarkFactory(string name, int regular, AssignerRegularity regularity, int index, ReferenceEditor vhdBlock)
            : base(DefaultValue, -24.0, 0.0, Double.NaN, Double.NaN, false) 
        { 
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.DisplayAsPercent, StandardLegends.FxOutputGainLegends, this, false),
                new OffsetRealSnapshotStorageGenericStorage(this, vhdBlock.AutoSection), 
                new OffsetRelativeMasterSlaveGenericGrouping(this) 
            );
            _vhdBlock = vhdBlock;
        }

        #region Private Methods
        protected override void UpdateHardware()
        {
            ReferenceEditor.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "VhdOutGainFunction: Update Hardware called with value {0}", CurrentRealValue);
            _vhdBlock.SelectQueue();
        }
        #endregion
    }
}
