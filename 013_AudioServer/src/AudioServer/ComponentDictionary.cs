/*
 * Boolean switch function with no storage and relative master/slave grouping, whose value is read
 * through ExitFile and whose hardware updates ask the given ConfigResolver to run BuildOutline.
 */
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer {
    internal class ComponentDictionary
        : BoolGenericFunction {

        private readonly ConfigResolver uriHandleAndreasonCount;
        /// <summary>
        /// Legend strings handed to the switch assigner function, shared by all instances.
        /// </summary>
        private static readonly string[] nextUri = new[] { "LkRh", "LockToRehearsal", "Lock To Rehearsal Input" };

        #region Constructors and Destructors
        public ComponentDictionary(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords,
                                   ConfigResolver activeNames)
            : base(BoolValueEventArgs.False, false) {
            // The resolver is required, because UpdateHardware calls it without a null check.
            PriroraAssert.Assert(activeNames != null, "recordReturnSection is null.");
            SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords,
                                                nextUri, this),
                new NoGenericStorage(this),
                new BoolRelativeMasterSlaveGenericGrouping(this));
            uriHandleAndreasonCount = activeNames;
        }
        #endregion

        /// <summary>
        /// Current switch state, which starts false from the value given to the base.
        /// </summary>
        public bool ExitFile {
            get { return CurrentBoolValue.BoolValue; }
        }

        #region Overrides of BoolGenericFunction
        protected override void UpdateHardware() {
            uriHandleAndreasonCount.BuildOutline();
        }
        #endregion
    }
}
