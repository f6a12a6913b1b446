/*
 * Defines a real-valued control for a ReferenceEditor block. It starts at 50 and passes the 0.0 to
 * 100.0 pair to the base. It is exposed as a knob displayed as a real number with its own short
 * and long legends, keeps offset snapshots in the block's AutoSection and groups by relative
 * offset. Each hardware update traces the value and then calls the block's RemoveNetwork.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using TraceEventType = System.Diagnostics.TraceEventType;

namespace AudioServer
{
    class AddinInvoker : RealGenericFunction
    {
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(50);
        private readonly ReferenceEditor _vhdBlock;
        private static readonly string[] _alternateLegend = { "Dpth", "Depth" };
        /// <summary>
        /// vhdBlock must be non-null, because its AutoSection is read while the storage object is
        /// built.
        /// </summary>
        public AddinInvoker(string name, int regular, AssignerRegularity regularity, int index, ReferenceEditor vhdBlock)
            : base(DefaultValue, 0.0, 100.0, Double.NaN, Double.NaN, false) 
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
            ReferenceEditor.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "VhdEffectFunction: Update Hardware called with value {0}", CurrentRealValue);
            _vhdBlock.RemoveNetwork();
        }
        #endregion
    }
}
