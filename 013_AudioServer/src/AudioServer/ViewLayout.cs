/*
 * Action-linkable boolean switch whose legends come from the caller. Its state is stored in
 * snapshots of the TextFileToken's docking pane auto section and grouped with link-to master/slave
 * grouping, and every hardware update calls ReduceForm on the token.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer {
    internal class ViewLayout
        : BoolGenericFunction {
        private static readonly BoolValueEventArgs logEnabled = BoolValueEventArgs.False;
        private readonly TextFileToken currentPath;

        #region Constructors and Destructors
        /// <summary>
        /// activeNames is passed straight through as the switch legends; the token's auto section
        /// is read here, so the token must be non-null.
        /// </summary>
        public ViewLayout(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords,
                                        string[] activeNames,
                                        TextFileToken colorEnabled)
            : base(logEnabled, false) {
            SetFunctions(new ActionLinkableSwitchGenericAssignerFunction(new FunctionId(nameToken, reasonCount, syncObjectLength, activeKeywords),
                                                              activeNames, this),
                                 new SnapshotStorageGenericStorage(this, colorEnabled.EnableDockingPane.AutoSection),
                                 new LinkToMasterSlaveGenericGrouping(this));
            currentPath = colorEnabled;
        }
        #endregion

        #region Overrides of BoolGenericFunction
        protected override void UpdateHardware() {
            currentPath.ReduceForm();
        }
        #endregion
    }
}
