using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;


namespace AudioServer
{
    /// <summary>
    /// Processing block controlling a tape echo DSP process.
    /// </summary>
    internal class BitmapOptions : BitmapSettings, OutlineQueue, MethodService
    {
        /// <summary>
        /// The trace source for the tape echo.
        /// </summary>
        /// <value>The trace source.</value>
        public static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("TapeEcho");

        /// <summary>
        /// Gets the connection settings for the session.
        /// </summary>
        /// <value>The connect settings.</value>
        IEnumerable<FormResolver> MethodService.ConnectSelection
        {
            get
            {
                // Only the echo time function is listed here; the other functions are registered
                // through StoreFunction.
                yield return this.parentSession;
            }
        }

        /// <summary>
        /// Gets or sets the DSP tape echo process.
        /// </summary>
        /// <value>The DSP process.</value>
        public TapeEchoProcess ExtractLine
        {
            // Returns null when no process is held, and also when the stored process is not a
            // TapeEchoProcess.
            get { return this.messageList as TapeEchoProcess; }
            set { this.messageList = value; }
        }

        /// <summary>
        /// The echo time function.
        /// </summary>
        private readonly ConfigQueue parentSession;
        /// <summary>
        /// The repeats function.
        /// </summary>
        private readonly ResourceSet lineInstanceAndreasonCount;
        /// <summary>
        /// The bass function.
        /// </summary>
        private readonly TapeEchoBassFunction nameHeader;
        /// <summary>
        /// The treble function.
        /// </summary>
        private readonly ComponentContext versionList;
        /// <summary>
        /// The mix function.
        /// </summary>
        private readonly TapeEchoMixFunction optionsInstanceAndreasonCount;
        /// <summary>
        /// The wow and flutter function.
        /// </summary>
        private readonly MenuItemCollection nameDisposedAndreasonCount;
        /// <summary>
        /// The drive function.
        /// </summary>
        private readonly TapeEchoDriveFunction windowHandle;
        /// <summary>
        /// The output gain function.
        /// </summary>
        private readonly TapeEchoOutputGainFunction queryCache;

        /// <summary>
        /// Initializes a new instance of the BitmapOptions class.
        /// </summary>
        /// <param name="nameToken">The assigner regularity.</param>
        /// <param name="reasonCount">The regular index.</param>
        /// <param name="syncObjectLength">The automation section.</param>
        public BitmapOptions(AssignerRegularity nameToken, int reasonCount, AutoSection syncObjectLength)
            : base(nameToken, reasonCount, syncObjectLength, LedColourType.Purple, false, false)
        {
            // The echo time function is not passed to StoreFunction; it is reached through
            // ConnectSelection. Its time runs from 1 to 2500 ms, with 500 ms as the default.
            this.parentSession = new ConfigQueue(nameToken, reasonCount, 0, this, this, "TapeEchoTime", 500d, 1d, 2500d, "TapeEchoTempoLink", false, "TapeEchoDspDelayTime", "TapeEchoNoteValue", NoteValueUtilities.DefaultNoteValue, true, null);
            this.StoreFunction(this.lineInstanceAndreasonCount = new ResourceSet("TapeEchoRepeats", nameToken, reasonCount, 0, this));
            this.StoreFunction(this.nameHeader = new TapeEchoBassFunction("TapeEchoBass", nameToken, reasonCount, 0, this));
            this.StoreFunction(this.versionList = new ComponentContext("TapeEchoTreble", nameToken, reasonCount, 0, this));
            this.StoreFunction(this.optionsInstanceAndreasonCount = new TapeEchoMixFunction("TapeEchoMix", nameToken, reasonCount, 0, this));
            this.StoreFunction(this.nameDisposedAndreasonCount = new MenuItemCollection("TapeEchoWowAndFlutter", nameToken, reasonCount, 0, this));
            this.StoreFunction(this.windowHandle = new TapeEchoDriveFunction("TapeEchoDrive", nameToken, reasonCount, 0, this));
            this.StoreFunction(this.queryCache = new TapeEchoOutputGainFunction("TapeEchoOutputGain", nameToken, reasonCount, 0, this));
            // The in switch for the block uses the standard effect-in legends.
            this.SelectDrive("TapeEchoIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);
            // Registers the reset function for the block.
            this.AddResetFunction("TapeEchoReset");
            // The sample rate handler recomputes the delay in samples when the console rate
            // changes.
            SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += this.EnableFile;
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        private void EditToolbar()
        {
        }

        /// <summary>
        /// Allocates the DSP tape echo process.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (this.cancelList)
            {
                // Taken under the same lock as the parameter writes, so a write never sees a
                // half-replaced process.
                this.ExtractLine = DspEngine.AddCommand.TapeEchos.Allocate();
            }
        }

        /// <summary>
        /// Frees the DSP tape echo process.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (this.cancelList)
            {
                // Free is called only for a held process. The field is cleared after that either
                // way, so calling this again does nothing.
                if (this.ExtractLine != null)
                {
                    DspEngine.AddCommand.TapeEchos.Free(this.ExtractLine);
                }
                this.ExtractLine = null;
            }
        }

