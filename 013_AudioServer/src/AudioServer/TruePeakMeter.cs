using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Collections.Generic;
using System.Linq;

namespace AudioServer
{
    /// <summary>
    /// True Peak Meter block.
    /// Provides a signal meter and a peak-hold meter for each channel.
    /// </summary>
    class TruePeakMeter : BitmapSettings, MemoryQueue
    {
        #region Constants, Logging and Static

        /// <summary>
        /// Fixes the count of signal meters, peak-hold meters, inputs and outputs alike;
        /// UpdateSerialMetering indexes both meter lists up to this value.
        /// </summary>
        const int NumChannels = 6;

        static readonly SeverityTraceSource logger = new SeverityTraceSource("TruePeakMeterBlock");
        #endregion

        #region Constructors
        /// <summary>
        /// Create a new TruePeakMeter 
        /// </summary>
        /// <param name="regularity">Regularity of this block (master or slave).</param>
        /// <param name="number">Number of this block.</param>
        /// <param name="autoSection">AutoSection for this block</param>
        public TruePeakMeter(AssignerRegularity regularity, int number, AutoSection autoSection)
            : base(regularity, number, autoSection, LedColourType.NotSet, false, false)
        {
            // First, create a List of all of the meter-type functions
            mixPanelMeters = new List<TruePeakMeterFunction>();
            // The two lists are built in step so that index i in each refers to the same channel;
            // UpdateSerialMetering relies on that pairing.
            peakHoldMixPanelMeters = new List<TruePeakMeterFunction>();

            // Add a group-aware meta-function first.
            AddGroupAwareFunction();

            // Define the functions and add to List
            for (int i = 0; i < NumChannels; i++)
            {
                // The process supplies separate meter indices for signal and peak-hold, so each
                // channel's two functions read different DSP meters.
                mixPanelMeters.Add(new TruePeakMeterFunction("TruePeakMeterSignalMeter", regularity, number, i, this, GroupingAwareFunction, TruePeakMeterProcess.GetSignalMeterIndex(i)));
                peakHoldMixPanelMeters.Add(new TruePeakMeterFunction("TruePeakMeterPeakHoldMeter", regularity, number, i, this, GroupingAwareFunction, TruePeakMeterProcess.GetPeakHoldMeterIndex(i)));
            }

            // Store these functions for serial control etc.
            foreach (TruePeakMeterFunction function in mixPanelMeters.Concat(peakHoldMixPanelMeters))
            {
                // The signal meters are stored before the peak-hold meters, so all six of one kind
                // come before any of the other.
                StoreAssignerFunction(function);
            }

            // Also define a reset function
            // Create Assigner function
            TruePeakMeterResetFunction resetFunction = new TruePeakMeterResetFunction("TruePeakMeterResetPeakHold", regularity, number, 0, this);
            // The reset function has a single instance at index 0 and acts on the whole block, not
            // on one channel.
            StoreAssignerFunction(resetFunction);

            // Create PressHoldSwitch adaptor to convert momentaries to the reference-counting method used by the Business Logic.
            // No need to hang on to the reference to this function: it should stay connected to the BL for the lifecycle of the element
            new PressHoldSwitch(resetFunction.Id, resetFunction.Id.Name + ".PressHold");

            // The release and target functions are stored against the auto section rather than
            // this block, so they go with the section's snapshot storage.
            StoreFunction(new TruePeakMeterOnOffFunction("TruePeakMeterRelease", regularity, number, 0, autoSection));
            StoreFunction(new TruePeakMeterTargetFunction("TruePeakMeterTarget", regularity, number, 0, autoSection));

            // Define which functions are included in reset processing
            AddResetFunction("TruePeakMeterReset");

            // Add input source selector.
            SelectDrive("TruePeakMeterIn", true, PathLoader.OptionsHelper.nameToken, StandardLegends.FxInLegends);
            // The input is marked not available from the start; nothing shown in this class sets
            // it back.
            windowToken.GenericAssignerFunction.SetInputValidity(InputValidity.InputInvalid, true);

            // Configure is deferred until the format info exists, because the meters cannot be
            // given format components before then.
            CallWhenFormatInfoReady(Configure);
        }
        #endregion

