/*
 * Defines an on/off switch for a ReferenceEditor block that starts false, keeps plain snapshots in
 * the block's AutoSection and follows a link-to-master grouping. Each hardware update traces the
 * current value and then calls the block's ResolveStub.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using TraceEventType = System.Diagnostics.TraceEventType;

namespace AudioServer
{
    class VhdClipFunction : BoolGenericFunction
    {
        static BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;
        private readonly ReferenceEditor _vhdBlock;
        private static readonly string[] _alternateLegend = { "Clip", "Clip 0dB" };
        /// <summary>
        /// vhdBlock is stored first and must be non-null, since _vhdBlock.AutoSection is read when
        /// the storage object is built.
        /// </summary>
        public VhdClipFunction(string name, int regular, AssignerRegularity regularity, int index, ReferenceEditor vhdBlock)
            : base(DefaultValue, false) 
        { 
            _vhdBlock = vhdBlock;
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, index, _alternateLegend, this),
                new SnapshotStorageGenericStorage(this, _vhdBlock.AutoSection), 
                new LinkToMasterSlaveGenericGrouping(this) 
            );
        }

        #region Private Methods
        protected override void UpdateHardware()
        {
            ReferenceEditor.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "VhdClipFunction: Update Hardware called with value {0}", CurrentBoolValue);
            _vhdBlock.ResolveStub();
        }
        #endregion
    }
}
