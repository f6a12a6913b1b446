/*
 * Holds the mix knob used by DirectoryManager, and four controls bound to a
 * PitchShifterProcessingBlock or a PitchShifterPitchFunction. The knob classes follow one pattern.
 * A static value object and a range go to RealGenericFunction, and SetFunctions wires an assigner,
 * storage and grouping. UpdateHardware then logs and calls one method on the owning block, which
 * reads the control back. AspectStack also snaps small values to zero before calling its block,
 * and IconType passes real input straight to a pitch function with no storage or grouping.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.RalneRen.Platform;
using PRIRORA.RalneRen.Platform.SettingsViewer;


namespace AudioServer {
    #region Mix

    /// <summary>
    /// Mix knob limited to 0 and 100 with percent display; its update calls
    /// DirectoryManager.RebuildPartition, which turns the dial into a 0 to 1 mix.
    /// </summary>
    internal class ToolboxOptions : RealGenericFunction {
        private readonly DirectoryManager       valuesToken;
        /// <summary>
        /// Static value object of 100, shared by all instances and passed to the base ahead of the
        /// limits.
        /// </summary>
        private static   RealValueEventArgs optionsToken = new RealValueEventArgs(100);


        public ToolboxOptions(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, DirectoryManager activeNames)
            : base(optionsToken,
                   0, 100, double.NaN, double.NaN, false) {

            this.valuesToken = activeNames;

            this.SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsPercent, StandardLegends.FxMixLegends, this),
                              new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection, default(bool?)),
                              new OffsetRelativeMasterSlaveGenericGrouping(this));

        }

        private void DeployAssistant() {
        }

        /// <summary>
        /// Logs under the ping-pong trace source, then the manager reads CurrentRealValue back
        /// instead of receiving it.
        /// </summary>
        protected override void UpdateHardware() {

            DirectoryManager.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                                "PingPongDelayMixFunction: Update Hardware called with value {0}",
                                this.CurrentRealValue.RealValue);

            this.valuesToken.RebuildPartition();
        }

    }

    #endregion


    #region Feedback

    /// <summary>
    /// Pitch-shifter knob limited to 0 and 200 and displayed as a delay; colorEnabled, 1.0 unless
    /// given, goes to the base and is kept as the snap threshold used in UpdateHardware.
    /// </summary>
    internal class AspectStack : RealGenericFunction {
        private static RealValueEventArgs optionsToken = new RealValueEventArgs(0);
        private PitchShifterProcessingBlock valuesToken;
        private double activeVersionAndreasonCount;

        /// <summary>
        /// This constructor takes the int before the AssignerRegularity, and the two are swapped
        /// back when passed to the assigner, so the assigner gets the same order as in the
        /// DirectoryManager controls.
        /// </summary>
        public AspectStack(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, PitchShifterProcessingBlock activeNames, double colorEnabled=1.0)
            : base(optionsToken,
                   0, 200, colorEnabled, double.NaN, false) {

            this.valuesToken = activeNames;
            this.activeVersionAndreasonCount = colorEnabled;

            this.SetFunctions(new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, DisplayAs.DisplayAsDelay, StandardLegends.FxDelayLegends, this),
                              new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection, default(bool?)), 
                              new OffsetRelativeMasterSlaveGenericGrouping(this));

        }

        private void DeployAssistant() {
        }

        protected override void UpdateHardware() {
            // Logs the CurrentRealValue object before any reset, so the trace shows the value as
            // it arrived.
            PitchShifterProcessingBlock.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                                "PitchShifterDelayFunction: Update Hardware called with value {0}",
                                this.CurrentRealValue);

            // Values strictly between 0 and the threshold are forced to 0: with the default 1.0 a
            // value of 0.5 becomes 0, while 0 and 1.0 are kept. PrintAction runs either way, after
            // any reset.
            if (this.CurrentRealValue.RealValue < this.activeVersionAndreasonCount && this.CurrentRealValue.RealValue > 0) {
                this.SetValue(new RealValueEventArgs(0), false);
            }

            this.valuesToken.PrintAction();
        }


    }

    /// <summary>
    /// Pitch-shifter feedback knob with the same -90 to 90 limits and legends as CommandContext;
    /// its update goes to the block's IncreaseProcess.
    /// </summary>
    internal class MenuStream : RealGenericFunction {
        private static RealValueEventArgs optionsToken = new RealValueEventArgs(0);
        private PitchShifterProcessingBlock valuesToken;

        public MenuStream(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, PitchShifterProcessingBlock activeNames)
            : base(optionsToken,
                   -90, 90, double.NaN, double.NaN, false) {

            this.valuesToken = activeNames;

            this.SetFunctions(new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, DisplayAs.DisplayAsPercent,
                              StandardLegends.FeedbackLegends, this),
                              new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection, default(bool?)), 
                              new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private void DeployAssistant() {
        }


        protected override void UpdateHardware() {
            PitchShifterProcessingBlock.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                                "PitchShifterFeedbackFunction: Update Hardware called with value {0}",
                                this.CurrentRealValue);

            this.valuesToken.IncreaseProcess();
        }
    }
    #endregion


    #region Width

    /// <summary>
    /// Pitch-shifter knob limited to 0 and 100 that uses the mix legends and calls the block's
    /// RebuildPartition; its static value object is 100.
    /// </summary>
    internal class TreeNodeResolver : RealGenericFunction {
        private static RealValueEventArgs optionsToken = new RealValueEventArgs(100);
        private PitchShifterProcessingBlock valuesToken;

        public TreeNodeResolver(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, PitchShifterProcessingBlock activeNames)
            : base(optionsToken,
                   0, 100, double.NaN, double.NaN, false) {

            this.valuesToken = activeNames;

            this.SetFunctions(new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, DisplayAs.DisplayAsPercent,
                              StandardLegends.FxMixLegends, this), 
                              new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection, default(bool?)),
                              new OffsetRelativeMasterSlaveGenericGrouping(this));
            
        }

        private void DeployAssistant() { }


        protected override void UpdateHardware() {
            PitchShifterProcessingBlock.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                                "PitchShifterMixFunction: Update Hardware called with value {0}",
                                this.CurrentRealValue);

            this.valuesToken.RebuildPartition();
        }


    }

    #endregion    



    /// <summary>
    /// Derives directly from RealAssignerFunction rather than from a generic function, with
    /// semitone-interval display and limits of -0.499 and 0.499 taken from its two constants.
    /// </summary>
    internal class IconType : RealAssignerFunction {
        public const double lastLogAndreasonCount = -0.499;
        public const double timerPositionAndreasonCount = 0.499;
        private readonly PitchShifterPitchFunction lineHeaderAndreasonCount;

        public IconType(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, PitchShifterPitchFunction activeNames)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsSemitonePitchInterval, 0, lastLogAndreasonCount, timerPositionAndreasonCount, double.NaN, double.NaN, double.NaN, double.NaN, InputValidity.InputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.White, false, 1.0, ScaleType.Linear, 1) {
            this.lineHeaderAndreasonCount = activeNames;
        }

        /// <summary>
        /// Only real-valued input is acted on; any other ValueEventArgs fails the as cast and is
        /// ignored, and the real value goes unchanged to ClearView on the pitch function given to
        /// the constructor.
        /// </summary>
        protected override void Input(ValueEventArgs e) {
            RealValueEventArgs keysAndreasonCount = e as RealValueEventArgs;
            if (keysAndreasonCount != null) {
                lineHeaderAndreasonCount.ClearView(keysAndreasonCount.RealValue);
            }
        }
    }
}
