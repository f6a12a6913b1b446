/*
 * Connects a channel's compressor controls to a compressor processing object borrowed from the DSP
 * engine's pool. DynamicsProcessingBlock creates one generic function per parameter. The function
 * classes shown here call back from UpdateHardware into a matching Update method on the block,
 * which reads the current value, converts it and writes it to the CompProcess object while holding
 * a lock on cancelList. The object is allocated in DisposeMenu and returned in SaveFunction, and
 * every write is skipped while it is null. Threshold and ratio changes also recompute the
 * automatic make-up gain, which, when enabled, takes the place of the make-up knob's value and is
 * forced onto its display.
 */
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.UtilsLib.Ranges;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.DisplayUtils;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Compressor block for one channel. It owns the parameter functions and is the only code here
    /// that writes to the CompProcess fields; each write is made under the cancelList lock.
    /// </summary>
    internal class DynamicsProcessingBlock : SelectionType
    {
        /// <summary>
        /// Automatic make-up gain is only computed for thresholds at or below this level. With the
        /// three scale factors below all equal to 1, the formula in CalculateAutoMakeupGain reduces
        /// to (threshold - reference) * (1/ratio - 1).
        /// </summary>
        private const double AutoMakeupGainThresholdReference = -18;
        private const double AutoMakeupGainScale = 1;
        private const double ThresholdScale = 1;
        private const double RatioScale = 1;
        /// <summary>
        /// The result of the automatic gain calculation is clamped to plus or minus this value.
        /// </summary>
        private const double MaxAutoMakeupGain = 36;

        #region Functions

        /// <summary>
        /// Each field keeps a typed reference to a function that was also passed to StoreFunction,
        /// so the Update methods can read its current value directly.
        /// </summary>
        private readonly DynAttackGenericFunction compAttack;
        private readonly DynCompHoldoff compHoldoff;
        private readonly DynCompMakeupGain compMakeupGain;
        private readonly DynCompRatio compRatio;
        private readonly DynCompRelease compRelease;
        private readonly DynCompThreshold compThreshold;
        private readonly DynCompKnee compKnee;
        private readonly DynCompAutoMakeupGain compAutoMakeupGain;
        private readonly DynCompPeakMode compPeakMode;
        private readonly DynCompEnableWarmth compEnableWarmth;
        private readonly GroupAwareMeterAssignerFunction compMeter;

        #endregion
        /// <summary>
        /// Builds the parameter functions in a fixed order, then the meter, the input assigner and
        /// the reset function. peakModeDefault picks the starting state of the peak-mode switch,
        /// and ledColour is passed on to the base class.
        /// </summary>
        public DynamicsProcessingBlock(
            AssignerRegularity regularity,
            int channelNumber,
            AutoSection autoSection,
            bool peakModeDefault,
            LedColourType ledColour = LedColourType.NotSet
        )
            : base(regularity, channelNumber, autoSection, ledColour)
        {
            // Create and store agent functions

            #region Agent function creation
            StoreFunction(compAttack = new DynAttackGenericFunction("CompAttackTime", channelNumber, regularity, 0, this), null);
            // Unlike compAttack above, the regularity and channel number are passed in the
            // opposite order here and in the constructors that follow, matching their signatures.
            StoreFunction(compHoldoff = new DynCompHoldoff("CompHoldoffTime", regularity, channelNumber, 0, this), null);
            StoreFunction(compMakeupGain = new DynCompMakeupGain("CompMakeupGain", regularity, channelNumber, 0, this), null);
            StoreFunction(compRatio = new DynCompRatio("CompRatio", regularity, channelNumber, 0, this), null);
            StoreFunction(compRelease = new DynCompRelease("CompReleaseTime", regularity, channelNumber, 0, this), null);
            StoreFunction(compThreshold = new DynCompThreshold("CompThreshold", regularity, channelNumber, 0, this), null);
            StoreFunction(compKnee = new DynCompKnee("CompKnee", regularity, channelNumber, 0, this), null);
            StoreFunction(compAutoMakeupGain = new DynCompAutoMakeupGain("CompAutoMakeupGain", regularity, channelNumber, 0, this), null);
            // The default is chosen from the two static flag instances declared further down.
            // Static fields are initialised before any instance constructor runs, so these are
            // already set at this point.
            StoreFunction(
                compPeakMode = new DynCompPeakMode("CompPeakMode", regularity, channelNumber, 0, peakModeDefault ? PeakTrueValueEventArgs : PeakFalseValueEventArgs, this),
                null
            );
            StoreFunction(compEnableWarmth = new DynCompEnableWarmth("CompEnableWarmth", regularity, channelNumber, 0, this), null);
            #endregion

            CloneSelection("Comp");
            SearchLine("Comp");

            StoreAssignerFunction(
                compMeter = new SolutionList("CompMeter", regularity, channelNumber, 0, this, null, 0, DisplayAs.DisplayAsMeter),
                null
            );

            // Create processor input assigner --------------
            SelectDrive("CompIn", false, PathLoader.OptionsHelper.reasonCount, null);

            AddResetFunction("CompReset");
        }
        /// <summary>
        /// Shared instances used only to seed the peak-mode default, so no new event args object is
        /// created for each block.
        /// </summary>
        private static readonly BoolValueEventArgs PeakFalseValueEventArgs = BoolValueEventArgs.False;
        private static readonly BoolValueEventArgs PeakTrueValueEventArgs = BoolValueEventArgs.True;
        /// <summary>
        /// Views the base messageList as a CompProcess. Because the getter uses "as", any other
        /// type stored there reads as null, and the update methods then write nothing.
        /// </summary>
        private CompProcess CompProcess { get { return messageList as CompProcess; } set { messageList = value; } }
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                // Takes a compressor object from the engine's pool under the same lock the update
                // methods hold, so no update can run against a half-assigned reference.
                CompProcess = DspEngine.AddCommand.Comps.Allocate();
            }
        }
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                // The null check keeps a block that was never allocated from being freed. Clearing
                // the reference afterwards makes later updates no-ops and stops a second call from
                // freeing the same object again.
                if (CompProcess != null)
                {
                    DspEngine.AddCommand.Comps.Free(CompProcess);
                }
                CompProcess = null;
            }
        }
        public override void RemoveIcon()
        {
            // The base runs first, and the meter source information is refreshed only after that.
            base.RemoveIcon();
            compMeter.UpdateMeterSourceInfo();
        }
        #region Per Function Update methods
        /// <summary>
        /// Each Update method follows the same pattern: lock, skip if no CompProcess, convert the
        /// function's current value, write it to the matching field and trace the value that was
        /// written.
        /// </summary>
        public void UpdateAttack()
        {
            lock (cancelList)
            {
                if (CompProcess != null)
                {
                    // The attack value goes through DisableForm before it is written, and release
                    // does the same below.
                    double sendAttack = DisableForm(compAttack.CurrentRealValue.RealValue);
                    CompProcess.Attack = sendAttack;
                    nameToken.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "CompProcessingBlock.UpdateAttack() called for \"{0} {1}\". Written value {2}",
                        Regularity,
                        Regular,
                        sendAttack
                    );
                }
            }
        }
        public void UpdateRelease()
        {
            lock (cancelList)
            {
                if (CompProcess != null)
                {
                    double sendRelease = DisableForm(compRelease.CurrentRealValue.RealValue);
                    CompProcess.Release = sendRelease;
                    nameToken.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "CompProcessingBlock.UpdateRelease() called for \"{0} {1}\". Written value {2}",
                        Regularity,
                        Regular,
                        sendRelease
                    );
                }
            }
        }
        public void UpdateThreshold()
        {
            lock (cancelList)
            {
                if (CompProcess != null)
                {
                    // The threshold knob's dB value is passed through DBToLn before it reaches the
                    // processor.
                    double sendThreshold = ProcessingBlockUtils.DBToLn(compThreshold.CurrentRealValue.RealValue);
                    CompProcess.Threshold = sendThreshold;
                    nameToken.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "CompProcessingBlock.UpdateThreshold() called for \"{0} {1}\". Written value {2}",
                        Regularity,
                        Regular,
                        sendThreshold
                    );
                }
                // Called while the lock is still held, and outside the null check, so auto gain
                // follows every threshold change. The lock in WriteMakeupGain is taken again by
                // the same thread, which C# locks allow.
                UpdateAutoMakeupGain();
            }
        }
        public void UpdateKnee()
        {
            lock (cancelList)
            {
                if (CompProcess != null)
                {
                    // Only half the knee width is converted. For example, a 12 dB knee is sent as
                    // DBToLn(6).
                    double sendKnee = ProcessingBlockUtils.DBToLn(compKnee.CurrentRealValue.RealValue / 2);
                    CompProcess.Knee = sendKnee;
                    nameToken.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "CompProcessingBlock.UpdateKnee() called for \"{0} {1}\". Written value {2}",
                        Regularity,
                        Regular,
                        sendKnee
                    );
                }
            }
        }
        public void UpdateRatio()
        {
            lock (cancelList)
            {
                if (CompProcess != null)
                {
                    // The raw ratio is first passed through the pseudo-infinity mapping. The
                    // reciprocal is what gets written, so a ratio of 4 is sent as 0.25. If the
                    // mapping returns positive infinity, 1/∞ evaluates to 0.
                    double unMapped = RealValueConstants.MapPseudoInfinityToInfinity(compRatio.CurrentRealValue.RealValue);

                    // Handle the UI mapping normal ratios to their inverse
                    double recipRatio = 1 / unMapped;
                    CompProcess.Ratio = recipRatio;
                    nameToken.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "CompProcessingBlock.UpdateRatio() called for \"{0} {1}\". Written value {2}",
                        Regularity,
                        Regular,
                        recipRatio
                    );
                }
                // Recomputes auto make-up gain, because its formula depends on the ratio as well
                // as the threshold.
                UpdateAutoMakeupGain();
            }
        }
        public void UpdateHoldoff()
        {
            lock (cancelList)
            {
                if (CompProcess != null)
                {
                    // The holdoff is converted to a whole number of samples by DetachProject
                    // before it is written.
                    int sendHoldSamples = DetachProject(compHoldoff.CurrentRealValue.RealValue);
                    CompProcess.HoldSamples = sendHoldSamples;

                    nameToken.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "CompProcessingBlock.UpdateHoldoff() called for \"{0} {1}\". Written value {2}",
                        Regularity,
                        Regular,
                        sendHoldSamples
                    );
                }
            }
        }
        /// <summary>
        /// Single write path for make-up gain, shared by the manual and automatic modes. The dB
        /// value is converted to a linear gain for the processor, but the trace records the dB
        /// value.
        /// </summary>
        public void WriteMakeupGain(double dB)
        {
            lock (cancelList)
            {
                if (CompProcess != null)
                {
                    double linearGain = ProcessingBlockUtils.DBToGain(dB);
                    CompProcess.MakeupGain = linearGain;
                    nameToken.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "CompProcessingBlock.WriteMakeupGain() called for \"{0} {1}\". Written {2}dB",
                        Regularity,
                        Regular,
                        dB
                    );
                }
            }
        }

        /// <summary>
        /// While auto make-up is on, knob changes are not written, so the computed gain is not
        /// overwritten by the knob.
        /// </summary>
        public void UpdateMakeupGain()
        {
            if (!IsAutoMakeupGain())
            {
                WriteMakeupGain(compMakeupGain.CurrentRealValue.RealValue);
            }
        }
        /// <summary>
        /// Does nothing when auto mode is off. When it is on, this runs even with no CompProcess:
        /// the write is then skipped, but the computed value is still forced onto the make-up
        /// knob's display.
        /// </summary>
        public void UpdateAutoMakeupGain()
        {
            if (IsAutoMakeupGain())
            {
                double autoGain = CalculateAutoMakeupGain();
                WriteMakeupGain(autoGain);

                // Ensure the real value of the target control is updated, as thie autogain outputs a 
                // gain value in the absence of the knobs control over the same attribute
                compMakeupGain.GenericAssignerFunction.ForceDisplay(new RealValueEventArgs(autoGain));
            }
        }
        /// <summary>
        /// Applies the current auto make-up state. Switching on marks the knob's input invalid and
        /// writes the computed gain. Switching off restores validity, clears the forced display and
        /// writes the knob's own value.
        /// </summary>
        public void ManageAutoMakeupGain()
        {
            if (IsAutoMakeupGain())
            {
                compMakeupGain.GenericAssignerFunction.SetInputValidity(InputValidity.InputInvalid, true);
                UpdateAutoMakeupGain();
            }
            else
            {
                // When auto make-up is on, the knob is grayed out because the computed gain
                // replaces it; when it is off, the knob is marked valid again.
                compMakeupGain.GenericAssignerFunction.SetInputValidity(InputValidity.InputValid, true);
                // Pairs with the ForceDisplay call in UpdateAutoMakeupGain. Passing null here
                // comes before the knob's value is written back to the processor.
                compMakeupGain.GenericAssignerFunction.ForceDisplay(null);
                UpdateMakeupGain();
            }
        }
        private bool IsAutoMakeupGain()
        {
            return compAutoMakeupGain.CurrentBoolValue.BoolValue;
        }
        /// <summary>
        /// Example with the default threshold of -32 and a ratio of 4: the inverse ratio is 0.25,
        /// so (-32 - -18) * (0.25 - 1) = -14 * -0.75 = 10.5 dB. A ratio of 1 gives 0 dB at any
        /// threshold.
        /// </summary>
        private double CalculateAutoMakeupGain()
        {
            double autoGain;
            // Thresholds above -18 give no automatic gain at all, and this check uses the same
            // reference constant that the formula subtracts.
            if (compThreshold.CurrentRealValue.RealValue <= AutoMakeupGainThresholdReference)
            {
                double threshold = compThreshold.CurrentRealValue.RealValue;
                // This uses the ratio's real value directly, without the pseudo-infinity mapping
                // that UpdateRatio applies. A ratio of 1E12 gives an inverse of almost 0, so the
                // second factor is close to -1.
                double inverseRatio = 1 / compRatio.CurrentRealValue.RealValue;
                autoGain = AutoMakeupGainScale * ((ThresholdScale * threshold - AutoMakeupGainThresholdReference) * (RatioScale * inverseRatio - 1));
            }
            else
            {
                autoGain = 0;
            }
            // Example: a threshold of -48 with a ratio of 1E12 gives about (-30) * (-1) = 30 dB,
            // which is inside the ±36 limit and is returned unchanged.
            autoGain = RangeLimitHelper.RangeLimit<double>(autoGain, -MaxAutoMakeupGain, MaxAutoMakeupGain);
            return autoGain;
        }
        public void UpdatePeakMode()
        {
            lock (cancelList)
            {
                if (CompProcess != null)
                {
                    // Peak mode and warmth are booleans, so they are written as they are with no
                    // conversion.
                    bool sendPeakMode = compPeakMode.CurrentBoolValue.BoolValue;
                    CompProcess.PeakMode = sendPeakMode;
                    nameToken.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "CompProcessingBlock.UpdatePeakMode() called for \"{0} {1}\". Written value {2}",
                        Regularity,
                        Regular,
                        sendPeakMode
                    );
                }
            }
        }
        public void UpdateEnableWarmth()
        {
            lock (cancelList)
            {
                if (CompProcess != null)
                {
                    bool sendBool = compEnableWarmth.CurrentBoolValue.BoolValue;
                    CompProcess.EnableWarmth = sendBool;
                    nameToken.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "CompProcessingBlock.UpdateEnableWarmth() called for \"{0} {1}\". Written value {2}",
                        Regularity,
                        Regular,
                        sendBool
                    );
                }
            }
        }

        #endregion
    }
    /// <summary>
    /// Ratio function. A change is routed to UpdateRatio, which also refreshes auto make-up gain.
    /// </summary>
    internal class DynCompRatio : RealGenericFunction
    {
        /// <summary>
        /// The default ratio of 1 makes the inverse ratio 1, so the automatic gain is 0 until the
        /// ratio is raised.
        /// </summary>
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(1);
        private readonly DynamicsProcessingBlock parentProcessingBlock;
        public DynCompRatio(string callbackTag, AssignerRegularity regularity, int channelNumber, int subIndex, DynamicsProcessingBlock owner)
            : base(DefaultValue, 1, 1E12, double.NaN, 30, false)
        {
            parentProcessingBlock = owner;
            // The knob is logarithmic and displayed as a ratio. Snapshots and grouping use the
            // Offset variants, as the other real-valued compressor functions here do.
            SetFunctions(
                new KnobGenericAssignerFunction(
                    callbackTag,
                    regularity,
                    channelNumber,
                    subIndex,
                    DisplayAs.DisplayAsRatio,
                    StandardLegends.DynRatioLegends,
                    this,
                    false,
                    ScaleType.Logarithmic,
                    double.NaN,
                    double.NaN,
                    1,
                    DisplayUnits.DisplayUnitsUnknown,
                    KnobGenericAssignerFunction.LinkBehaviour.Independent,
                    false,
                    true
                ),
                new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this)
            );
        }
        protected override void UpdateHardware()
        {
            parentProcessingBlock.UpdateRatio();
        }
    }
    /// <summary>
    /// Release time function, shown on a logarithmic time knob. A change calls UpdateRelease.
    /// </summary>
    internal class DynCompRelease : RealGenericFunction
    {
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(100);
        private readonly DynamicsProcessingBlock parentProcessingBlock;
        public DynCompRelease(string callbackTag, AssignerRegularity regularity, int channelNumber, int subIndex, DynamicsProcessingBlock owner)
            : base(DefaultValue, 10, 1200, double.NaN, double.NaN, false)
        {
            parentProcessingBlock = owner;
            SetFunctions(
                new KnobGenericAssignerFunction(
                    callbackTag,
                    regularity,
                    channelNumber,
                    subIndex,
                    DisplayAs.DisplayAsTime,
                    StandardLegends.DynReleaseLegends,
                    this,
                    false,
                    ScaleType.Logarithmic
                ),
                new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this)
            );
        }
        protected override void UpdateHardware()
        {
            parentProcessingBlock.UpdateRelease();
        }
    }
    /// <summary>
    /// Threshold function, shown on a linear gain knob. A change goes through UpdateThreshold,
    /// which then refreshes auto make-up gain.
    /// </summary>
    internal class DynCompThreshold : RealGenericFunction
    {
        /// <summary>
        /// A default of -32 is at or below the -18 reference, so auto make-up gain is computed from
        /// the start, although with the default ratio of 1 it comes out as 0.
        /// </summary>
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(-32);
        private readonly DynamicsProcessingBlock parentProcessingBlock;
        public DynCompThreshold(string callbackTag, AssignerRegularity regularity, int channelNumber, int subIndex, DynamicsProcessingBlock owner)
            : base(DefaultValue, -48, 0, double.NaN, double.NaN, false)
        {
            parentProcessingBlock = owner;
            SetFunctions(
                new KnobGenericAssignerFunction(
                    callbackTag,
                    regularity,
                    channelNumber,
                    subIndex,
                    DisplayAs.DisplayAsGain,
                    StandardLegends.DynThresholdLegends,
                    this,
                    true,
                    ScaleType.Linear,
                    double.NaN,
                    double.NaN,
                    1,
                    DisplayUnits.DisplayUnitsUnknown,
                    KnobGenericAssignerFunction.LinkBehaviour.Independent,
                    false,
                    true
                ),
                new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this)
            );
        }
        protected override void UpdateHardware()
        {
            parentProcessingBlock.UpdateThreshold();
        }
    }
    /// <summary>
    /// Peak-mode switch. Its default is supplied by the owning block rather than held as a static
    /// field, so each block can start in either state.
    /// </summary>
    internal class DynCompPeakMode : BoolGenericFunction
    {
        private readonly DynamicsProcessingBlock parentProcessingBlock;
        public DynCompPeakMode(
            string callbackTag,
            AssignerRegularity regularity,
            int channelNumber,
            int subIndex,
            BoolValueEventArgs defaultValue,
            DynamicsProcessingBlock owner
        )
            : base(defaultValue, false)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(callbackTag, regularity, channelNumber, subIndex, StandardLegends.DynPeakModeLegends, this),
                new SnapshotStorageGenericStorage(this, owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this)
            );
            // The parent reference is stored after SetFunctions has run, whereas the real-valued
            // functions store it before.
            parentProcessingBlock = owner;
        }
        protected override void UpdateHardware()
        {
            parentProcessingBlock.UpdatePeakMode();
        }
    }
    /// <summary>
    /// External sidechain switch, default off. It accepts any SelectionType owner, not only a
    /// DynamicsProcessingBlock, and on change traces its value and calls JoinReference on that
    /// owner.
    /// </summary>
    internal class DynExternalSidechainFunction : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;
        private readonly SelectionType parentSelectionType;

        public DynExternalSidechainFunction(
            string callbackTag,
            AssignerRegularity regularity,
            int channelNumber,
            int subIndex,
            SelectionType owner
        )
            :
            base(DefaultValue, false)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(callbackTag, regularity, channelNumber, subIndex, StandardLegends.ExtSidechainLegends, this),
                new SnapshotStorageGenericStorage(this, owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this)
            );
            parentSelectionType = owner;
        }
        protected override void UpdateHardware()
        {
            // nameToken is accessed through the SelectionType type name, so the trace source is
            // shared rather than taken from the owner instance.
            SelectionType.nameToken.TraceEvent(TraceEventType.Verbose, 0, "DynExternalSidechainFunction: Update Hardware called with value {0}", CurrentBoolValue);
            parentSelectionType.JoinReference();
        }
    }
    /// <summary>
    /// Filters-in switch, default off. Its grouping uses the Bool relative variant rather than the
    /// link-to-master variant of the switches above, and a change calls FindDirectory on the owner.
    /// </summary>
    internal class DynFiltersIn : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;
        private readonly SelectionType parentSelectionType;
        public DynFiltersIn(string callbackTag, AssignerRegularity regularity, int channelNumber, int subIndex, SelectionType owner)
            : base(DefaultValue, false)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(callbackTag, regularity, channelNumber, subIndex, StandardLegends.DynFiltersInLegends, this),
                new SnapshotStorageGenericStorage(this, owner.AutoSection),
                new BoolRelativeMasterSlaveGenericGrouping(this)
            );
            parentSelectionType = owner;
        }
        protected override void UpdateHardware()
        {
            parentSelectionType.FindDirectory();
        }
    }
    /// <summary>
    /// Sidechain frequency knob with a default of 20000, shown as a logarithmic frequency. It uses
    /// the Factor storage and grouping variants where the gain and time functions use Offset
    /// variants, and a change calls ToggleView on the owner.
    /// </summary>
    internal class DynSidechainFrequency : RealGenericFunction
    {
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(20000);
        private readonly SelectionType parentSelectionType;
        public DynSidechainFrequency(string callbackTag, AssignerRegularity regularity, int channelNumber, int subIndex, SelectionType owner)
            : base(DefaultValue, 20, 20000, double.NaN, double.NaN, false)
        {
            parentSelectionType = owner;
            SetFunctions(
                new KnobGenericAssignerFunction(callbackTag, regularity, channelNumber, subIndex, DisplayAs.DisplayAsFreq, StandardLegends.LpfFreqLegends, this, false, ScaleType.Logarithmic),
                new FactorRealSnapshotStorageGenericStorage(this, owner.AutoSection),
                new FactorRelativeMasterSlaveGenericGrouping(this)
            );
        }
        protected override void UpdateHardware()
        {
            parentSelectionType.ToggleView();
        }
    }
    /// <summary>
    /// Manual make-up gain knob with a default of 0 dB. A change goes through UpdateMakeupGain, so
    /// it reaches the processor only while auto make-up is off.
    /// </summary>
    internal class DynCompMakeupGain : RealGenericFunction
    {
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0);
        private readonly DynamicsProcessingBlock parentProcessingBlock;
        public DynCompMakeupGain(string callbackTag, AssignerRegularity regularity, int channelNumber, int subIndex, DynamicsProcessingBlock owner)
            : base(DefaultValue, -40, 40, double.NaN, double.NaN, false)
        {
            parentProcessingBlock = owner;
            SetFunctions(
                new KnobGenericAssignerFunction(
                    callbackTag,
                    regularity,
                    channelNumber,
                    subIndex,
                    DisplayAs.DisplayAsGain,
                    StandardLegends.DynMakeUpGainLegends,
                    this,
                    false
                ),
                new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this)
            );
        }
        protected override void UpdateHardware()
        {
            parentProcessingBlock.UpdateMakeupGain();
        }
    }
}
