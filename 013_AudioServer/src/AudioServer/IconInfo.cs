/*
 * Real-valued trim control, shown as a gain knob on a linear scale, with offset snapshot storage
 * in the TextFileToken's docking pane auto section and offset relative master/slave grouping. Each
 * hardware update calls ReduceForm on the token, and ToString names the function through its
 * assigner function.
 */
using System;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer {
    internal class IconInfo
        : PRIRORA.GenericFunctionLib.RealGenericFunction {
        public const double logInstanceAndreasonCount = -60;
        public const double propStoreSetAndreasonCount = 60;
        public const double pathHandleAndreasonCount = 24;
        public const double previousFontAndreasonCount = 0.2;
        public const double previousNodeAndreasonCount = -40;
        public const double urlIDAndreasonCount = 24;
        public const double firstKeywordsAndreasonCount = 0.375;
        /// <summary>
        /// Default legends, used when the constructor gets none.
        /// </summary>
        public static readonly string[] versionHandleAndreasonCount = new[] {"Trim", "Digital Trim"};
        private readonly TextFileToken currentPath;

        #region Constructors and Destructors
        /// <summary>
        /// The initial value and the two following doubles go to the base as its first three
        /// arguments; the next two base arguments are NaN and the last is false.
        /// </summary>
        public IconInfo(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords,
                                    RealValueEventArgs activeNames, TextFileToken colorEnabled, double reasonInstance, double keywords,
                                    double firstId = 1d,
                                    string[] parentData = null)
            : base(activeNames, reasonInstance, keywords, double.NaN, double.NaN, false) {
            // firstId, which defaults to 1, is handed to the knob function after the scale type,
            // and display units stay unknown. Legends fall back to versionHandleAndreasonCount
            // when parentData is null.
            SetFunctions(new ActionLinkableKnobGenericAssignerFunction(new FunctionId(nameToken, reasonCount, syncObjectLength, activeKeywords), DisplayAs.DisplayAsGain,
                                                                               parentData ?? versionHandleAndreasonCount, this, false, ScaleType.Linear, firstId,
                                                                             DisplayUnits.DisplayUnitsUnknown), new OffsetRealSnapshotStorageGenericStorage(this, colorEnabled.EnableDockingPane.AutoSection),
                                 new OffsetRelativeMasterSlaveGenericGrouping(this));
            currentPath = colorEnabled;
        }
        #endregion

        #region Overrides of RealGenericFunction
        protected override void UpdateHardware() {
            currentPath.ReduceForm();
        }
        #endregion

        #region Overrides of Object
        public override string ToString() {
            // The text after the prefix comes from the assigner function's own ToString.
            return string.Format("InputTrimFunction {0}", GenericAssignerFunction);
        }
        #endregion
    }
}
