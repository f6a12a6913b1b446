/*
 * Implements a two-input, two-output scope processing block and the small functions attached to
 * it: per-input invert switches, enum settings, trigger buttons that reset block state, and a
 * meter feed. The block takes a process object from the DSP engine's LissajousPhaseScopes pool in
 * DisposeMenu and returns it in SaveFunction. Both of those steps, and the zoom write in
 * ReduceSolution, run under a lock on cancelList, so they are serialised against one another.
 * Master-regularity instances wait for format info and then follow format changes, relabelling the
 * invert switches and rebuilding the meter source list each time. The real, enum and bool
 * functions each persist through snapshot storage and link master and slave values, and all but
 * TemplateTree forward changes to the block through UpdateHardware.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
namespace AudioServer
{
    #region LissajousPhaseScopeBlock
    /// <summary>
    /// Block with a fixed two inputs and outputs; EditDrive holds the engine-side process object
    /// and is null whenever none is held.
    /// </summary>
    internal sealed class GroupSerializer : VectorAttribute
    {
        #region Constructor
        public GroupSerializer(AssignerRegularity regularity, int regular, AutoSection autoSection)
            : base(regularity, regular, autoSection, BlockName)
        {
            // One invert switch per input, so the inputIndex passed to each ClientSet matches its
            // position in InputPhaseInvertedGn, which UpdateInputLegends relies on.
            for (int i = 0; i < NumInputs; ++i)
            {
                var t = new ClientSet("LissajousPhaseScopePhaseInvert", regularity, regular, i, i, this);
                InputPhaseInvertedGn.Add(t);
                // Each switch is registered with the block using a white LED colour.
                StoreFunction(t, LedColourType.White);
            }

            // The assignment inside the call both fills the readonly graphFunction field and
            // registers the same instance, which the language allows only because this runs in the
            // constructor.
            StoreAssignerFunction(graphFunction = new PRIRORA.AudioServer.LissajousGraphAssignerFunction("LissajousPhaseScopeGraph", regularity, regular, 0, this, GroupingAwareFunction, 0, DisplayAs.DisplayAsGraph), null);

            // Only master-regularity blocks follow format info, so the switches on a slave block
            // keep the plain legends they were created with.
            if (AssignerRegularityHelper.IsMasterRegularity(regularity))
            {
                CallWhenFormatInfoReady(OnFormatInfoReady);
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Typed view over the base messageList field; the getter uses as, so it returns null if
        /// messageList holds anything other than a LissajousPhaseScopeProcess.
        /// </summary>
        public LissajousPhaseScopeProcess EditDrive
        {
            get
            {
                return messageList as LissajousPhaseScopeProcess;
            }
            set
            {
                messageList = value;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Subscribes before the first relabel so that later format changes keep the legends
        /// current; when FormatInfo is null it still relabels, with empty prefixes.
        /// </summary>
        private void OnFormatInfoReady()
        {
            if (FormatInfo != null)
            {
                FormatInfo.FormatChangedEvent += OnFormatChanged;
            }
            UpdateInputLegends();
        }

        /// <summary>
        /// The change type is ignored; every change rebuilds all the legends from the current
        /// format.
        /// </summary>
        private void OnFormatChanged(FormatChangeType formatChangeType)
        {
            UpdateInputLegends();
        }

        private void UpdateInputLegends()
        {
            // The null-conditional chain tolerates missing format info, format or component list,
            // any of which leaves labels null.
            var labels = FormatInfo?.GetFormat()?.FormatComponents?.ToArray();
            for (var i = 0; i < InputPhaseInvertedGn.Count; ++i)
            {
                // Switch i gets label i plus a space, or an empty prefix when there are fewer
                // labels than switches. For example, labels L and R give "L " and "R "; a single
                // label L gives "L " and "".
                InputPhaseInvertedGn[i].AttachCommand((labels != null && i < labels.Length ? labels[i].Label + " " : string.Empty));
            }
        }
        #endregion

        #region ProcessingBlockBase Overrides
        /// <summary>
        /// Fixed at 2, which also sets how many invert switches the constructor creates.
        /// </summary>
        public override int NumInputs
        {
            get
            {
                return 2;
            }
        }

        public override int NumOutputs
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Takes a process object from the engine pool and stores it in EditDrive, under the same
        /// lock that SaveFunction and ReduceSolution use.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                EditDrive = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.LissajousPhaseScopes.Allocate();
            }
        }

        /// <summary>
        /// Returns the object to the pool only if one is held, then clears EditDrive, so a second
        /// call frees nothing and ReduceSolution skips its write.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (EditDrive != null)
                {
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.LissajousPhaseScopes.Free(EditDrive);
                }
                EditDrive = null;
            }
        }

        /// <summary>
        /// Reads the current zoom value, narrows it from double to float and writes it to the
        /// process object; nothing is written while no object is held. For example, a value of 10.0
        /// is written as 10f.
        /// </summary>
        public override void ReduceSolution()
        {
            lock (cancelList)
            {
                if (EditDrive != null)
                {
                    var GUIVal = ZoomGn.CurrentRealValue.RealValue;

                    var zoom = (float)GUIVal;

                    EditDrive.Zoom = zoom;

                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "LissajousPhaseScopeProcessingBlock.UpdateZoom called for \"{0} {1}\". GUI val {2}, written DSP val {3}", Regularity, Regular, GUIVal, zoom);
                }
            }
        }
        #endregion

        #region Private Data Members
        private readonly PRIRORA.AudioServer.LissajousGraphAssignerFunction graphFunction;
        private const string BlockName = "LissajousPhaseScope";
        #endregion
    }
    #endregion
    #region LissajousPhaseScopeZoomFunction
    /// <summary>
    /// Real-valued setting with a default of 10 and a range of 1 to 100, shown as a knob with the
    /// meter attack legends. UpdateHardware is empty, so this function itself pushes nothing to the
    /// engine.
    /// </summary>
    internal class TemplateTree : RealGenericFunction
    {
        #region Constructor
        public TemplateTree(string name, AssignerRegularity regularity, int regular, int index, VectorAttribute block)
            : base(DefaultZoom, 1.0, 100.0, double.NaN, double.NaN, false)
        {
            this.block = block;

            SetFunctions(
                genericAssignerFunction: new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.DisplayAsReal, StandardLegends.MeterAttackLegends, this),
                genericStorage: new SnapshotStorageGenericStorage(this, block.AutoSection, null),
                genericGrouping: new LinkToMasterSlaveGenericGrouping(this));
        }
        #endregion

        #region GenericFunctionBase Overrides
        protected override void UpdateHardware()
        {
        }
        #endregion

        #region PrivateData Members
        private static readonly RealValueEventArgs DefaultZoom = new RealValueEventArgs(10.0);
        private readonly VectorAttribute block;
        #endregion
    }
    #endregion
    #region LissajousPhaseScopeIntegrationFunction
    /// <summary>
    /// Enum setting defaulting to OneSec; each change is traced at verbose level and handed to the
    /// block's UpdateLeqIntegration.
    /// </summary>
    internal class GroupTree : EnumGenericFunction<PhaseScopeLeqIntegration>
    {
        #region Constructor
        public GroupTree(string name, AssignerRegularity regularity, int regular, int index, VectorAttribute block)
            : base(DefaultValue)
        {
            this.block = block;

            SetFunctions(
                new EnumGenericAssignerFunction<PhaseScopeLeqIntegration>(name, regularity, regular, index, Legends, this, DisplayAs.DisplayAsEnum),
                new SnapshotStorageGenericStorage(this, block.AutoSection, null),
                new LinkToMasterSlaveGenericGrouping(this));
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Short, medium and long forms of the same legend, ordered by length.
        /// </summary>
        private static readonly string[] Legends = { "Int", "Integration", "Integration Time" };
        #endregion

        #region GenericFunctionBase Overrides
        protected override void UpdateHardware()
        {
            VectorAttribute.TraceSource.TraceEvent(TraceEventType.Verbose, 0, "PhaseScopeLeqIntegrationFunction: Update Hardware called with value {0}", CurrentEnumValue);
            block.UpdateLeqIntegration();
        }
        #endregion

        #region PrivateData Members
        private static readonly EnumValueEventArgs<PhaseScopeLeqIntegration> DefaultValue = EnumValueEventArgs<PhaseScopeLeqIntegration>.GetEnumValueEventArgs(PhaseScopeLeqIntegration.OneSec);
        private readonly VectorAttribute block;
        #endregion
    }
    #endregion
    #region LissajousPhaseScopeBackupFunction
    /// <summary>
    /// Trigger button that resets the block's Leq and then spreads the reset across the grouping: a
    /// slave resets its masters, and a master resets its slaves. Linked blocks are reached by
    /// calling ResetLeq directly, not through their own trigger.
    /// </summary>
    internal class TextFileContext : TriggerSwitchAssignerFunction
    {
        #region Constructor
        public TextFileContext(string name, AssignerRegularity regularity, int regular, int index, VectorAttribute block, ProcessingBlockGroupingAwareFunction groupingAwareFunction)
            : base(name, regularity, regular, index, LedStatus.FastFlash, LedStatus.On, LedStatus.On)
        {
            this.block = block;
            this.groupingAwareFunction = groupingAwareFunction;
        }
        #endregion


        #region CommandLEDFunctionBase Overrides
        protected override void TriggerInput()
        {
            block.ResetLeq();

            // A regularity that is neither master nor slave resets only its own block.
            if (AssignerRegularityHelper.IsSlaveRegularity(Regularity))
            {
                foreach (var master in groupingAwareFunction.GetMasterBlocks().OfType<VectorAttribute>())
                {
                    master.ResetLeq();
                }
            }
            else if (AssignerRegularityHelper.IsMasterRegularity(Regularity))
            {
                foreach (var slave in groupingAwareFunction.GetSlaveBlocks().OfType<VectorAttribute>())
                {
                    slave.ResetLeq();
                }
            }
        }
        #endregion

        #region Private Data Members
        private readonly VectorAttribute block;
        private readonly ProcessingBlockGroupingAwareFunction groupingAwareFunction;
        #endregion
    }
    #endregion
    #region LissajousPhaseScopeMeterAssignerFunction
    /// <summary>
    /// Meter display function that takes no input. It keeps a list of peak and signal meter pairs,
    /// rebuilt from the single slave block's process, and copies that list into each prepare
    /// message.
    /// </summary>
    internal class BuilderToken : DisableableAssignerFunction
    {
        private readonly VectorAttribute block;
        private readonly ProcessingBlockGroupingAwareFunction groupingAwareFunction;
        private readonly List<MeterPrepareEventArgs.DspPeakSourceInfo> sourceInfos = new List<MeterPrepareEventArgs.DspPeakSourceInfo>();
        /// <summary>
        /// Guards sourceInfos, which RebuildSourceInfo rewrites on format-change callbacks while
        /// CollatePrepareData reads it.
        /// </summary>
        private readonly object sourceInfoLock = new object();

        public BuilderToken(string name, AssignerRegularity regularity, int regular, int index, VectorAttribute block, ProcessingBlockGroupingAwareFunction groupingAwareFunction, DisplayAs displayAs = DisplayAs.DisplayAsMeter)
            : base(name, regularity, regular, index, displayAs, null, InputValidity.InputInvalid, OutputValidity.OutputInvalid, DisplayUnits.DisplayUnitsUnknown)
        {
            this.block = block;
            this.groupingAwareFunction = groupingAwareFunction;

            if (AssignerRegularityHelper.IsMasterRegularity(regularity))
            {
                this.block.CallWhenFormatInfoReady(OnFormatInfoReady);
            }

            SetInputValidity(InputValidity.InputInvalid, true);
        }

        /// <summary>
        /// Builds the list once straight away, passing Unknown as the change type, then subscribes
        /// so the list is rebuilt on every later format change.
        /// </summary>
        private void OnFormatInfoReady()
        {
            RebuildSourceInfo(FormatChangeType.Unknown);
            if (block.FormatInfo != null)
            {
                block.FormatInfo.FormatChangedEvent += RebuildSourceInfo;
            }
        }

        /// <summary>
        /// The change type is ignored; every call clears the whole list and rebuilds it.
        /// </summary>
        private void RebuildSourceInfo(FormatChangeType _)
        {
            lock (sourceInfoLock)
            {
                sourceInfos.Clear();
                var slaveBlocks = groupingAwareFunction.GetSlaveBlocks().OfType<VectorAttribute>().ToList();
                // Only exactly one slave block yields entries. With zero or several slaves, or a
                // slave with no process, the list stays empty, yet PrepareAgain still runs.
                if (slaveBlocks.Count == 1)
                {
                    var updateAspect = slaveBlocks[0].PhaseScopeProcess;
                    if (updateAspect != null)
                    {
                        List<FormatComponent> inputFormats = null;
                        if (block.FormatInfo != null && block.FormatInfo.GetFormat() != null)
                        {
                            inputFormats = block.FormatInfo.GetFormat().FormatComponents.ToList();
                        }

                        var haveValidInputFormats = inputFormats != null && inputFormats.Count > 0;
                        // One entry per format component when the format has components, otherwise
                        // one per block input. For example, 6 components with 2 meter ID sets give
                        // entries for indexes 0 and 1 only; with no format, NumInputs gives 2.
                        var numMeasuringSets = haveValidInputFormats ? inputFormats.Count : block.NumInputs;
                        var meterIdSets = updateAspect.SigPeakMeterIDs;

                        for (var i = 0; i < numMeasuringSets; ++i)
                        {
                            // Indexes beyond the available meter ID sets are skipped rather than
                            // throwing.
                            if (i < meterIdSets.Count)
                            {
                                // The meter type is cast to short for MeterEntry; the third
                                // argument is 0 for both entries.
                                var peakMeter = new MeterEntry((short)meterIdSets[i].PeakHoldMeterID.MeterType, meterIdSets[i].PeakHoldMeterID.MeterNum, 0);
                                var signalMeter = new MeterEntry((short)meterIdSets[i].SignalMeterID.MeterType, meterIdSets[i].SignalMeterID.MeterNum, 0);
                                MeterSourceFormattingInfo sourceInfo;
                                // A null component falls back to format-unaware formatting for
                                // that entry only.
                                if (haveValidInputFormats && inputFormats[i] != null)
                                {
                                    sourceInfo = inputFormats[i].ToMeterSourceFormattingInfo();
                                }
                                else
                                {
                                    sourceInfo = MeterSourceFormattingInfo.FormatUnawareFormattingInfo;
                                }
                                sourceInfos.Add(new MeterPrepareEventArgs.DspPeakSourceInfo(peakMeter, signalMeter, sourceInfo));
                            }
                        }
                    }
                }
            }
            // Runs after the lock is released, and runs on every rebuild, including one that left
            // the list empty.
            PrepareAgain();
        }

        /// <summary>
        /// Public rebuild entry point. It acts only for master-regularity blocks, matching the
        /// constructor, which subscribes only masters.
        /// </summary>
        public void CleanSolution()
        {
            if (AssignerRegularityHelper.IsMasterRegularity(block.Regularity))
            {
                RebuildSourceInfo(FormatChangeType.Unknown);
            }
        }
        /// <summary>
        /// Creates the prepare message on first use, then replaces its source list with a copy of
        /// sourceInfos taken under the lock, before calling the base implementation.
        /// </summary>
        protected override void CollatePrepareData()
        {
            if (PrepareData == null)
            {
                PrepareData = new MeterPrepareEventArgs();
            }
            var inf = PrepareData as MeterPrepareEventArgs;
            lock (sourceInfoLock)
            {
                inf.SourceInfoList.Clear();
                inf.SourceInfoList.AddRange(sourceInfos);
            }

            base.CollatePrepareData();
        }

        /// <summary>
        /// This function only displays, so any input is logged as an error and otherwise dropped.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            VectorAttribute.TraceSource.TraceEvent(TraceEventType.Error, 0, "PhaseScopeMeterAssignerFunction.Input() called, but doesn't expect input");
        }
    }
    #endregion
    #region LissajousPhaseScopeMeterTypeFunction
    /// <summary>
    /// Enum setting defaulting to Peak, shown with the standard meter type legends; changes are
    /// traced and handed to UpdateMeterType.
    /// </summary>
    internal class PluginSerializer : EnumGenericFunction<PhaseScopeMeterType>
    {
        #region Constructor

        public PluginSerializer(string name, AssignerRegularity regularity, int regular, int index, VectorAttribute block)
            : base(DefaultValue)
        {
            this.block = block;

            SetFunctions(
                new EnumGenericAssignerFunction<PhaseScopeMeterType>(name, regularity, regular, index, StandardLegends.MeterTypeLegends, this, DisplayAs.DisplayAsEnum),
                new SnapshotStorageGenericStorage(this, block.AutoSection, null),
                new LinkToMasterSlaveGenericGrouping(this));
        }
        #endregion

        #region GenericFunctionBase Overrides
        protected override void UpdateHardware()
        {
            VectorAttribute.TraceSource.TraceEvent(TraceEventType.Verbose, 0, "PhaseScopeMeterTypeFunction: Update Hardware called with value {0}", CurrentEnumValue);
            block.UpdateMeterType();
        }
        #endregion

        #region PrivateData Members
        private static readonly EnumValueEventArgs<PhaseScopeMeterType> DefaultValue = EnumValueEventArgs<PhaseScopeMeterType>.GetEnumValueEventArgs(PhaseScopeMeterType.Peak);
        private readonly VectorAttribute block;
        #endregion
    }
    #endregion
    #region LissajousPhaseScopeDisplayFunction
    /// <summary>
    /// Follows the same pattern as TextFileContext but for peak hold: it resets this block, then
    /// its masters when a slave or its slaves when a master.
    /// </summary>
    internal class VectorScope : TriggerSwitchAssignerFunction
    {
        #region Constructor
        public VectorScope(string name, AssignerRegularity regularity, int regular, int index, VectorAttribute block, ProcessingBlockGroupingAwareFunction groupingAwareFunction)
            : base(name, regularity, regular, index, LedStatus.FastFlash, LedStatus.On, LedStatus.On)
        {
            this.block = block;
            this.groupingAwareFunction = groupingAwareFunction;
        }
        #endregion

        #region CommandLEDFunctionBase Overrides
        /// <summary>
        /// A regularity that is neither master nor slave resets only its own block's peak hold.
        /// </summary>
        protected override void TriggerInput()
        {
            block.ResetPeakHold();

            if (AssignerRegularityHelper.IsSlaveRegularity(Regularity))
            {
                foreach (var master in groupingAwareFunction.GetMasterBlocks().OfType<VectorAttribute>())
                {
                    master.ResetPeakHold();
                }
            }
            else if (AssignerRegularityHelper.IsMasterRegularity(Regularity))
            {
                foreach (var slave in groupingAwareFunction.GetSlaveBlocks().OfType<VectorAttribute>())
                {
                    slave.ResetPeakHold();
                }
            }
        }
        #endregion

        #region Private Data Members
        private readonly VectorAttribute block;
        private readonly ProcessingBlockGroupingAwareFunction groupingAwareFunction;
        #endregion
    }
    #endregion
    #region LissajousPhaseScopePeakHoldTimeFunction
    /// <summary>
    /// Enum setting defaulting to ThreeSec with the standard peak hold time legends; changes are
    /// traced and handed to UpdatePeakHoldTime.
    /// </summary>
    internal class AssemblyTable : EnumGenericFunction<PhaseScopePeakHoldTime>
    {
        #region Constructor
        public AssemblyTable(string name, AssignerRegularity regularity, int regular, int index, VectorAttribute block)
            : base(DefaultValue)
        {
            this.block = block;

            SetFunctions(
                new EnumGenericAssignerFunction<PhaseScopePeakHoldTime>(name, regularity, regular, index, StandardLegends.MeterPeakHoldTimeLegends, this, DisplayAs.DisplayAsEnum),
                new SnapshotStorageGenericStorage(this, block.AutoSection, null),
                new LinkToMasterSlaveGenericGrouping(this));
        }
        #endregion

        #region GenericFunctionBase Overrides
        protected override void UpdateHardware()
        {
            VectorAttribute.TraceSource.TraceEvent(TraceEventType.Verbose, 0, "PhaseScopePeakHoldTimeFunction: Update Hardware called with value {0}", CurrentEnumValue);
            block.UpdatePeakHoldTime();
        }
        #endregion

        #region PrivateData Members
        private static readonly EnumValueEventArgs<PhaseScopePeakHoldTime> DefaultValue = EnumValueEventArgs<PhaseScopePeakHoldTime>.GetEnumValueEventArgs(PhaseScopePeakHoldTime.ThreeSec);
        private readonly VectorAttribute block;
        #endregion
    }
    #endregion
    #region LissajousPhaseScopePhaseInvertFunction
    /// <summary>
    /// Boolean switch with a default of false, bound to one block input; UpdateHardware passes the
    /// stored inputIndex so the block knows which input's invert changed.
    /// </summary>
    internal class ClientSet : BoolGenericFunction
    {
        #region Constructor
        public ClientSet(string name, AssignerRegularity regularity, int regular, int index, int inputIndex, VectorAttribute block) : base(DefaultValue, false)
        {
            this.inputIndex = inputIndex;
            this.block = block;
            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular, index, Legends, this),
                new SnapshotStorageGenericStorage(this, block.AutoSection, null),
                new LinkToMasterSlaveGenericGrouping(this));
        }
        #endregion

        #region Private Methods
        private static readonly string[] Legends = { "Inv", "Invert", "Phase Invert" };
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;

        /// <summary>
        /// Builds from the static Legends on each call, so repeated relabels never stack prefixes.
        /// Only legends longer than four characters get the label. For example, "L " gives "Inv",
        /// "L Invert" and "L Phase Invert".
        /// </summary>
        public void AttachCommand(string label)
        {
            var legends = Legends.Select(legend => legend.Length > 4 ? label + legend : legend).ToArray();
            // Replaces this switch's displayed legends with the new set.
            GenericAssignerFunction.ReplaceLegends(legends, true);
        }
        #endregion

        #region GenericFunctionBase Overrides
        protected override void UpdateHardware()
        {
            block.UpdatePhaseInvert(inputIndex);
        }
        #endregion

        #region PrivateData Members
        private readonly VectorAttribute block;
        private readonly int inputIndex;
        #endregion
    }
    #endregion
}