        /// <summary>
        /// Handles a change of the sample rate.
        /// </summary>
        /// <param name="sender">The sender object that triggered the event.</param>
        /// <param name="e">The event arguments.</param>
        private void EnableFile(object sender, EventArgs e)
        {
            // The delay is held in samples, so a new sample rate means the same time in
            // milliseconds needs a new sample count.
            this.EditRegistry();
        }

        protected double TestProcess()
        {
            // This is the current console sample rate; the echo time conversion depends on it.
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        /// <summary>
        /// Handles a change of the echo time.
        /// </summary>
        /// <param name="nameToken">The event parameter.</param>
        void OutlineQueue.ExitPlugin(int nameToken)
        {
            // The parameter is ignored; any echo time change recomputes the delay from the time
            // function's current value.
            this.EditRegistry();
        }

        /// <summary>
        /// Updates the delay of the TapeEchoProcessingBlock.
        /// </summary>
        public void EditRegistry()
        {
            // Allocation, freeing and every parameter write share this lock, so no write can reach
            // a process that is being freed or replaced.
            lock (this.cancelList)
            {
                // The process is null before allocation and after freeing; a write then is
                // skipped, not queued.
                if (this.ExtractLine != null)
                {
                    // The sample rate is read on every call, so the echo time in samples follows a
                    // rate change without the time control moving.
                    double v = this.TestProcess();
                    double delay = this.parentSession.SearchNode;
                    // Convert ms -> s, s -> samples
                    var delayInSamples = (float)(0.001 * delay * v);
                    // Write options to DSP
                    this.ExtractLine.Delay = delayInSamples;
                    BitmapOptions.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoProcessingBlock.UpdateTime() called for \"{0} {1}\". GUI value {2}, written DSP value Delay={3}", new object[] { this.Regularity, this.Regular, delay, delayInSamples });
                }
            }
        }
        /// <summary>
        /// Writes new repeats value to the dsp block
        /// </summary>
        public void NavigateProject()
        {
            lock (this.cancelList)
            {
                if (this.ExtractLine != null)
                {
                    double value = this.lineInstanceAndreasonCount.CurrentRealValue.RealValue;
                    // Write value to DSP
                    var dbToGain = (float)ProcessingBlockUtils.DBToGain(value);
                    this.ExtractLine.Repeats = dbToGain;
                    BitmapOptions.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoProcessingBlock.UpdateRepeats() called for \"{0} {1}\". GUI value {2}, written DSP value Repeats={3}", new object[] { this.Regularity, this.Regular, value, dbToGain });
                }
            }
        }
        /// <summary>
        /// Writes new bass value to the dsp block
        /// </summary>
        public void ClearAddin()
        {

            lock (this.cancelList)
            {
                if (this.ExtractLine != null)
                {
                    var realValue = this.nameHeader.CurrentRealValue.RealValue;
                    // Write options value to DSP
                    // Need to rescale to fit DSP (1 = 12dB)
                    var var = (float)((realValue + 12d) / 24d);
                    this.ExtractLine.Bass = var;
                    BitmapOptions.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoProcessingBlock.UpdateBass() called for \"{0} {1}\". GUI value {2}, written DSP value Bass={3}", new object[] { this.Regularity, this.Regular, realValue, var });
                }
            }
        }
        /// <summary>
        /// Writes new treble value to the dsp block
        /// </summary>
        public void DetachTemplate()
        {

            lock (this.cancelList)
            {
                if (this.ExtractLine != null)
                {
                    double realValue = this.versionList.CurrentRealValue.RealValue;
                    // Write options value to DSP
                    // Need to rescale to fit DSP (1 = 12dB)
                    var treble = (float)((realValue + 12d) / 24d);
                    this.ExtractLine.Treble = treble;
                    BitmapOptions.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoProcessingBlock.UpdateTreble() called for \"{0} {1}\". GUI value {2}, written DSP value Treble={3}", new object[] { this.Regularity, this.Regular, realValue, treble });
                }
            }
        }
        /// <summary>
        /// Writes new mix value to the dsp block
        /// </summary>
        public void RebuildPartition()
        {

            lock (this.cancelList)
            {
                if (this.ExtractLine != null)
                {
                    double value = this.optionsInstanceAndreasonCount.CurrentRealValue.RealValue;
                    // Write value to DSP
                    var mix = (float)(value / 100d);
                    this.ExtractLine.Mix = mix;
                    BitmapOptions.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP value Mix={3}", new object[] { this.Regularity, this.Regular, value, mix });
                }
            }
        }
        /// <summary>
        /// Writes new w&amp;f value to the dsp block
        /// </summary>
        public void ReduceMenu()
        {

            lock (this.cancelList)
            {
                if (this.ExtractLine != null)
                {
                    double value = this.nameDisposedAndreasonCount.CurrentRealValue.RealValue;
                    // Write value to DSP
                    var w_f = (float)(value / 100d);

                    this.ExtractLine.WowAndFlutter = w_f;
                    BitmapOptions.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoProcessingBlock.UpdateWowAndFlutter() called for \"{0} {1}\". GUI value {2}, written DSP value WowAndFlutter={3}", new object[] { this.Regularity, this.Regular, value, w_f });
                }
            }
        }
        /// <summary>
        /// Writes new drive value to the dsp block
        /// </summary>
        public void FreeVector()
        {

            lock (this.cancelList)
            {
                if (this.ExtractLine != null)
                {
                    double value = this.windowHandle.CurrentRealValue.RealValue;
                    // Write value to DSP
                    var drive = (float)(value / 100d);
                    this.ExtractLine.Drive = drive;
                    BitmapOptions.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoProcessingBlock.UpdateDrive() called for \"{0} {1}\". GUI value {2}, written DSP value Drive={3}", new object[] { this.Regularity, this.Regular, value, drive });
                }
            }
        }
        /// <summary>
        /// Writes new output gain value to the dsp block
        /// </summary>
        public void DisposeMemory()
        {

            lock (this.cancelList)
            {
                if (this.ExtractLine != null)
                {
                    double value = this.queryCache.CurrentRealValue.RealValue;
                    // Write value to DSP
                    var dbToGain = (float)ProcessingBlockUtils.DBToGain(value);
                    this.ExtractLine.OutputGain = dbToGain;
                    BitmapOptions.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoProcessingBlock.UpdateOutputGain() called for \"{0} {1}\". GUI value {2}, written DSP value OutputGain={3}", new object[] { this.Regularity, this.Regular, value, dbToGain });
                }
            }
        }
    }

    /// <summary>
    /// Function for the tape echo repeats.
    /// </summary>
    internal class ResourceSet : RealGenericFunction
    {
        /// <summary>
        /// The owning tape echo block.
        /// </summary>
        private readonly BitmapOptions valuesToken;
        /// <summary>
        /// The display names.
        /// </summary>
        private static readonly string[] nextUri = new string[] { "Reps", "Repeats" };
        /// <summary>
        /// Creates the default value.
        /// </summary>
        private static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(-3.0);

        /// <summary>
        /// Initializes a new instance of the ResourceSet class.
        /// </summary>
        /// <param name="nameToken">The name of the function.</param>
        /// <param name="reasonCount">The assigner regularity.</param>
        /// <param name="syncObjectLength">The regular index.</param>
        /// <param name="activeKeywords">The function index.</param>
        /// <param name="activeNames">The owning tape echo block.</param>
        public ResourceSet(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, BitmapOptions activeNames)
            : base(ResourceSet.optionsToken, -72.0, 3.0)
        {
            this.valuesToken = activeNames;
            // Unlike the other knobs here, this one is given -6 in place of NaN.
            this.SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsGain, ResourceSet.nextUri, this, false, ScaleType.Linear, -6, double.NaN, 1d, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false, 1d),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        private void DeployAssistant()
        {

        }

        /// <summary>
        /// Updates the hardware based on the current real value.
        /// </summary>
        protected override void UpdateHardware()
        {
            BitmapOptions.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoRepeatsFunction: Update Hardware called with value {0}", new object[] { this.CurrentRealValue.RealValue });

            this.valuesToken.NavigateProject();
        }
    }

    /// <summary>
    /// Function for the tape echo treble.
    /// </summary>
    internal class ComponentContext : RealGenericFunction
    {
        /// <summary>
        /// The owning tape echo block.
        /// </summary>
        private readonly BitmapOptions valuesToken;
        /// <summary>
        /// The display names.
        /// </summary>
        private static readonly string[] nextUri = new string[] { "Treb", "Treble" };
        /// <summary>
        /// Creates the default value.
        /// </summary>
        private static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(0.0);

        /// <summary>
        /// Initializes a new instance of the ComponentContext class.
        /// </summary>
        /// <param name="nameToken">The name of the function.</param>
        /// <param name="reasonCount">The assigner regularity.</param>
        /// <param name="syncObjectLength">The regular index.</param>
        /// <param name="activeKeywords">The function index.</param>
        /// <param name="activeNames">The owning tape echo block.</param>
        public ComponentContext(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, BitmapOptions activeNames)
            : base(ComponentContext.optionsToken, -12.0, 12.0)
        {
            this.valuesToken = activeNames;
            this.SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsGain, ComponentContext.nextUri, this, false, ScaleType.Linear, double.NaN, double.NaN, 1d, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false, 1d),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        private void DeployAssistant()
        {

        }

        /// <summary>
        /// Updates the hardware based on the current real value.
        /// </summary>
        protected override void UpdateHardware()
        {
            BitmapOptions.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoTrebleFunction: Update Hardware called with value {0}", new object[] { this.CurrentRealValue.RealValue });

            this.valuesToken.DetachTemplate();
        }
    }

    /// <summary>
    /// Wow and flutter knob. It ranges 0..100 % with 30 % as the default, and hands each change to
    /// the owning block.
    /// </summary>
    internal class MenuItemCollection : RealGenericFunction
    {
        /// <summary>
        /// The owning tape echo block.
        /// </summary>
        private readonly BitmapOptions valuesToken;
        /// <summary>
        /// The display names.
        /// </summary>
        private static readonly string[] nextUri = new string[] { "W&F", "Wow & Flut.", "Wow & Flutter" };
        /// <summary>
        /// Creates the default value.
        /// </summary>
        private static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(30.0);

        /// <summary>
        /// Initializes a new instance of the MenuItemCollection class.
        /// </summary>
        /// <param name="nameToken">The name of the function.</param>
        /// <param name="reasonCount">The assigner regularity.</param>
        /// <param name="syncObjectLength">The regular index.</param>
        /// <param name="activeKeywords">The function index.</param>
        /// <param name="activeNames">The owning tape echo block.</param>
        public MenuItemCollection(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, BitmapOptions activeNames)
            : base(MenuItemCollection.optionsToken, 0.0, 100.0)
        {
            this.valuesToken = activeNames;
            this.SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsPercent, MenuItemCollection.nextUri, this, false, ScaleType.Linear, double.NaN, double.NaN, 1d, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false, 1d),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        private void DeployAssistant()
        {

        }

        /// <summary>
        /// Updates the hardware based on the current real value.
        /// </summary>
        protected override void UpdateHardware()
        {
            BitmapOptions.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoWowAndFlutterFunction: Update Hardware called with value {0}", new object[] { this.CurrentRealValue.RealValue });

            this.valuesToken.ReduceMenu();
        }
    }

    /// <summary>
    /// One switch of an intercancelling set that picks an input source. It defaults to off.
    /// </summary>
    internal class ProcessContext : IntercancellingBoolGenericFunction
    {
        /// <summary>
        /// The collection that owns the input signals.
        /// </summary>
        private readonly BuilderCollection wrapperAvailableAndreasonCount;
        /// <summary>
        /// The input signal selected by this switch.
        /// </summary>
        private readonly OutlineFactory.InputSignal timerHeaderAndreasonCount;

        /// <summary>
        /// Initializes a new instance of the ProcessContext class.
        /// </summary>
        /// <param name="nameToken">The name of the function.</param>
        /// <param name="reasonCount">The assigner regularity.</param>
        /// <param name="syncObjectLength">The regular index.</param>
        /// <param name="activeKeywords">The function index.</param>
        /// <param name="activeNames">The display names.</param>
        /// <param name="colorEnabled">The owning collection.</param>
        /// <param name="reasonInstance">The input signal selected by this switch.</param>
        /// <param name="keywords">The intercancel set.</param>
        public ProcessContext(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, string[] activeNames, BuilderCollection colorEnabled, OutlineFactory.InputSignal reasonInstance, IntercancelSet keywords = null)
            : base(keywords, ProcessContext.logEnabled)
        {
            this.wrapperAvailableAndreasonCount = colorEnabled;
            this.timerHeaderAndreasonCount = reasonInstance;
            // The switch state is not carried in snapshots; it is cleared on showfile load, and
            // grouping links it to the master.
            this.SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, activeNames, this), new ClearOnlyShowfileStorageGenericStorage(this, GenericStorageProjectItemType.PathProcessing), new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// The default value.
        /// </summary>
        private static readonly BoolValueEventArgs logEnabled = BoolValueEventArgs.GetBoolValueEventArgs(false);
        /// <summary>
        /// Updates the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The switch tells the owning collection which input source it stands for; the
            // collection handles the selection.
            this.wrapperAvailableAndreasonCount.ListNetwork(this.timerHeaderAndreasonCount);
        }
    }

    /// <summary>
    /// Dim level knob for the owning collection.
    /// </summary>
    internal class QueueEditor : RealGenericFunction
    {
        /// <summary>
        /// The owning collection.
        /// </summary>
        private readonly BuilderCollection wrapperAvailableAndreasonCount;
        /// <summary>
        /// The display names.
        /// </summary>
        private static readonly string[] nextUri = new string[] { "Dim", "TB Dim" };

        /// <summary>
        /// Initializes a new instance of the QueueEditor class.
        /// </summary>
        /// <param name="nameToken">The name of the function.</param>
        /// <param name="reasonCount">The assigner regularity.</param>
        /// <param name="syncObjectLength">The regular index.</param>
        /// <param name="activeKeywords">The function index.</param>
        /// <param name="activeNames">The default value.</param>
        /// <param name="colorEnabled">The owning collection.</param>
        public QueueEditor(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, RealValueEventArgs activeNames, BuilderCollection colorEnabled)
            : base(activeNames, -85.0 - 9915.0, 0.0, -85.0)
        {
            // The dim level runs from -10000 dB (-85 - 9915), which works as silence, up to 0 dB.
            this.SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsGain, QueueEditor.nextUri, this, false, ScaleType.Linear, double.NaN, double.NaN, 1d, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false, 1d),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.PathProcessing), new OffsetRelativeMasterSlaveGenericGrouping(this));
            this.wrapperAvailableAndreasonCount = colorEnabled;
        }

        /// <summary>
        /// Updates the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // A dim change is passed to the owning collection, which works out the gains.
            this.wrapperAvailableAndreasonCount.ExitPath();
        }
    }

    /// <summary>
    /// Helpers for the adder input signals.
    /// </summary>
    internal static class OutlineFactory
    {
        /// <summary>
        /// Represents an enumeration of input signals.
        /// </summary>
        public enum InputSignal : int
        {
            /// <summary>
            /// Represents the main input.
            /// </summary>
            Main = 0,
            /// <summary>
            /// Represents the tone input.
            /// </summary>
            Tone = 1,
            /// <summary>
            /// Represents the identifier input.
            /// </summary>
            Ident = 2,
            /// <summary>
            /// Represents the talkback input.
            /// </summary>
            Talkback = 3,
            /// <summary>
            /// Represents the local talkback input.
            /// </summary>
            LocalTalkback = 4,
        }

        /// <summary>
        /// Converts an InputSignal enum value to its corresponding integer value.
        /// </summary>
        /// <param name="nameToken">The InputSignal enum value to convert.</param>
        /// <returns>The integer value corresponding to the InputSignal enum value.</returns>
        public static int OrderResource(OutlineFactory.InputSignal nameToken) { return (int)nameToken; }
        /// <summary>
        /// Converts an integer value to an InputSignal enum value.
        /// </summary>
        /// <param name="nameToken">The integer value representing an InputSignal enum.</param>
        /// <returns>The corresponding InputSignal enum value.</returns>
        public static OutlineFactory.InputSignal AddCommand(int nameToken) { return (OutlineFactory.InputSignal)nameToken; }
    }

    /// <summary>
    /// Adder block that mixes the selected source, talkback and local talkback on three DSP inputs,
    /// keeping a stored route for each of the five input signals.
    /// </summary>
    internal class ProcessDictionary : ProcessBlock, IDisposable
    {
        /// <summary>
        /// The owning collection.
        /// </summary>
        private readonly BuilderCollection childUrl;
        /// <summary>
        /// Represents an adder process used in audio processing.
        /// </summary>
        private readonly AdderProcess firstSession;
        /// <summary>
        /// The stored route for each input.
        /// </summary>
        private readonly Dictionary<int, int> valuesDisposed = new Dictionary<int, int>();
        /// <summary>
        /// Lock for the stored routes.
        /// </summary>
        private readonly object categoryCache = new object();
        /// <summary>
        /// Initializes a new instance of the ProcessDictionary class.
        /// </summary>
        /// <param name="nameToken">The owning collection.</param>
        /// <param name="reasonCount">The adder process.</param>
        protected ProcessDictionary(BuilderCollection nameToken, AdderProcess reasonCount)
            : base(WindowEventArgs.RebuildBookmark, reasonCount.Num)
        {
            // The route table and its lock are set by field initializers, which run before the
            // base constructor, so they exist at this point. All five inputs start as silence.
            this.UpdateDomain();
            this.childUrl = nameToken;
            this.firstSession = reasonCount;
        }

        /// <summary>
        /// The number of input signals.
        /// </summary>
        private static readonly int firstCategory = Enum.GetValues(typeof(OutlineFactory.InputSignal)).Length;
        /// <summary>
        /// The DSP adder input for the selected source.
        /// </summary>
        private static readonly int categoryList = 0;
        /// <summary>
        /// The DSP adder input for talkback.
        /// </summary>
        private static readonly int parentMessage = 1;
        /// <summary>
        /// The DSP adder input for local talkback.
        /// </summary>
        private static readonly int nextReason = 2;
        /// <summary>
        /// Sets all input routes to silence.
        /// </summary>
        private void UpdateDomain()
        {
            lock (this.categoryCache)
            {
                for (int index = 0; index < ProcessDictionary.firstCategory; index++)
                {
                    // Every input has an entry from construction on, so the lookup in
                    // FormatDockingPane finds a stored route for any input from 0 to 4.
                    this.valuesDisposed[index] = FixedRoutes.SILENCE;
                }
            }
        }

        /// <summary>
        /// Sets the gain value for the AdderProcess.
        /// </summary>
        /// <value>The gain value to be set.</value>
        public double SaveAddin { set { this.firstSession.Gain = value; } }
        /// <summary>
        /// Sets the alternate gain.
        /// </summary>
        /// <value>The alternate gain value to set.</value>
        public double CleanDatabase { set { this.firstSession.GainB = value; } }

        /// <summary>
        /// Sets the gain value for channel C.
        /// </summary>
        /// <value>The gain value for channel C.</value>
        public double ChangeGroup { set { this.firstSession.GainC = value; } }

        /// <summary>
        /// Allocates an adder process and returns a new instance of ProcessDictionary.
        /// </summary>
        /// <param name="nameToken">The owning collection.</param>
        /// <returns>A new instance of ProcessDictionary if an adder could be allocated, otherwise null.</returns>
        public static ProcessDictionary PublishActivity(BuilderCollection nameToken)
        {
            ProcessDictionary result;
            // Adders come from a shared engine pool; allocation can fail.
            AdderProcess value = DspEngine.AddCommand.Adders.Allocate();
            if (value != null)
            {
                result = new ProcessDictionary(nameToken, value);
                // Marked as used only once an adder is held; Dispose clears the mark after the
                // adder goes back to the pool.
                result.Used = true;
            }
            else
            {
                // Callers must check for null; no block exists when no adder is free.
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Releases the given instance.
        /// </summary>
        /// <param name="nameToken">The instance to release.</param>
        public static void InsertMethod(ProcessDictionary nameToken)
        {
            nameToken.Dispose();
        }

        /// <summary>
        /// Releases the resources used by the object.
        /// </summary>
        public void Dispose()
        {
            // The adder goes back to the engine pool here; the block must not be used after this.
            DspEngine.AddCommand.Adders.Free(this.firstSession);
            this.Used = false;
        }

        /// <summary>
        /// Gets the number of inputs.
        /// </summary>
        /// <value>
        /// The number of inputs.
        /// </value>
        public override int NumInputs { get { return ProcessDictionary.firstCategory; } }

        /// <summary>
        /// Gets the number of outputs.
        /// </summary>
        /// <value>The number of outputs.</value>
        public override int NumOutputs { get { return 1; } }

        /// <summary>
        /// Gets the input route for the specified input.
        /// </summary>
        /// <param name="input">The input index.</param>
        /// <returns>The input route for the specified input.</returns>
        public override int GetInputRoute(int input)
        {
            int result;
            lock (this.categoryCache)
            {
                // An input that was never set reads as silence.
                result = this.valuesDisposed.TryGetValueOrDefault(input, FixedRoutes.SILENCE);
            }
            return result;
        }

        /// <summary>
        /// Sets the input route for the specified input.
        /// </summary>
        /// <param name="input">The input index.</param>
        /// <param name="route">The route value to set.</param>
        public override void SetInputRoute(int input, int route)
        {
            // The route is stored first, so FormatDockingPane sends the new value and a later
            // source change can send it again.
            lock (this.categoryCache)
            {
                this.valuesDisposed[input] = route;
            }
            this.FormatDockingPane(input);
        }

        /// <summary>
        /// Updates the DSP route for the currently selected source.
        /// </summary>
        public void PrintTemplate()
        {
            this.AttachTemplate();
        }

        /// <summary>
        /// Updates the DSP adder input route for the specified input.
        /// </summary>
        /// <param name="nameToken">The input index.</param>
        private void FormatDockingPane(int nameToken)
        {
            OutlineFactory.InputSignal inputSignal = OutlineFactory.AddCommand(nameToken);
            int? dspRoute;
            dspRoute = default(int?);
            switch (inputSignal)
            {
                case OutlineFactory.InputSignal.Main:
                case OutlineFactory.InputSignal.Tone:
                case OutlineFactory.InputSignal.Ident:
                    // Only one of these is possible at any time
                    OutlineFactory.InputSignal dockLocation = this.childUrl.AddMenu();
                    // The selected source is read again on each call, so changing the selection
                    // needs PrintTemplate to send the new source's stored route.
                    if (inputSignal == dockLocation)
                    {
                        dspRoute = new int?(ProcessDictionary.categoryList);
                    }
                    break;
                // Talkback and local talkback each have their own adder input and are always
                // written, whatever source is selected.
                case OutlineFactory.InputSignal.Talkback:
                    dspRoute = new int?(ProcessDictionary.parentMessage);
                    break;
                case OutlineFactory.InputSignal.LocalTalkback:
                    dspRoute = new int?(ProcessDictionary.nextReason);
                    break;
                default:
                    // An input number outside 0..4 reaches this point, because AddCommand casts
                    // without checking the range; no route is written for it.
                    PriroraAssert.Assert(false, "UpdateDspAdderInputRoute missing handler for " + inputSignal.ToString());
                    break;
            }
            if (dspRoute.HasValue)
            {
                int route;
                lock (this.categoryCache)
                {
                    // A missing entry falls back to silence and is logged, instead of leaving the
                    // adder input at its last route.
                    if (!this.valuesDisposed.TryGetValue(nameToken, out route))
                    {
                        route = FixedRoutes.SILENCE;
                        ProcessDictionary.s_trace.TraceEvent(TraceEventType.Error, 0, "ToneIdTbProcess.UpdateDspAdderInputRoute failed to find stored route for input {0} ({1})"
                            , new object[] { nameToken, inputSignal });
                    }
                }
                // The DSP write runs outside the route lock; the lock only guards the table.
                this.firstSession.SetInputRoute(dspRoute.Value, route);
            }
        }

        /// <summary>
        /// Updates the DSP route for the currently selected source.
        /// </summary>
        private void AttachTemplate()
        {
            // The selected source is turned into its input number so it goes through the same
            // routing as any other input.
            this.FormatDockingPane(OutlineFactory.OrderResource(this.childUrl.AddMenu()));
        }

        /// <summary>
        /// Gets the output slot for the specified output.
        /// </summary>
        /// <param name="output">The output number.</param>
        /// <returns>The output slot for the specified output.</returns>
        public override int GetOutputSlot(int output)
        {
            return this.firstSession.GetOutputSlot(output);
        }

        /// <summary>
        /// Performs initialization.
        /// </summary>
        public override void Init()
        {
            this.firstSession.Init();
        }

        /// <summary>
        /// Resends the messages.
        /// </summary>
        /// <param name="connectionsForResend">The connections for resend.</param>
        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            this.firstSession.ResendMessages(connectionsForResend);
        }

        /// <summary>
        /// Checks the connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public override bool Check(Connection connection)
        {
            return this.firstSession.Check(connection);
        }
    }
}
