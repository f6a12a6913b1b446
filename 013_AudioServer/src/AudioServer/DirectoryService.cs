/*
 * Boolean link switch whose state is stored in snapshots of the given processing block's auto
 * section and grouped through link-to master/slave grouping. Hardware updates touch no hardware
 * here; they raise sessionPositionAndreasonCount with the current value, so subscribers carry out
 * the change.
 */
using System;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;
    using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer {
    internal class DirectoryService : BoolGenericFunction {
        private static readonly string[] nextUri = new[] {"Link"};

        public DirectoryService(string nameToken,
                                                BoolValueEventArgs reasonCount,
                                                ProcessingBlock syncObjectLength)
            : base(reasonCount, false) {
            // Regularity and regular number come from the processing block, with zero as the last
            // id argument.
            SetFunctions (new SwitchGenericAssignerFunction(nameToken, syncObjectLength.Regularity, syncObjectLength.Regular, 0, nextUri, this),
                      new SnapshotStorageGenericStorage(this, syncObjectLength.AutoSection),
                      new LinkToMasterSlaveGenericGrouping(this));
        }

        #region Public Events
        public event EventHandler<BoolValueEventArgs> sessionPositionAndreasonCount;
        #endregion

        #region Event Handlers
        private void HideControl(BoolValueEventArgs nameToken) {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            EventHandler<BoolValueEventArgs> handler = sessionPositionAndreasonCount;
            if (handler != null) {
                handler (this, nameToken);
            }
        }
        #endregion

        #region Overrides of BoolGenericFunction
        protected override void UpdateHardware() {
            HideControl(CurrentBoolValue);
        }
        #endregion
    }
}
