/*
 * Action-linkable boolean switch, snapshot-stored in the TextFileToken's auto section and link-to
 * grouped, that also drives a GroupHelper connection. The helper is connected only while the
 * switch is on and the function is enabled, and both hardware updates and SplitTeltanex recompute
 * that state.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer {
    internal class WindowLoader
        : BoolGenericFunction {

        private static readonly string[] nextUri = new[] { "MS", "MS Decode" };
        private static readonly BoolValueEventArgs logEnabled = BoolValueEventArgs.False;
        private readonly TextFileToken currentPath;
        private readonly GroupHelper categoryCollectionAndreasonCount;
        /// <summary>
        /// Enable flag, true from construction; SplitTeltanex changes it together with the
        /// assigner's validity.
        /// </summary>
        private bool namesListAndreasonCount;

        #region Constructors and Destructors
        public WindowLoader(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords,
                                   TextFileToken activeNames, GroupHelper colorEnabled)
            : base(logEnabled, false) {
            categoryCollectionAndreasonCount = colorEnabled;
            namesListAndreasonCount = true;
            SetFunctions(new ActionLinkableSwitchGenericAssignerFunction(new FunctionId(nameToken, reasonCount, syncObjectLength, activeKeywords),
                                                                  nextUri, this),
                                 new SnapshotStorageGenericStorage(this, activeNames.EnableDockingPane.AutoSection),
                                 new LinkToMasterSlaveGenericGrouping(this));
            currentPath = activeNames;
        }
        #endregion

        #region Overrides of BoolGenericFunction
        protected override void UpdateHardware() {
            // ReduceForm runs first, and then the connection is recomputed from the current value.
            currentPath.ReduceForm();
            GenerateReference();
        }
        #endregion

        /// <summary>
        /// Sets validity and the flag to the same value, then recomputes the connection; for
        /// example, passing false disconnects the helper even while the switch is on.
        /// </summary>
        public void SplitTeltanex(bool nameToken) {
            ((DisableableAssignerFunction) GenericAssignerFunction).SetValidity(nameToken);
            namesListAndreasonCount = nameToken;
            GenerateReference();
        }

        private void GenerateReference() {
            // Both must hold: the switch on with the flag false gives false, and the switch on
            // with the flag true gives true.
            bool connected = CurrentBoolValue.BoolValue && namesListAndreasonCount;
            // With a null helper, nothing is called.
            categoryCollectionAndreasonCount?.ChangeConnection(connected);
        }
    }
}