        #region Declarations and Properties
        private readonly List<TruePeakMeterFunction> mixPanelMeters;
        private readonly List<TruePeakMeterFunction> peakHoldMixPanelMeters;

        public override int NumInputs => NumChannels;
        public override int NumOutputs => NumChannels;


        /// <summary>
        /// The getter returns null when messageList holds no TruePeakMeterProcess. Every access
        /// shown is made under lock on cancelList, and new accesses should follow the same rule.
        /// </summary>
        TruePeakMeterProcess truePeakMeterProcess_CrossThreadUsage_lock
        {
            get { return messageList as TruePeakMeterProcess; }
            set { messageList = value; }
        }

        /// <summary>
        /// Attach and initialise the truePeakMeterProcess linked to this module
        /// </summary>
        protected override void DisposeMenu()
        {
            // Taken under the same lock as release and reset, so a reset cannot see a process that
            // is half-allocated or already freed.
            lock (cancelList)
            {
                truePeakMeterProcess_CrossThreadUsage_lock = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.TruePeakMeters.Allocate();
            }
        }

        /// <summary>
        /// Detach the truePeakMeterProcess
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                // The null check makes a repeat call, or a call made before allocation, do
                // nothing.
                if (truePeakMeterProcess_CrossThreadUsage_lock != null)
                {
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.TruePeakMeters.Free(truePeakMeterProcess_CrossThreadUsage_lock);
                    // Clearing the field after Free stops ResetPeakHold from reaching a process
                    // that has gone back to the pool.
                    truePeakMeterProcess_CrossThreadUsage_lock = null;
                }
            }
        }

        /// <summary>
        /// Update the source info of all the meters of this block.
        /// </summary>
        public void RemoveIcon()
        {
            // Refreshes the source info only; validity and format components stay as
            // UpdateSerialMetering last left them.
            foreach (TruePeakMeterFunction function in mixPanelMeters.Concat(peakHoldMixPanelMeters))
            {
                function.UpdateMeterSourceInfo();
            }
        }


        /// <summary>
        /// OfType drops any grouped block that is not a TruePeakMeter, and also drops null entries.
        /// </summary>
        private IEnumerable<TruePeakMeter> SlaveBlocks => GroupingAwareFunction.GetSlaveBlocks().OfType<TruePeakMeter>();
        private IEnumerable<TruePeakMeter> MasterBlocks => GroupingAwareFunction.GetMasterBlocks().OfType<TruePeakMeter>();

        /// <summary>
        /// Returns either the formatInfo from this instance, or else the formatInfo of the first master-block found.
        /// </summary>
        /// <returns>A format instance, or null if there are no master blocks.</returns>
        private Format GetFormat()
        {
            // A block with its own format info always uses it; master blocks are consulted only
            // when this block has none.
            if (FormatInfo != null)
            {
                return FormatInfo.GetFormat();
            }

            else
            {
                {
                    // The first master's format wins. The result is null when no master exists
                    // or that master has no format info.
                    return MasterBlocks?.Where(master => master != null)
                        .Select(master => master.FormatInfo?.GetFormat())
                        .FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Updates the validity and format components of the meters from the current format.
        /// </summary>
        private void UpdateSerialMetering()
        {
            // A null format leaves every meter marked not available, with no format component.
            Format format = GetFormat();
            FormatComponent[] formatInfoComponents =
                // Get the formatInfo from this instance
                format?
                    // And retrieve strongly-typed formatInfo Components
                    .FormatComponents?
                    // Convert to an array
                    .ToArray();

            for (int i = 0; i < NumChannels; ++i)
            {
                FormatComponent formatInfoComponent = null;
                OutputValidity newOutputValidity = OutputValidity.OutputInvalid;

                // Channels beyond the format's component count are marked not available. For
                // example, a stereo format with 2 components enables channels 0 and 1 and disables
                // channels 2 to 5.
                if (formatInfoComponents != null && i < formatInfoComponents.Length)
                {
                    formatInfoComponent = formatInfoComponents[i];
                    newOutputValidity = OutputValidity.OutputValid;
                }

                // Signal and peak-hold meters for the same channel always get the same validity
                // and component, so the two stay consistent.
                mixPanelMeters[i].SetOutputValidity(newOutputValidity, false);
                mixPanelMeters[i].FormatComponent = formatInfoComponent;
                mixPanelMeters[i].UpdateMeterSourceInfo();
                peakHoldMixPanelMeters[i].SetOutputValidity(newOutputValidity, false);
                peakHoldMixPanelMeters[i].FormatComponent = formatInfoComponent;
                peakHoldMixPanelMeters[i].UpdateMeterSourceInfo();
            }
        }

        /// <summary>
        /// Utility function to conditionally establish actions necessary after the formatInfo is signalled as available.
        /// </summary>
        private void Configure()
        {
            // The handler is attached only if the format info exists when Configure runs; a block
            // without its own format info is not updated on later format changes.
            if (FormatInfo != null)
                FormatInfo.FormatChangedEvent += Reconfigure;

            // Runs even without FormatInfo, so a slave block can still pick up a master's format.
            UpdateSerialMetering();
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Updates the meters when the format changes.
        /// </summary>
        private void Reconfigure(FormatChangeType changeType)
        {
            UpdateSerialMetering();
        }
        #endregion

        /// <summary>
        /// Resets the Peaks in the DSP (for this and any 'slaved' meter block)
        /// </summary>
        public void ResetPeakHold()
        {
            // Only a master fans the reset out to its slaves. A slave does not call back up to its
            // master, so the recursion stops after one level.
            if (AssignerRegularityHelper.IsMasterRegularity(Regularity))
            {
                foreach (TruePeakMeter slave in SlaveBlocks)
                {
                    slave.ResetPeakHold();
                }
            }

            // Slaves are reset before this block's own DSP process; a block with no allocated
            // process only logs nothing and skips its own reset.
            lock (cancelList)
            {
                if (truePeakMeterProcess_CrossThreadUsage_lock != null)
                {
                    truePeakMeterProcess_CrossThreadUsage_lock.ResetPeakHold();
                    logger.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "ResetPeakHoldInDsp called for \"{0} {1}\".", Regularity, Regular);
                }
            }

        }
    }

    /// <summary>
    /// Switch function that resets the peak hold of its meter block.
    /// </summary>
    class TruePeakMeterResetFunction : DisableableAssignerFunction
    {
        /// <summary>
        /// Legends are given from shortest to longest.
        /// </summary>
        static readonly string[] legends = { "Res", "Reset", "Reset Peak Hold" };

        private readonly TruePeakMeter meterBlock;

        /// <summary>
        /// Construct the function
        /// </summary>
        public TruePeakMeterResetFunction(string name, AssignerRegularity regularity, int number, int index, TruePeakMeter parent)
            : base(name, regularity, number, index, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
        {
            AddLegends(legends);
            meterBlock = parent;
        }

        protected override void Input(ValueEventArgs n)
        {
            // Only presses and On states trigger a reset; releases and other value types are
            // ignored.
            if ( n is SwitchValueEventArgs e)
            {
                if (e.SwitchValue == SwitchEventType.Press || e.SwitchValue == SwitchEventType.On)
                {
                    // Tell the BL to perform a reset and get it processed in the audio thread
                    meterBlock.ResetPeakHold();
                }
            }
        }
    }



    class TruePeakMeterTargetFunction : RealGenericFunction
    {
        static readonly string[] legends = new string[] { "Tar", "Target" };
        /// <summary>
        /// The default of 0 lies inside the knob's range of -60 to 3.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);

        public TruePeakMeterTargetFunction(
            string name,
            AssignerRegularity regularity,
            int number,
            int index,
            AutoSection autoSection)
            : base(
                  defaultValue,
                  -60,
                  3,
                  double.NaN,
                  double.NaN,
                  false)
        {
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, number, index, DisplayAs.DisplayAsDbFS, legends, this, false),
                new SnapshotStorageGenericStorage(this, autoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Left empty on purpose: the target value is stored, linked and displayed, but nothing is
        /// sent to hardware from here.
        /// </summary>
        protected override void UpdateHardware() { }
    }

    /// <summary>
    /// Bias level knob.
    /// </summary>
    class Bias : RealGenericFunction
    {
        static readonly string[] legends = new string[] { "Bias" };
        /// <summary>
        /// The default of 0.25 lies inside the knob's range of 0 to 1.
        /// </summary>
        static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.25);

        private readonly UpMixerBlock referenceTree;

        /// <summary>
        /// Construct the function
        /// </summary>
        public Bias(string name, AssignerRegularity regularity, int number, int index, UpMixerBlock tree)
            : base(
                  defaultValue,
                  0,
                  1,
                  double.NaN,
                  double.NaN,
                  false)
        {
            referenceTree = tree;
            
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, number, index, DisplayAs.DisplayAsReal, legends, this, false, ScaleType.Linear),
                new SnapshotStorageGenericStorage(this, referenceTree.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware() 
        {
            // Every bias change goes straight to the reference tree through this call.
            referenceTree.PrintAssembly();
        }
    }


    /// <summary>
    /// Centre level knob.
    /// </summary>
    class CentreLevel : RealGenericFunction
    {
        static readonly string[] legends = { "Cntr", "Centre", "Centre Level" };
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);

        private readonly UpMixerBlock referenceTree;

        /// <summary>
        /// Construct the function
        /// </summary>
        public CentreLevel(string name, AssignerRegularity regularity, int number, int index, UpMixerBlock tree)
            : base(
                  defaultValue,
                  -6,
                  6,
                  double.NaN,
                  double.NaN,
                  false)
        {
            referenceTree = tree;

            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, number, index, DisplayAs.DisplayAsGain, legends, this, false),
                new SnapshotStorageGenericStorage(this, referenceTree.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware() 
        {
            referenceTree.DeployPane();
        }   
    }

    class StereoPanDivergence : RealGenericFunction
    {
        /// <summary>
        /// The default of 75 lies inside the range of 0 to 100. The legends come from
        /// StandardLegends rather than a local array.
        /// </summary>
        static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(75);

        private readonly UpMixerBlock referenceTree;

        /// <summary>
        /// Construct the function
        /// </summary>
        public StereoPanDivergence(string name, AssignerRegularity regularity, int number, int index, UpMixerBlock tree)
            : base(
                  defaultValue,
                  0,
                  100,
                  double.NaN,
                  double.NaN,
                  false)
        {
            referenceTree = tree;

            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, number, index, DisplayAs.DisplayAsPanDivergence, StandardLegends.PanDivergenceLegends, this, false),
                new SnapshotStorageGenericStorage(this, referenceTree.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware() 
        {
            referenceTree.PublishReference();
        }
    }

    class SubwooferLevel : RealGenericFunction
    {
        static readonly string[] legends = new string[] { "LFE", "LFE Level" };
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);

        private readonly UpMixerBlock referenceTree;

        /// <summary>
        /// Construct the function
        /// </summary>
        public SubwooferLevel(string name, AssignerRegularity regularity, int number, int index, UpMixerBlock tree)
            : base(
                  defaultValue,
                  -10000,
                  0,
                  -85,
                  double.NaN,
                  false)
        {
            referenceTree = tree;

            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, number, index, DisplayAs.DisplayAsGain, legends, this, false),
                new SnapshotStorageGenericStorage(this, referenceTree.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware() 
        {
            // Each function calls a different method on the shared reference tree, so changing one
            // knob does not call the others' methods.
            referenceTree.LoadDockingPane();
        }
    }
}
