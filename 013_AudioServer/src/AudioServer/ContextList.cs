/*
 * Drives a DSP gate from user-facing controls and also holds small control classes for a de-esser
 * block. ContextList registers one function object per gate parameter, plus a display-only slope
 * readout and two meters. Each parameter class keeps its owning block, and its UpdateHardware
 * override calls the matching callback on that block. Each callback takes the lock on cancelList,
 * converts the current control value and writes it to the Gate object, but only while one is
 * allocated. DisposeMenu allocates the Gate and SaveFunction frees it under that same lock, so
 * hardware writes never overlap allocation or release.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Gate processing block whose callbacks copy control values onto an engine-allocated
    /// GateProcess, converting units on the way.
    /// </summary>
    class ContextList : SelectionType
    {
        #region Constructor etc
        /// <summary>
        /// The functions registered with StoreFunction carry stored and grouped values. The slope
        /// readout and the two meters are registered separately with StoreAssignerFunction. The
        /// trailing CopyEditor call pushes the initial expand/gate choice to the slope display and
        /// the knee validity, even though no Gate is allocated yet.
        /// </summary>
        public ContextList(AssignerRegularity nameToken, int reasonCount, AutoSection syncObjectLength, LedColourType activeKeywords = (LedColourType)10)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords)
        {
            // Each function gets this block as its owner so that its UpdateHardware can call back
            // into the matching callback below.
            StoreFunction(attackTimeAssignerFunction = new ConfigService("GateAttackTime", nameToken, reasonCount, 0, this));
            StoreFunction(releaseTimeAssignerFunction = new AssistantFactory("GateReleaseTime", nameToken, reasonCount, 0, this));
            StoreFunction(thresholdAssignerFunction = new TemplateQueue("GateThreshold", nameToken, reasonCount, 0, this));
            StoreFunction(rangeAssignerFunction = new LineOptions("GateRange", nameToken, reasonCount, 0, this));
            StoreFunction(kneeAssignerFunction = new OptionsSet("GateKnee", nameToken, reasonCount, 0, this));
            StoreFunction(holdoffTimeAssignerFunction = new StoreInfo("GateHoldoffTime", nameToken, reasonCount, 0, this));
            StoreFunction(expandAssignerFunction = new XmlFileResolver("GateExpand", nameToken, reasonCount, 0, this));
            StoreFunction(peakModeAssignerFunction = new PathOptions("GatePeakMode", nameToken, reasonCount, 0, this));
            StoreFunction(duckModeAssignerFunction = new BuilderDictionary("GateDuckMode", nameToken, reasonCount, 0, this));

            CloneSelection("Gate");
            SearchLine("Gate");

            // The slope readout takes no owner because it never triggers a hardware write;
            // CopyEditor pushes values to it instead.
            StoreAssignerFunction(slopeAssignerFunction = new FormTable("GateSlope", nameToken, reasonCount, 0));

            // Both meters share the same construction apart from the value after null: 0 here and
            // 1 for the status meter below.
            GroupAwareMeterAssignerFunction gv = meterAssignerFunction = new SolutionList("GateMeter", nameToken, reasonCount, 0, this, null, 0, DisplayAs.DisplayAsMeter);

            StoreAssignerFunction(gv);

            GroupAwareMeterAssignerFunction he = gmlMeterAssignerFunction = new SolutionList("GateStatusMeter", nameToken, reasonCount, 0, this, null, 1, DisplayAs.DisplayAsMeter);

            StoreAssignerFunction(he);

            SelectDrive("GateIn", false, PathLoader.OptionsHelper.reasonCount, null);

            AddResetFunction("GateReset");

            // At this point Gate is normally still null, so only the slope display and knee
            // validity are updated, not the DSP.
            CopyEditor();
        }
        #endregion

        #region Private Properties and Fields

        /// <summary>
        /// Written out as literals in CopyEditor rather than referenced from there.
        /// </summary>
        private const double expandSlope = 2.0;
        private const double expandHysteresis = 0.0;
        private const double gateSlope = 20.0;
        private const double gateHysteresis = 3.0;
        private const double disabledKnee = 0.0;

        private readonly ConfigService attackTimeAssignerFunction;
        private readonly AssistantFactory releaseTimeAssignerFunction;
        private readonly TemplateQueue thresholdAssignerFunction;
        private readonly LineOptions rangeAssignerFunction;
        private readonly OptionsSet kneeAssignerFunction;
        private readonly StoreInfo holdoffTimeAssignerFunction;
        private readonly XmlFileResolver expandAssignerFunction;
        private readonly PathOptions peakModeAssignerFunction;
        private readonly BuilderDictionary duckModeAssignerFunction;
        private readonly FormTable slopeAssignerFunction;
        private readonly GroupAwareMeterAssignerFunction meterAssignerFunction;
        private readonly GroupAwareMeterAssignerFunction gmlMeterAssignerFunction;

        /// <summary>
        /// Views the base class's messageList as a GateProcess; reads yield null if no gate is
        /// allocated or the stored object is another type.
        /// </summary>
        private GateProcess Gate { get { return messageList as GateProcess; } set { messageList = value; } }

        #endregion

        /// <summary>
        /// Takes a gate from the engine's pool under the same lock the callbacks use, so no
        /// callback can see a half-assigned Gate.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                Gate = DspEngine.AddCommand.Gates.Allocate();
            }
        }

        /// <summary>
        /// Returns the gate to the pool and clears the reference in one locked step, so later
        /// callbacks find null and skip the write instead of touching a freed gate.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (Gate != null)
                {
                    DspEngine.AddCommand.Gates.Free(Gate);
                }
                Gate = null;
            }
        }

        /// <summary>
        /// After the base work, both meters refresh their source information so they reflect the
        /// block's current state.
        /// </summary>
        public override void RemoveIcon()
        {
            base.RemoveIcon();
            meterAssignerFunction.UpdateMeterSourceInfo();
            gmlMeterAssignerFunction.UpdateMeterSourceInfo();
        }


        /// <summary>
        /// Converts a slope ratio into the value the DSP expects by subtracting it from one, e.g.
        /// gate slope 20 gives -19 and expand slope 2 gives -1.
        /// </summary>
        private double SlopeToDsp(double nameToken)
        {
            return 1.0 - nameToken;
        }

        /// <summary>
        /// Reads the expand switch; true selects expander behaviour, false selects gate behaviour.
        /// </summary>
        private bool IsExpandMode()
        {
            return expandAssignerFunction.CurrentBoolValue.BoolValue;
        }

        #region Callback functions

        /// <summary>
        /// Attack callback: passes the attack control's value through DisableForm and writes the
        /// result to Gate.Attack, logging the written value at verbose level.
        /// </summary>
        public void DeleteGroup()
        {
            lock (cancelList)
            {
                if (Gate != null)
                {
                    double attack_sec = DisableForm(attackTimeAssignerFunction.CurrentRealValue.RealValue);
                    Gate.Attack = attack_sec;
                    nameToken.TraceEvent(TraceEventType.Verbose, 0, "GateProcessingBlock.UpdateAttack() called for \"{0} {1}\". Written value {2}", base.Regularity, base.Regular, attack_sec);
                }
            }
        }

        /// <summary>
        /// Release callback: handled the same way as attack, via DisableForm, into Gate.Release.
        /// </summary>
        public void ListPane()
        {
            lock (cancelList)
            {
                if (Gate != null)
                {
                    double release_sec = DisableForm(releaseTimeAssignerFunction.CurrentRealValue.RealValue);
                    Gate.Release = release_sec;
                    nameToken.TraceEvent(TraceEventType.Verbose, 0, "GateProcessingBlock.UpdateRelease() called for \"{0} {1}\". Written value {2}", base.Regularity, base.Regular, release_sec);
                }
            }
        }

        /// <summary>
        /// Threshold callback: the control value is in dB and goes through DBToLn before being
        /// written, so e.g. the -48 default is converted, not written as -48.
        /// </summary>
        public void ViewAssistant()
        {
            lock (cancelList)
            {
                if (Gate != null)
                {
                    double threshold_ln = ProcessingBlockUtils.DBToLn(thresholdAssignerFunction.CurrentRealValue.RealValue);
                    Gate.Threshold = threshold_ln;
                    nameToken.TraceEvent(TraceEventType.Verbose, 0, "GateProcessingBlock.UpdateThreshold() called for \"{0} {1}\". Written value {2}", base.Regularity, base.Regular, threshold_ln);
                }
            }
        }

        /// <summary>
        /// Holdoff callback: DetachProject yields an integer, so Gate.Hold receives a whole-number
        /// value rather than the real value from the control.
        /// </summary>
        public void ShowPane()
        {
            lock (cancelList)
            {
                if (Gate != null)
                {
                    int hold_n = DetachProject(holdoffTimeAssignerFunction.CurrentRealValue.RealValue);
                    Gate.Hold = hold_n;
                    nameToken.TraceEvent(TraceEventType.Verbose, 0, "GateProcessingBlock.UpdateHoldoff() called for \"{0} {1}\". Written value {2}", base.Regularity, base.Regular, hold_n);
                }
            }
        }

        /// <summary>
        /// Range callback: the dB range control goes through DBToLn and is written as Gate.Depth.
        /// </summary>
        public void HidePage()
        {
            lock (cancelList)
            {
                if (Gate != null)
                {
                    double depth_ln = ProcessingBlockUtils.DBToLn(rangeAssignerFunction.CurrentRealValue.RealValue);
                    Gate.Depth = depth_ln;
                    nameToken.TraceEvent(TraceEventType.Verbose, 0, "GateProcessingBlock.UpdateRange() called for \"{0} {1}\". Written value {2}", base.Regularity, base.Regular, depth_ln);
                }
            }
        }

        /// <summary>
        /// Knee callback: in expand mode half the knee control's dB value is converted, e.g. 6 dB
        /// becomes DBToLn(3). In gate mode the knee is forced to DBToLn(0) whatever the control
        /// shows.
        /// </summary>
        public void BatchBuildReference()
        {
            lock (cancelList)
            {
                if (Gate != null)
                {
                    double knee_ln = ProcessingBlockUtils.DBToLn((IsExpandMode() ? kneeAssignerFunction.CurrentRealValue.RealValue : 0) / 2);
                    Gate.Knee = knee_ln;
                    nameToken.TraceEvent(TraceEventType.Verbose, 0, "GateProcessingBlock.UpdateKnee() called for \"{0} {1}\". Written value {2}", base.Regularity, base.Regular, knee_ln);
                }
            }
        }

        /// <summary>
        /// Expand callback: chooses hysteresis and slope together from the expand switch. It also
        /// updates the UI outside the Gate null check, so display state follows the switch even
        /// with no gate allocated.
        /// </summary>
        public void CopyEditor()
        {
            lock (cancelList)
            {
                double disabledLinear;
                double slopeToUse;

                // Expand mode uses 0 dB hysteresis and slope 2 and enables the knee control. Gate
                // mode uses 3 dB hysteresis and slope 20, marks the knee input invalid and forces
                // its display to 0.
                if (expandAssignerFunction.CurrentBoolValue.BoolValue)
                {
                    disabledLinear = 0.0;
                    slopeToUse = 2.0;
                    kneeAssignerFunction.GenericAssignerFunction.SetInputValidity(InputValidity.InputValid, true);
                    // Passing null appears to let the knee show its own value again, in contrast
                    // to the forced 0 in gate mode.
                    kneeAssignerFunction.GenericAssignerFunction.ForceDisplay(null);
                }
                else
                {
                    disabledLinear = 3.0;
                    slopeToUse = 20.0;
                    kneeAssignerFunction.GenericAssignerFunction.SetInputValidity(InputValidity.InputInvalid, true);
                    kneeAssignerFunction.GenericAssignerFunction.ForceDisplay(new RealValueEventArgs(0.0));
                }

                // The slope readout always receives the ratio, not the DSP value, e.g. 20 rather
                // than -19.
                slopeAssignerFunction.EnableConfig(slopeToUse);

                if (Gate != null)
                {
                    double hyst_ln = ProcessingBlockUtils.DBToLn(disabledLinear);
                    // Hysteresis is converted from dB and the slope via SlopeToDsp before both are
                    // written in the same locked step, so the DSP never sees the hysteresis of one
                    // mode with the slope of the other.
                    double slope = SlopeToDsp(slopeToUse);
                    Gate.Hyst = hyst_ln;
                    Gate.Slope = slope;
                    nameToken.TraceEvent(TraceEventType.Verbose, 0, "GateProcessingBlock.UpdateExpand() called for \"{0} {1}\". Written Hyst {2}, Slope {3}", base.Regularity, base.Regular, hyst_ln, slope);
                }
            }
        }

        /// <summary>
        /// Always throws; this block offers no invert setting and uses duck mode in its place.
        /// </summary>
        public void UnregisterStream()
        {
            throw new InvalidOperationException("GateProcessingBlock: UpdateInvert: DSP doesn't use Invert, it uses Duck instead");
        }

        /// <summary>
        /// Peak mode callback: copies the boolean switch straight to Gate.PeakMode with no
        /// conversion.
        /// </summary>
        public void PublishIcon()
        {
            lock (cancelList)
            {
                if (Gate != null)
                {
                    Boolean peakMode = peakModeAssignerFunction.CurrentBoolValue.BoolValue;
                    Gate.PeakMode = peakMode;
                    nameToken.TraceEvent(TraceEventType.Verbose, 0, "GateProcessingBlock.UpdatePeakMode() called for \"{0} {1}\". Written value {2}", base.Regularity, base.Regular, peakMode);
                }
            }
        }

        /// <summary>
        /// Duck mode callback: copies the boolean switch straight to Gate.DuckMode.
        /// </summary>
        public void BatchBuildDomain()
        {
            lock (cancelList)
            {
                if (Gate != null)
                {
                    bool duckMode = duckModeAssignerFunction.CurrentBoolValue.BoolValue;
                    Gate.DuckMode = duckMode;
                    nameToken.TraceEvent(TraceEventType.Verbose, 0, "GateProcessingBlock.UpdateDuckMode() called for \"{0} {1}\". Written value {2}", base.Regularity, base.Regular, duckMode);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Gate range control: a dB knob with default 0 that uses the offset-based snapshot storage and
    /// master/slave grouping variants.
    /// </summary>
    class LineOptions : RealGenericFunction
    {
        #region Constructor

        /// <summary>
        /// The default 0 lies between the two values passed after it, -80 and 0. The owner is
        /// stored before SetFunctions, so UpdateHardware can always reach it.
        /// </summary>
        public LineOptions(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, ContextList activeNames)
            : base(defaultValue, -80, 0, double.NaN, double.NaN)

        {
            owner = activeNames;
            
            SetFunctions
            (
                new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsGain, StandardLegends.DynRangeLegends, this , true, (ScaleType) 0, double.NaN, double.NaN, 1, DisplayUnits.DisplayUnitsUnknown, (KnobGenericAssignerFunction.LinkBehaviour) 0, false, true, 1.0),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection, null),
                new OffsetRelativeMasterSlaveGenericGrouping(this, null)
            );
        }
        /// <summary>
        /// Static and shared by every instance.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);

        #endregion

        /// <summary>
        /// Any change to the range value ends in the owner's HidePage, which writes the converted
        /// depth to the gate.
        /// </summary>
        protected override void UpdateHardware()
        {
            owner.HidePage();
        }
        private readonly ContextList owner;
    }

    /// <summary>
    /// Gate release control: a time knob with default 100 that uses the offset-based storage and
    /// grouping variants.
    /// </summary>
    class AssistantFactory : RealGenericFunction
    {
        #region Private Statics

        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100);

        
        #endregion

        #region Constructor

        /// <summary>
        /// The default 100 lies between the two values passed after it, 10 and 1200. Unlike the dB
        /// knobs, it passes false and scale type 1 to the knob.
        /// </summary>
        public AssistantFactory(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, ContextList activeNames):
            base(defaultValue, 10, 1200, double.NaN, double.NaN)

        {
            owner = activeNames;

            SetFunctions
            (
                new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsTime, StandardLegends.DynReleaseLegends, this, false, (ScaleType) 1, double.NaN, double.NaN, 1, DisplayUnits.DisplayUnitsUnknown, (KnobGenericAssignerFunction.LinkBehaviour) 0, false, false, 1.0),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection, null),
                new OffsetRelativeMasterSlaveGenericGrouping(this, null)
            );
        }

        #endregion

        /// <summary>
        /// Forwards every release change to the owner's ListPane.
        /// </summary>
        protected override void UpdateHardware()
        {
            owner.ListPane();
        }

        private readonly ContextList owner;
    }

    /// <summary>
    /// Assigner function for the slope ratio.
    /// </summary>
    class FormTable : DisableableAssignerFunction
    {
        #region Public Constructor
        /// <summary>
        /// Starts with default 1, then its input is marked invalid so users cannot change it
        /// directly.
        /// </summary>
        public FormTable(string nameToken, AssignerRegularity reasonCount, int syncObjectLength,int activeKeywords)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsSlope, new RealValueEventArgs(1), InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
        {            
            SetInputValidity(InputValidity.InputInvalid, true);
            AddLegends(slopeLegends);
        }
        #endregion

        private static readonly string[] slopeLegends = new string[] { "Slpe" };

        #region Inherited Methods
        /// <summary>
        /// Input is not expected, so any call is logged as an error and the value is ignored.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            SelectionType.nameToken.TraceEvent(TraceEventType.Error, 0, "GateSlopeAssignerFunction.Input called, but doesn't expect input");
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sends the ratio to attached displays without storing it as the function's value.
        /// </summary>
        public void EnableConfig(double contentRev)
        {
            SendToDisplays(new RealValueEventArgs(contentRev));
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Creates the prepare data on first use, then fills in the travel and scaled ranges before
        /// the base class completes it.
        /// </summary>
        protected override void CollatePrepareData()
        {
            if (PrepareData == null)
            {
                PrepareData = new RealPrepareEventArgs();
            }

            RealPrepareEventArgs d = PrepareData as RealPrepareEventArgs;

            // Fails the assertion if an existing PrepareData object is of another prepare type.
            PriroraAssert.Assert(d != null,
                "GateSlopeAssignerFunction.CollatePrepareData(): invalid prepare data");

            // Travel runs from 1 to unbounded while the scaled range runs from 1 to 50.
            d.TravelMin = 1;
            d.TravelMax = double.PositiveInfinity;
            d.ScaledMin = 1;
            d.ScaledMax = 50;

            base.CollatePrepareData();
        }
        #endregion

        private const double travelMin = 1.0;
        private const double travelMax = double.PositiveInfinity;
        private const double scaledMax = 50.0;
        private const double scaledMin = 1.0;
    };

    /// <summary>
    /// Gate threshold control: a dB knob with default -48 between -80 and 0, using the offset-based
    /// storage and grouping variants.
    /// </summary>
    class TemplateQueue : RealGenericFunction
    {
        #region Private Statics

        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(-48);

        #endregion

        #region Constructor

        /// <summary>
        /// The owner is stored before SetFunctions, matching the range and release classes.
        /// </summary>
        public TemplateQueue(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, ContextList activeNames) : 
            base(defaultValue, -80, 0, double.NaN, double.NaN)

        {
            owner = activeNames;
            
            SetFunctions
            (
                new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsGateThreshold, StandardLegends.DynThresholdLegends, this, true, (ScaleType) 0, double.NaN, double.NaN, 1, DisplayUnits.DisplayUnitsUnknown, (KnobGenericAssignerFunction.LinkBehaviour) 0, false, true, 1.0),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection, null),
                new OffsetRelativeMasterSlaveGenericGrouping(this, null)
            );            
        }

        #endregion

        /// <summary>
        /// Forwards every threshold change to the owner's ViewAssistant, which converts it from dB.
        /// </summary>
        protected override void UpdateHardware()
        {
            owner.ViewAssistant();
        }

        private readonly ContextList owner;
    }

    /// <summary>
    /// Class for the Compression Mode enumeration
    /// </summary>
    class QueueHelper : EnumGenericFunction<DeEsserCompressionMode>
    { 

        #region Private Statics

        private static readonly EnumValueEventArgs<DeEsserCompressionMode> defaultValue = EnumValueEventArgs<DeEsserCompressionMode>.GetEnumValueEventArgs(DeEsserCompressionMode.BroadBand);
        /// <summary>
        /// Three legends for the same setting, differing in length.
        /// </summary>
        private static readonly string[] compressionModeLegends = new string[] { "CmMd", "CompMode", "Compression Mode" };

        #endregion

        #region Constructor

        /// <summary>
        /// Parameter order differs from the gate classes: an int comes second and the regularity
        /// third, and they are passed to the assigner as regularity then int.
        /// </summary>
        public QueueHelper(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, DeEsserBlock activeNames) :
            base(defaultValue, null, false)
        {
            SetFunctions
            ( 
                new EnumGenericAssignerFunction<DeEsserCompressionMode>(nameToken, syncObjectLength, reasonCount, activeKeywords, compressionModeLegends, this, DisplayAs.DisplayAsEnum),
                new SnapshotStorageGenericStorage(this, activeNames.AutoSection, null),
                new LinkToMasterSlaveGenericGrouping(this)
            );

            // Here the owner is stored after SetFunctions, unlike the other classes.
            owner = activeNames;
        }
        #endregion

        /// <summary>
        /// Logs the new enum value, then has the de-esser block apply it via RegisterMenu.
        /// </summary>
        protected override void UpdateHardware()
        {
            DeEsserBlock.nameToken.TraceEvent(TraceEventType.Verbose, 0, "DeEsserProcessingBlock: Update Hardware called with value {0}", CurrentEnumValue);

            owner.RegisterMenu();
        }

        private readonly DeEsserBlock owner;

    };

    /// <summary>
    /// Class for the Filter Type enumeration.
    /// </summary>
    class Window : EnumGenericFunction<DeEsserFilterType>
    { 
        
        #region Private Statics

        /// <summary>
        /// Defaults to BandPass.
        /// </summary>
        private static readonly EnumValueEventArgs<DeEsserFilterType> defaultValue = EnumValueEventArgs<DeEsserFilterType>.GetEnumValueEventArgs(DeEsserFilterType.BandPass);

        #endregion

        #region Constructor

        /// <summary>
        /// Same parameter order as the compression mode class, with the regularity passed to the
        /// assigner before the int.
        /// </summary>
        public Window(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, DeEsserBlock activeNames) :
            base(defaultValue, null, false)
        {
            owner = activeNames;

            SetFunctions
            (
                new EnumGenericAssignerFunction<DeEsserFilterType>(
                    nameToken, 
                    syncObjectLength,
                    reasonCount,
                    activeKeywords,                     
                    StandardLegends.FilterTypeLegends,
                    this, 
                    DisplayAs.DisplayAsEnum),

                new SnapshotStorageGenericStorage(this, activeNames.AutoSection, null), 
                new LinkToMasterSlaveGenericGrouping(this)
            );
        }

        #endregion

        /// <summary>
        /// Logs the new filter type, then forwards it to the de-esser block's DisconnectDialog.
        /// </summary>
        protected override void UpdateHardware()
        {
            DeEsserBlock.nameToken.TraceEvent(TraceEventType.Verbose, 0, "DeEsserProcessingBlock: Update Hardware called with value {0}", CurrentEnumValue);

            owner.DisconnectDialog();
        }

        private readonly DeEsserBlock owner;
    }

    /// <summary>
    /// De-esser frequency knob with default 4000, using the factor-based storage and grouping
    /// variants where the dB knobs use offset-based ones.
    /// </summary>
    class DeviceSite : RealGenericFunction
    {
        #region Private Statics

        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(4000);

        #endregion

        #region Constructor

        /// <summary>
        /// The default 4000 lies between the two values passed after it, 800 and 15000.
        /// </summary>
        public DeviceSite(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, DeEsserBlock activeNames) :
            base(defaultValue, 800, 15000, double.NaN, double.NaN)

        {
            owner = activeNames;

            SetFunctions
            (
                new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, DisplayAs.DisplayAsFreq, StandardLegends.FreqLegends , this , false, (ScaleType) 0, double.NaN, double.NaN, 1, DisplayUnits.DisplayUnitsUnknown, (KnobGenericAssignerFunction.LinkBehaviour) 0, false,false, 1.0),
                new FactorRealSnapshotStorageGenericStorage(this, activeNames.AutoSection, null),
                new FactorRelativeMasterSlaveGenericGrouping(this, null)
            );
        }

        #endregion

        /// <summary>
        /// Forwards every frequency change to the de-esser block's InsertDockingPane.
        /// </summary>
        protected override void UpdateHardware()
        {
            owner.InsertDockingPane();
        }

        private readonly DeEsserBlock owner;
    }
}
