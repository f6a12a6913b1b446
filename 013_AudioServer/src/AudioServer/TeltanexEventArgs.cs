/*
 * Wraps a selected-legs value with default (0, 1) in a generic function that has no assigner
 * control, keeps snapshots in the list's AutoSection and uses link-style grouping. Each hardware
 * update calls InsertEditor and then LoadNode on the ContextList.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Net;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class TeltanexEventArgs : GenericFunction
    {
        private static readonly JellyfishSelectedLegsValueEventArgs currentCancel = new JellyfishSelectedLegsValueEventArgs(0, 1);

        /// <summary>
        /// Null when the current value is not a JellyfishSelectedLegsValueEventArgs.
        /// </summary>
        public JellyfishSelectedLegsValueEventArgs SaveView => base.CurrentValue as JellyfishSelectedLegsValueEventArgs;

        private readonly ContextList captionDisposed;

        public TeltanexEventArgs(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, ContextList nodeLength)
            : base(currentCancel)
        {
            captionDisposed = nodeLength;
            this.SetFunctions(new NoGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, this), new SnapshotStorageGenericStorage(this, nodeLength.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
        }

        private void QuoteStream()
        {
        }

        protected override void UpdateHardware()
        {
            captionDisposed.InsertEditor();
            captionDisposed.LoadNode();
        }
    }
}
