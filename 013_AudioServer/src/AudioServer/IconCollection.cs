/*
 * Boolean polarity switch, shown with the standard polarity legends and action-linkable. Its state
 * is stored in the snapshot of the TextFileToken's docking pane auto section and grouped relative
 * master/slave, and every hardware update calls ReduceForm on that token.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer {
    internal class IconCollection
        : BoolGenericFunction {
        private static readonly BoolValueEventArgs logEnabled = BoolValueEventArgs.False;
        private readonly TextFileToken currentPath;

        /// <summary>
        /// The initial value defaults to false when none is given; the token must be non-null,
        /// since its auto section is read here.
        /// </summary>
        public IconCollection(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords,
                                    TextFileToken activeNames, BoolValueEventArgs colorEnabled = null)
            : base(colorEnabled ?? logEnabled, false) {
            SetFunctions(new ActionLinkableSwitchGenericAssignerFunction(new FunctionId(nameToken, reasonCount, syncObjectLength, activeKeywords), StandardLegends.PolarityLegends,
                                            this), new SnapshotStorageGenericStorage(this, activeNames.EnableDockingPane.AutoSection),
                                 new BoolRelativeMasterSlaveGenericGrouping(this));
            currentPath = activeNames;
        }

        #region Overrides of BoolGenericFunction
        protected override void UpdateHardware() {
            currentPath.ReduceForm();
        }
        #endregion
    }
}
