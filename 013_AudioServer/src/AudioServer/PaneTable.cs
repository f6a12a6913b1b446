    /*
     * Boolean switch with no storage and relative master/slave grouping; its state is read through
     * ExitFile, and each hardware update makes the given ConfigResolver run AddTextFile.
     */
    using PRIRORA.AudioEngineLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer {
    internal class PaneTable
        : BoolGenericFunction {
        private readonly ConfigResolver uriHandleAndreasonCount;
        /// <summary>
        /// Legend strings for the switch, shared by all instances.
        /// </summary>
        private static readonly string[] nextUri = new[] {"LkLv", "LockToLive", "Lock To Live Input"};

        #region Constructors and Destructors
        public PaneTable(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords,
                                     ConfigResolver activeNames)
            : base(BoolValueEventArgs.False, false) {
            // UpdateHardware calls the resolver without a null check, so a resolver must be
            // supplied.
            PriroraAssert.Assert (activeNames != null, "recordReturnSection is null.");
            SetFunctions (new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, this),
                      new NoGenericStorage(this),
                      new BoolRelativeMasterSlaveGenericGrouping(this));
            uriHandleAndreasonCount = activeNames;
        }
        #endregion

        /// <summary>
        /// Reports the current switch state, which is false until changed.
        /// </summary>
        public bool ExitFile {
            get { return CurrentBoolValue.BoolValue; }
        }

        #region Overrides of BoolGenericFunction
        protected override void UpdateHardware() {
            uriHandleAndreasonCount.AddTextFile();
        }
        #endregion
    }
}
