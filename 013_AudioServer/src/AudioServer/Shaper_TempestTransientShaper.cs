using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace AudioServer
{
    #region AttackFunction Class
    /// <summary>
    /// Represents a delay setting.
    /// </summary>
    internal class MemoryAttribute : IntRealGenericFunction
    {
        #region Constructor
        private readonly ResourceDictionary currentPath;
        private static readonly string[] nextUri = { "Dly", "Ref Dly", "Ref Delay" };
        /// <summary>
        /// Delay defaults to 0 samples within a 0..192000 range, which matches one second at the
        /// 192 kHz upper bound.
        /// </summary>
        private static readonly RealValueEventArgs logEnabled = new RealValueEventArgs(0);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="nameToken"></param>
        /// <param name="reasonCount"></param>
        /// <param name="syncObjectLength"></param>
        /// <param name="activeKeywords"></param>
        /// <param name="activeNames"></param>
        public MemoryAttribute(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, ResourceDictionary activeNames)
            : base(logEnabled, 0, 192000, double.NaN, double.NaN, false)
        {
            currentPath = activeNames;
            KnobGenericAssignerFunction knob =
                new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords,
                    DisplayAs.DisplayAsInt,
                    nextUri, this, false, ScaleType.Linear, double.NaN, double.NaN, 0.2, DisplayUnits.DisplayUnitsUnknown);
            // The knob is built with no units, then switched to show samples.
            knob.SetDisplayUnits(DisplayUnits.DisplayUnitsFrames, true);
            SetFunctions(
                knob,
                new OffsetRealSnapshotStorageGenericStorage(this, currentPath.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        #endregion

        #region Overrides of NumericFunction
        protected override void UpdateHardware()
        {
            // Tell the options to write themselves.
            currentPath.ProcessDatabase();
        }
        #endregion
    }
    #endregion
    #region MixAmountFunction Class
    /// <summary>
    /// Represents a source selection setting.
    /// </summary>
    internal class ConditionInvoker : IntRealGenericFunction
    {
        #region Constructor
        private readonly ResourceDictionary currentPath;
        private static readonly string[] nextUri = { "Src", "Source" };
        private static readonly RealValueEventArgs parentFontAndreasonCount = new RealValueEventArgs(0);
        private static readonly RealValueEventArgs wrapperPositionAndreasonCount = new RealValueEventArgs(1);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="nameToken"></param>
        /// <param name="reasonCount"></param>
        /// <param name="syncObjectLength"></param>
        /// <param name="activeKeywords"></param>
        /// <param name="activeNames"></param>
        /// <param name="colorEnabled"></param>
        public ConditionInvoker(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords,
            ResourceDictionary activeNames, int colorEnabled)
            : base(colorEnabled == 0 ? parentFontAndreasonCount : wrapperPositionAndreasonCount, 0, 11, double.NaN, double.NaN, false)
        {
            currentPath = activeNames;
            SetFunctions(
                new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords,
                    DisplayAs.DisplayAsReal,
                    nextUri, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.DisplayUnitsUnknown),
                new OffsetRealSnapshotStorageGenericStorage(this, currentPath.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        #endregion

        #region Overrides of NumericFunction
        protected override void UpdateHardware()
        {
            // Tell the options to write themselves.
            currentPath.NavigateTreeNode(this);
        }
        #endregion
    }
    #endregion
    #region AmountFunction Class
    /// <summary>
    /// Represents the Amount setting through the GUI .  Mixes between the original input and the transient shaped signal.
    /// </summary>
    internal class DeploymentLayout : RealGenericFunction
    {
        #region Constructor
        private TeltanexManager valuesToken;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="nameToken"></param>
        /// <param name="reasonCount"></param>
        /// <param name="syncObjectLength"></param>
        /// <param name="activeKeywords"></param>
        /// <param name="activeNames"></param>
        public DeploymentLayout(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords,
            TeltanexManager activeNames)
            : base(optionsToken, 0.0, 100.0, double.NaN, double.NaN, false)
        {
            SetFunctions(
                new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords,
                    DisplayAs.DisplayAsInt,
                    StandardLegends.FxAmountLegends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.DisplayUnitsUnknown),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
            // The owning block is stored only after SetFunctions, so a hardware update triggered
            // during SetFunctions would find valuesToken still null.
            valuesToken = activeNames;
        }

        /// <summary>
        /// Amount starts at 0, so a fresh plugin adds no shaped signal until the knob is turned.
        /// </summary>
        private static RealValueEventArgs optionsToken = new RealValueEventArgs(0.0);
        #endregion

        #region Overrides of RealGenericFunction
        /// <summary>
        /// Called when the value of this function has change, and needs to be written out to hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The trace is written before the block is updated and even when no DSP block exists,
            // so it shows the request rather than a confirmed write.
            TeltanexManager.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                "TransientShaperAmountFunction: Update Hardware called with value {0}",
                CurrentRealValue);
            valuesToken.IncreaseActivator();
        }
        #endregion
    }
    #endregion
    #region GainFunction Class
    /// <summary>
    /// Represents input gain though the GUI.
    /// </summary>
    internal class ImageQueue : RealGenericFunction
    {
        #region Constructor
        private TeltanexManager valuesToken;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="nameToken"></param>
        /// <param name="reasonCount"></param>
        /// <param name="syncObjectLength"></param>
        /// <param name="activeKeywords"></param>
        /// <param name="activeNames"></param>
        public ImageQueue(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords,
            TeltanexManager activeNames)
            : base(optionsToken, -20.0, 20.0, double.NaN, double.NaN, false)
        {
            // Here the owner is assigned before SetFunctions, so any update raised while the
            // functions are set up can already reach the block.
            valuesToken = activeNames;
            SetFunctions(
                new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords,
                    DisplayAs.DisplayAsReal,
                    StandardLegends.FxInputGainLegends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.DisplayUnitsUnknown),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private static RealValueEventArgs optionsToken = new RealValueEventArgs(0.0);
        #endregion

        #region Overrides of RealGenericFunction
        /// <summary>
        /// Called when the value of this function has change, and needs to be written out to hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            TeltanexManager.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, 
                "TransientShaperGainFunction: Update Hardware called with value {0}",
                CurrentRealValue);
            valuesToken.PublishConfig();
        }
        #endregion
    }
    #endregion

    #region ReleaseFunction Class
    /// <summary>
    /// Represents the speed setting through the GUI.
    /// </summary>
    internal class NodeLayout : RealGenericFunction
    {
        #region Constructor
        private TeltanexManager valuesToken;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="nameToken"></param>
        /// <param name="reasonCount"></param>
        /// <param name="syncObjectLength"></param>
        /// <param name="activeKeywords"></param>
        /// <param name="activeNames"></param>
        public NodeLayout(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords,
            TeltanexManager activeNames)
            : base(optionsToken, 0.0, 1.0, double.NaN, double.NaN, false)
        {
            SetFunctions(
                new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords,
                    DisplayAs.DisplayAsInt,
                    StandardLegends.FxSpeedLegends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.DisplayUnitsUnknown),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
            // Same ordering as the amount function: the owner is assigned after SetFunctions.
            valuesToken = activeNames;
        }

        /// <summary>
        /// Speed starts at 0.5, the midpoint of its 0..1 range.
        /// </summary>
        private static RealValueEventArgs optionsToken = new RealValueEventArgs(0.5);
        #endregion

        #region Overrides of RealGenericFunction
        /// <summary>
        /// Called when the value of this function has change, and needs to be written out to hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            TeltanexManager.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                "TransientShaperSpeedFunction: Update Hardware called with value {0}",
                CurrentRealValue);
            valuesToken.CopyControl();
        }
        #endregion
    }
    #endregion

    #region InvertFunction Class
    internal class ComponentLoader : BoolGenericFunction
    {
        #region Constructor
        private readonly TeltanexManager valuesToken;

        public ComponentLoader(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords,
            TeltanexManager activeNames)
            : base(windowCount, false)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, nextUri, this),
                new SnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new BoolRelativeMasterSlaveGenericGrouping(this));
            // Same ordering: the owner is assigned after SetFunctions.
            valuesToken = activeNames;
        }

        /// <summary>
        /// Invert starts off.
        /// </summary>
        private static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;

        private static readonly string[] nextUri = { "Inv", "Invert" };
        #endregion

        #region Overrides of BoolGenericFunction
        /// <summary>
        /// Called to update the dsp value.  Invert polarity of transiet shaper
        /// </summary>
        protected override void UpdateHardware()
        {
            TeltanexManager.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                "TransientShaperInvertFunction: Update Hardware called with value {0}",
                CurrentBoolValue);
            valuesToken.UnregisterStream();
        }
        #endregion
    }
    #endregion
    #region OutGainFunction Class
    /// <summary>
    /// Represents output gain though the GUI.
    /// </summary>
    internal class RegistryStream : RealGenericFunction
    {
        #region Constructor
        private TeltanexManager valuesToken;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="nameToken"></param>
        /// <param name="reasonCount"></param>
        /// <param name="syncObjectLength"></param>
        /// <param name="activeKeywords"></param>
        /// <param name="activeNames"></param>
        public RegistryStream(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords,
            TeltanexManager activeNames)
            : base(optionsToken, -20.0, 20.0, double.NaN, double.NaN, false)
        {
            // Owner assigned before SetFunctions, as for the input gain.
            valuesToken = activeNames;
            SetFunctions(
                new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords,
                    DisplayAs.DisplayAsReal,
                    StandardLegends.FxOutputGainLegends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.DisplayUnitsUnknown),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private static RealValueEventArgs optionsToken = new RealValueEventArgs(0.0);
        #endregion

        #region Overrides of RealGenericFunction
        /// <summary>
        /// Called when the value of this function has change, and needs to be written out to hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            TeltanexManager.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                "TransientShaperOutputGainFunction: Update Hardware called with value {0}",
                CurrentRealValue);
            valuesToken.DisposeMemory();
        }
        #endregion
    }
    #endregion

    /// <summary>
    /// Processing Block Class
    /// </summary>
    internal class TeltanexManager : BitmapSettings, GroupInfo, TeltanexHelper
    {
        public static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("TransientShaperBlock");             // Assignement Trace Source

        #region Public Functions

        #region Constructor

        /// <summary>
        /// TransientShaperProcessingBlock constructor.
        /// </summary>
        public TeltanexManager(AssignerRegularity nameToken, int reasonCount, AutoSection syncObjectLength,
            LedColourType activeKeywords = LedColourType.NotSet)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, false)
        {
            
            // Each control is stored with the processing block as its owner; its UpdateHardware
            // calls back into the matching writer below, which is why every writer can read these
            // fields.
            StoreFunction(uriLength = new ImageQueue("TransientShaperGain", reasonCount, nameToken, 0, this));
            StoreFunction(nameIDAndreasonCount = new DeploymentLayout("TransientShaperAmount", reasonCount, nameToken, 0, this));
            StoreFunction(variableLength = new NodeLayout("TransientShaperSpeed", reasonCount, nameToken, 0, this));
            StoreFunction(reasonDisposedAndreasonCount = new ComponentLoader("TransientShaperInvert", reasonCount, nameToken, 0, this));
            // The solo switch is stored with a yellow LED, unlike the default colour passed to the
            // base constructor for the other controls.
            StoreFunction(captionEnabled = new PluginDictionary("TransientShaperSolo", nameToken, reasonCount, 0, this), LedColourType.Yellow);
            StoreFunction(activeOptionsAndreasonCount = new RegistryStream("TransientShaperOutGain", reasonCount, nameToken, 0, this));
            SelectDrive("TransientShaperIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);
            AddResetFunction("TransientShaperReset");

            // Latch and Momentary Solo behaviour
             new LatchToMomentarySwitch("TransientShaperSolo", Regularity, Regular, 0, "TransientShaperMomentarySolo");

             ((FunctionViewerControl)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).ValueChanged += EnableFile;
        }
        #endregion

        private static readonly int keywordsSetAndreasonCount = 1;

        #endregion
        // DSP Processing Block
        private PRIRORA.AudioEngineLib.TransientShaperProcess BatchBuildBitmap
        {
            // The base field is cast with as, so a block of another type reads back as null and
            // every writer then skips its update.
            get { return messageList as TransientShaperProcess; }
            set { messageList = value; }
        }

        #region Overriden Functions
        /// <summary>
        /// Runs when the console's sample rate changes; the new rate is forwarded to the DSP block.
        /// </summary>
        private void EnableFile(object sender, System.EventArgs e)
        {
            HideIcon();
        }

        protected override void DisposeMenu()
        {
            // Allocation and release take the same lock as every writer, so no update can reach a
            // block that is being freed or replaced.
            lock (cancelList)
            {
                // Create new DSP Block
                BatchBuildBitmap = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.TransientShapers.Allocate();
                ((FunctionViewerControl)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).ValueChanged -= EnableFile;
                ((FunctionViewerControl)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).ValueChanged += EnableFile;
            }
        }

        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                // First free current DSP Block
                if (BatchBuildBitmap != null)
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.TransientShapers.Free(BatchBuildBitmap);

                // Reset to null
                BatchBuildBitmap = null;
                ((FunctionViewerControl)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).ValueChanged -= EnableFile;
            }
        }

        #endregion
        protected double TestProcess()
        {
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }
        public void HideIcon()
        {
            // Called both from the sample-rate event and directly, so it shares the lock with
            // allocation and release.
            lock (cancelList)
            {
                if (BatchBuildBitmap != null) // If there is a processing block then update it
                {
                    if (BatchBuildBitmap != null)
                    {
                        // Publish update to the DSP Block
                        double rate = TestProcess();
                        // The rate is read at the time of writing rather than taken from the
                        // event, so whatever the settings viewer reports now is what the block
                        // receives.
                        ((ISampleRateAwareProcess)BatchBuildBitmap).SampleRate = rate;
                        // Format trace and flush to output device
                        sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                            "TransientShaperProcessingBlock.UpdateSampleRate() called for \"{0} {1}\". Written DSP value SampleRate={2}",
                            base.Regularity, base.Regular, rate);
                    }
                }
            }
        }
        #region Public Functions

        #region Processing Settings

        public void PublishConfig()
        {
            lock (cancelList)
            {
                // Every writer checks for a DSP block under cancelList because the block is
                // allocated in DisposeMenu and freed in SaveFunction; a value changed while no
                // block exists is not written here and is only delivered by a later call.
                if (BatchBuildBitmap != null) // If there is a processing block then update it
                {
                    double valueOwner = uriLength.CurrentRealValue.RealValue;

                    // Convert from dB to moxf format
                    float moxfValue = (float)ProcessingBlockUtils.DBToGain(valueOwner);

                    // Publish update to the DSP Block
                    BatchBuildBitmap.Gain = moxfValue;
                    // Format trace and flush to output device
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "TransientShaperProcessingBlock.UpdateGain() called for \"{0} {1}\". GUI value {2}, written DSP value gain={3}",
                        base.Regularity, base.Regular, valueOwner, moxfValue);
                }
            }
        }

        public void IncreaseActivator()
        {
            lock (cancelList)
            {
                if (BatchBuildBitmap != null) // If there is a processing block then update it
                {
                    // Only the stored amount function is read here, so the block ends up with the
                    // latest value even when this call comes from a reset or a snapshot recall
                    // rather than from a knob move.
                    double valueOwner = nameIDAndreasonCount.CurrentRealValue.RealValue;

                    // Apply a gain value calculated to achieve
                    // * a nice correlation between the displayed value, and the sound change, and
                    // * to stop from clipping in the 'worst case' scenario, and
                    // * roughly match the out gain ('dry factor')
                    float moxfValue = (((float)valueOwner) / 100.0f) * 1.5f * 0.9924f;

                    // Publish update to the DSP Block
                    BatchBuildBitmap.Amount = moxfValue;
                    // Format trace and flush to output device
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "TransientShaperProcessingBlock.UpdateAmount() called for \"{0} {1}\". GUI value {2}, written DSP value amount={3}",
                        base.Regularity, base.Regular, valueOwner, moxfValue);
                }
            }
        }

        public void CopyControl()
        {
            lock (cancelList)
            {
                if (BatchBuildBitmap != null) // If there is a processing block then update it
                {
                    // The speed is passed through unscaled, so the 0..1 range of the function is
                    // the range the DSP block receives; its default is 0.5.
                    float speedValue =
                        (float)variableLength.CurrentRealValue.RealValue;

                    // Publish update to the DSP Block
                    BatchBuildBitmap.Speed = speedValue;
                    // Format trace and flush to output device
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "TransientShaperProcessingBlock.UpdateSpeed() called for \"{0} {1}\". Written DSP value speed={2}",
                        base.Regularity, base.Regular, speedValue);
                }
            }
        }

        public void UnregisterStream()
        {
            lock (cancelList)
            {
                if (BatchBuildBitmap != null) // If there is a processing block then update it
                {
                    bool disposedPosition =
                        reasonDisposedAndreasonCount.CurrentBoolValue.BoolValue;

                    // Publish update to the DSP Block
                    BatchBuildBitmap.Invert = disposedPosition;
                    // Format trace and flush to output device
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "TransientShaperProcessingBlock.UpdateInvert() called for \"{0} {1}\". Written DSP value invert={2}",
                        base.Regularity, base.Regular, disposedPosition);
                }
            }
        }

        public void DisposeMemory()
        {
            lock (cancelList)
            {
                if (BatchBuildBitmap != null) // If there is a processing block then update it
                {
                    double keywords =
                        activeOptionsAndreasonCount.CurrentRealValue.RealValue;

                    // Convert from dB to moxf format
                    float moxfValue = (float)ProcessingBlockUtils.DBToGain(keywords);

                    // Publish update to the DSP Block
                    BatchBuildBitmap.OutGain = moxfValue;
                    // Format trace and flush to output device
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "TransientShaperProcessingBlock.UpdateOutputGain() called for \"{0} {1}\". GUI value {2}, written DSP value outGain={3}",
                        base.Regularity, base.Regular, keywords, moxfValue);
                }
            }
        }
        #endregion
        #endregion

        private readonly ImageQueue uriLength; // the gain fader through the GUI.
        private readonly DeploymentLayout nameIDAndreasonCount; // the mix value of the processed and unprocessed signal.
        private readonly NodeLayout variableLength; // the speed
        private readonly ComponentLoader reasonDisposedAndreasonCount; // the invert status
        private readonly PluginDictionary captionEnabled;
        private readonly RegistryStream activeOptionsAndreasonCount; // the master fader of the plugin.

        #region Routing properties
        private PRIRORA.NetworkTypes.SoloBusToFeed lineToken;
        /// <summary>
        /// Keeps the solo bus this block feeds, then asks the solo switch to refresh so its state
        /// follows the new routing.
        /// </summary>
        void GroupInfo.FormatPath(SoloBusToFeed nameToken)
        {
            lineToken = nameToken;
            if (captionEnabled != null)
                captionEnabled.NavigateActivator();
        }

        /// <summary>
        /// Answers from the last bus stored by FormatPath; before that call lineToken is still
        /// null.
        /// </summary>
        bool TeltanexHelper.OrderDeployment(AssignerRegularity nameToken, int reasonCount)
        {
            return SoloFeedHelpers.FeedsSoloBus(lineToken, nameToken, reasonCount);
        }

        /// <summary>
        /// Returns null when there is no DSP block, so callers must handle a missing output slot.
        /// </summary>
        int? TeltanexHelper.QuoteConfig()
        {
            int? returnValue = null;

            lock (cancelList)
            {
                if (BatchBuildBitmap != null) // If there is a processing block then update it
                {
                    // Asks the block for the output slot at the fixed index
                    // keywordsSetAndreasonCount, which is always 1.
                    returnValue = BatchBuildBitmap.GetOutputSlot(keywordsSetAndreasonCount);
                }
            }
            return returnValue;
        }

        void TeltanexHelper.AllocateBuilder()
        {
            if (captionEnabled != null)
                captionEnabled.NavigateActivator();
        }

        /// <summary>
        /// This block supplies no panner gains and always returns null.
        /// </summary>
        PRIRORA.AudioServer.Common.AudioUtils.IPannerGains TeltanexHelper.NavigateMemory()
        {
            return null;
        }

        PRIRORA.AudioServer.Common.AudioUtils.FormatComponent TeltanexHelper.CleanEditor
        {
            get { return FormatComponent; }
        }
        #endregion
    }
}
