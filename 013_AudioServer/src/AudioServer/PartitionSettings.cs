/*
 * An auto-pan effect block with two inputs and two outputs. The constructor builds one control
 * function per parameter (delay time with tempo link, offset, width, smoothing, LFO shape, LFO
 * steps), a meter, four phase-reset switches and a set of LFO shape switches. Each
 * parameter-change method reads its function's current value and pushes it to an AutoPanProcess
 * that is allocated and freed under a shared lock. A setter only sends when the process exists.
 * Shape and step changes also recompute which reset switches are valid and whether smoothing is
 * enabled. The file also holds a generic enum assigner that raises an event, and three real-valued
 * knob functions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;

namespace AudioServer
{
    internal class PartitionSettings : TreeNodeSerializer, ProjectList, ReferenceInvoker, PageService
    {
        /// <summary>
        /// Static, so every instance writes to one trace source; it only logs each value sent to
        /// the DSP, at Verbose level.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("AutoPanBlock");

        /// <summary>
        /// Each legend array lists alternative display texts for one switch, from short to long;
        /// element 0 is also used as a name suffix in CreateLfoShapeSwitches.
        /// </summary>
        private static readonly string[] resetLeftLegends = new string[] { "L", "Reset L", "Reset Left" };
        private static readonly string[] resetCentreLeftLegends = new string[] { "C->L", "Reset C->L", "Reset Centre moving Left" };
        private static readonly string[] resetCentreRightLegends = new string[] { "C->R", "Reset C->R", "Reset Centre moving Right" };
        private static readonly string[] resetRightLegends = new string[] { "R", "Reset R", "Reset Right" };
        private static readonly string[] sineLegends = new string[] { "Sin", "Sine" };
        private static readonly string[] triangleLegends = new string[] { "Tri", "Triangle" };
        private static readonly string[] sawLeftRightLegends = new string[] { "SwLR", "Saw L->R" };
        private static readonly string[] sawRightLeftLegends = new string[] { "SwRL", "Saw R->L" };

        /// <summary>
        /// Its ClearBuilder value is turned into the LFO frequency in DetachStore, so this one
        /// function drives the pan rate.
        /// </summary>
        private readonly LineToken delayTimeFunction;
        private readonly ToolbarEditor offsetFunction;
        private readonly PaneService widthFunction;
        private readonly SolutionHelper smoothingFunction;
        private readonly StreamService lfoShapeFunction;
        private readonly TeltanexInfo lfoStepsFunction;
        private readonly QueueLoader meterFunction;
        /// <summary>
        /// Their validity is set in PrintSymbol from the current LFO shape and step count; each
        /// switch calls one handler that sends a single LfoPhaseReset value.
        /// </summary>
        private readonly EventTriggerSwitchAssignerFunction resetLeftSwitch;
        private readonly EventTriggerSwitchAssignerFunction resetCentreLeftSwitch;
        private readonly EventTriggerSwitchAssignerFunction resetCentreRightSwitch;
        private readonly EventTriggerSwitchAssignerFunction resetRightSwitch;

        /// <summary>
        /// Yields the instances of this class among childColor's list; other item types are skipped
        /// by OfType. ConnectPage uses it only on the master.
        /// </summary>
        private IEnumerable<PartitionSettings> LinkedAutoPans
        {
            get { return this.childColor.ListReference().OfType<PartitionSettings>(); }
        }

        /// <summary>
        /// The delay-time function is the only item this explicit interface implementation yields.
        /// </summary>
        IEnumerable<ResourceLayout> PageService.UpdateAssistant
        {
            get
            {
                yield return this.delayTimeFunction;
            }
        }

        public override int NumInputs
        {
            get { return 2; }
        }

        public override int NumOutputs
        {
            get { return 2; }
        }

        /// <summary>
        /// Typed view over the base field; the as-cast yields null if that field holds some other
        /// type, which every setter treats the same as "not allocated".
        /// </summary>
        private AutoPanProcess DspProcess
        {
            get { return this.rootUriAndfirstAddress as AutoPanProcess; }
            set { this.rootUriAndfirstAddress = value; }
        }

        /// <summary>
        /// Functions are created before RebuildAssistant and PrintSymbol run at the end, because
        /// both read lfoStepsFunction and lfoShapeFunction and set validity on the smoothing
        /// function and reset switches; those fields must be assigned first.
        /// </summary>
        public PartitionSettings(AssignerRegularity assignerRegularity, int assignerBase, AutoSection autoSection)
            : base(assignerRegularity, assignerBase, autoSection, LedColourType.Channel, false, false)
        {
            this.JoinPartition();

            // AutoPan Meter
            this.DeployTeltanex(this.meterFunction = new QueueLoader("AutoPanMeter", assignerRegularity, assignerBase, 0, this, this.childColor, 0, DisplayAs.GainReductionMeterVertical), null);
            
            // AutoPan Delay Time + Tempo Sync and associated assigner
            this.delayTimeFunction = new LineToken(assignerRegularity, assignerBase, 0, this, this, "AutoPanDelayTime", 1000d, 100d, 10000d, "AutoPanTempoLink", false, "AutoPanDspDelayTime", "AutoPanNoteValue", NoteValueUtilities.DefaultNoteValue, false, null);
            // The delay time is shown in milliseconds, matching the 1000 / value conversion done
            // in DetachStore.
            this.delayTimeFunction.ListDockingPane(DisplayUnits.TimeMs);

            // AutoPan Offset
            this.EnableBookmark(this.offsetFunction = new ToolbarEditor("AutoPanOffset", assignerRegularity, assignerBase, 0, this), null);
            
            // AutoPan Width
            this.EnableBookmark(this.widthFunction = new PaneService("AutoPanWidth", assignerRegularity, assignerBase, 0, this), null);

            // AutoPan Smoothing
            this.EnableBookmark(this.smoothingFunction = new SolutionHelper("AutoPanSmoothing", assignerRegularity, assignerBase, 0, this), null);
            
            // AutoPan Lfo Shape
            this.EnableBookmark(this.lfoShapeFunction = new StreamService("AutoPanLfoShape", assignerRegularity, assignerBase, 0, this), null);

            // AutoPan Lfo Steps
            this.EnableBookmark(this.lfoStepsFunction = new TeltanexInfo("AutoPanSteps", assignerRegularity, assignerBase, 0, this), null);

            // AutoPan Phase Reset Buttons
            this.DeployTeltanex(this.resetLeftSwitch = new EventTriggerSwitchAssignerFunction("AutoPanResetL", assignerRegularity, assignerBase, 0, PartitionSettings.resetLeftLegends, this.CloseAssistant, LedStatus.Solid, LedStatus.FastFlash, LedStatus.FastFlash), null);
            // Each reset switch is bound to one of CloseAssistant, DetachDirectory, ReplaceLine or
            // FreeBookmark, which map to Left, BalancedLeft, BalancedRight and Right.
            this.DeployTeltanex(this.resetCentreLeftSwitch = new EventTriggerSwitchAssignerFunction("AutoPanResetCL", assignerRegularity, assignerBase, 0, PartitionSettings.resetCentreLeftLegends, this.DetachDirectory, LedStatus.Solid, LedStatus.FastFlash, LedStatus.FastFlash), null);
            this.DeployTeltanex(this.resetCentreRightSwitch = new EventTriggerSwitchAssignerFunction("AutoPanResetCR", assignerRegularity, assignerBase, 0, PartitionSettings.resetCentreRightLegends, this.ReplaceLine, LedStatus.Solid, LedStatus.FastFlash, LedStatus.FastFlash), null);
            this.DeployTeltanex(this.resetRightSwitch = new EventTriggerSwitchAssignerFunction("AutoPanResetR", assignerRegularity, assignerBase, 0, PartitionSettings.resetRightLegends, this.FreeBookmark, LedStatus.Solid, LedStatus.FastFlash, LedStatus.FastFlash), null);

            // The shape switches are created with the same name as lfoShapeFunction.
            this.CreateLfoShapeSwitches(assignerRegularity, assignerBase, "AutoPanLfoShape");

            this.ShowStream("AutoPanReset");

            this.FormatTextFile("AutoPanIn", true, TextFileList.BitmapOptions.firstAddress, StandardLegends.FxInLegends);

            // Sets the starting smoothing validity and reset-switch validity from the default
            // shape and step count.
            this.RebuildAssistant();
            this.PrintSymbol();
        }

        /// <summary>
        /// Makes one switch per shape, named prefix plus short legend, e.g. "AutoPanLfoShape" +
        /// "Tri" gives "AutoPanLfoShapeTri", plus an extra "Cycle" switch that carries no enum
        /// value. No references are kept.
        /// </summary>
        private void CreateLfoShapeSwitches(AssignerRegularity assignerRegularity, int assignerBase, string name)
        {
            new EnumToSwitch<AutoPanLfoShape>(name, assignerRegularity, assignerBase, 0, name + PartitionSettings.sineLegends[0], PartitionSettings.sineLegends, AutoPanLfoShape.Sin);
            new EnumToSwitch<AutoPanLfoShape>(name, assignerRegularity, assignerBase, 0, name + PartitionSettings.triangleLegends[0], PartitionSettings.triangleLegends, AutoPanLfoShape.Tri);
            new EnumToSwitch<AutoPanLfoShape>(name, assignerRegularity, assignerBase, 0, name + PartitionSettings.sawLeftRightLegends[0], PartitionSettings.sawLeftRightLegends, AutoPanLfoShape.SwLR);
            new EnumToSwitch<AutoPanLfoShape>(name, assignerRegularity, assignerBase, 0, name + PartitionSettings.sawRightLeftLegends[0], PartitionSettings.sawRightLeftLegends, AutoPanLfoShape.SwRL);
            new EnumToSwitch<AutoPanLfoShape>(name, assignerRegularity, assignerBase, 0, name + "Cycle");
        }

        /// <summary>
        /// Takes the DSP process from the shared AutoPans pool under the same lock the setters use,
        /// so a setter sees either null or the new process.
        /// </summary>
        protected override void RemoveSelection()
        {
            lock (this.previousSyncObjectAndfirstAddress)
            {
                this.DspProcess = AddCommand.AutoPans.Allocate();
            }
        }

        /// <summary>
        /// Frees the process only if one is held. Nulling it afterwards stops a second call from
        /// freeing it again, and it turns later setter calls into no-ops.
        /// </summary>
        protected override void CleanFunction()
        {
            lock (this.previousSyncObjectAndfirstAddress)
            {
                if (this.DspProcess != null)
                {
                    AddCommand.AutoPans.Free(this.DspProcess);
                    this.DspProcess = null;
                }
            }
        }

        public void NavigateSolution()
        {
            this.meterFunction.LoadNode();
        }

        /// <summary>
        /// The channelId argument is not used; only this instance's process is updated.
        /// </summary>
        void ReferenceInvoker.DetachStore(int channelId)
        {
            lock (this.previousSyncObjectAndfirstAddress)
            {
                if (this.DspProcess != null)
                {
                    // Converts a period in ms to a rate in Hz. For example, 500 ms gives 1000 /
                    // 500 = 2 Hz and 100 ms gives 10 Hz. A value of 0 would give float infinity.
                    float delayTime = 1000f / (float)this.delayTimeFunction.ClearBuilder;
                    this.DspProcess.SetFrequency(delayTime);
                    trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateDelayTime called for \"{0} {1}\". Set DSP value frequency={2}", this.ResolveDrive, this.DisconnectPackage, delayTime);
                }
            }
        }

        public void CopyIcon()
        {
            lock (this.previousSyncObjectAndfirstAddress)
            {
                if (this.DspProcess != null)
                {
                    // The width value is narrowed from double to float for the DSP call.
                    float width = (float)this.widthFunction.CurrentRealValue.RealValue;
                    this.DspProcess.SetWidth(width);
                    trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateWidth called for \"{0} {1}\". Set DSP value width={2}", this.ResolveDrive, this.DisconnectPackage, width);
                }
            }
        }

        public void JoinControl()
        {
            lock (this.previousSyncObjectAndfirstAddress)
            {
                if (this.DspProcess != null)
                {
                    // Like width, the offset is cast to float and sent only when a process is
                    // allocated.
                    float offset = (float)this.offsetFunction.CurrentRealValue.RealValue;
                    this.DspProcess.SetOffset(offset);
                    trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateOffset called for \"{0} {1}\". Set DSP value offset={2}", this.ResolveDrive, this.DisconnectPackage, offset);
                }
            }
        }

        public void OrderPackage()
        {
            lock (this.previousSyncObjectAndfirstAddress)
            {
                if (this.DspProcess != null)
                {
                    // Smoothing is sent even while RebuildAssistant has marked the smoothing
                    // control invalid; validity only affects the control.
                    float smoothing = (float)this.smoothingFunction.CurrentRealValue.RealValue;
                    this.DspProcess.SetSmoothing(smoothing);
                    trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateSmoothing called for \"{0} {1}\". Set DSP value smoothing={2}", this.ResolveDrive, this.DisconnectPackage, smoothing);
                }
            }
        }

        /// <summary>
        /// Switch validity is refreshed before the lock and before the DSP send, so the reset
        /// buttons follow the new shape even when no process is allocated.
        /// </summary>
        public void ViewBitmap()
        {
            this.PrintSymbol();
            lock (this.previousSyncObjectAndfirstAddress)
            {
                if (this.DspProcess != null)
                {
                    AutoPanLfoShape lfoShape = this.lfoShapeFunction.CurrentEnumValue.EnumValue;
                    this.DspProcess.SetShape(lfoShape);
                    trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateLfoShape called for \"{0} {1}\". Set DSP value Shape={2}", this.ResolveDrive, this.DisconnectPackage, lfoShape);
                }
            }
        }

        /// <summary>
        /// Disables the smoothing control when FXConstants reports that the step count counts as
        /// infinite. The cast throws if the smoothing function's assigner is not a
        /// DisableableAssignerFunction.
        /// </summary>
        public void RebuildAssistant()
        {
            int lfoSteps = this.lfoStepsFunction.CurrentIntValue;
            ((DisableableAssignerFunction)this.smoothingFunction.GenericAssignerFunction).SetValidity(!FXConstants.AutoPanLfoStepsIsConsideredInfinite(lfoSteps));
        }

        /// <summary>
        /// For Sin or Tri all four resets are valid. For SwLR only L is always valid, and C-&gt;R
        /// is valid unless steps is 2. SwRL mirrors this with R and C-&gt;L. Example: SwLR with 2
        /// steps leaves only Reset L valid. Any other shape value returns without changing any
        /// switch.
        /// </summary>
        public void PrintSymbol()
        {
            AutoPanLfoShape lfoShape = this.lfoShapeFunction.CurrentEnumValue.EnumValue;
            int lfoSteps = this.lfoStepsFunction.CurrentIntValue;

            switch (lfoShape)
            {
                case AutoPanLfoShape.Sin:
                    this.resetLeftSwitch.SetValidity(true);
                    this.resetCentreLeftSwitch.SetValidity(true);
                    this.resetCentreRightSwitch.SetValidity(true);
                    this.resetRightSwitch.SetValidity(true);
                    return;
                case AutoPanLfoShape.Tri:
                    this.resetLeftSwitch.SetValidity(true);
                    this.resetCentreLeftSwitch.SetValidity(true);
                    this.resetCentreRightSwitch.SetValidity(true);
                    this.resetRightSwitch.SetValidity(true);
                    return;
                case AutoPanLfoShape.SwLR:
                    this.resetLeftSwitch.SetValidity(true);
                    this.resetCentreLeftSwitch.SetValidity(false);
                    // With exactly two steps the saw has no centre position to reset to from the
                    // other side, so the centre reset is disabled.
                    this.resetCentreRightSwitch.SetValidity(lfoSteps != 2);
                    this.resetRightSwitch.SetValidity(false);
                    return;
                case AutoPanLfoShape.SwRL:
                    this.resetLeftSwitch.SetValidity(false);
                    this.resetCentreLeftSwitch.SetValidity(lfoSteps != 2);
                    this.resetCentreRightSwitch.SetValidity(false);
                    this.resetRightSwitch.SetValidity(true);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// A step change affects both smoothing validity and the centre reset switches, so both are
        /// recomputed before the new step count is sent.
        /// </summary>
        public void OpenDockingPane()
        {
            this.RebuildAssistant();
            this.PrintSymbol();
            lock (this.previousSyncObjectAndfirstAddress)
            {
                if (this.DspProcess != null)
                {
                    int steps = this.lfoStepsFunction.CurrentIntValue;

                    this.DspProcess.SetStepsNumber(steps);
                    trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateStepsNumber called for \"{0} {1}\". Set DSP value steps={2}", this.ResolveDrive, this.DisconnectPackage, steps);
                }
            }
        }

        /// <summary>
        /// Acts only on this instance's own process; ConnectPage decides which instances receive
        /// the reset.
        /// </summary>
        public void ExitOptions(AutoPanProcess.LfoPhaseReset phaseReset)
        {
            lock (this.previousSyncObjectAndfirstAddress)
            {
                if (this.DspProcess != null)
                {
                    this.DspProcess.TriggerLfoPhaseSync(phaseReset);
                    trace.TraceEvent(TraceEventType.Verbose, 0, "SendPhaseResetToDsp called for \"{0} {1}\".  trigger DSP start={2} ", this.ResolveDrive, this.DisconnectPackage, phaseReset);
                }
            }
        }

        /// <summary>
        /// On the master, the reset is sent to every linked auto-pan; this instance is only
        /// included if it appears in that list. On any other regularity, only this instance is
        /// reset.
        /// </summary>
        public void ConnectPage(AutoPanProcess.LfoPhaseReset phaseReset)
        {
            if (this.ResolveDrive.IsMasterRegularity())
            {
                foreach (PartitionSettings partitionSettings in this.LinkedAutoPans)
                {
                    partitionSettings.ExitOptions(phaseReset);
                }
            }
            else
            {
                this.ExitOptions(phaseReset);
            }
        }

        public void CloseAssistant()
        {
            this.ConnectPage(AutoPanProcess.LfoPhaseReset.Left);
        }

        public void DetachDirectory()
        {
            this.ConnectPage(AutoPanProcess.LfoPhaseReset.BalancedLeft);
        }

        public void ReplaceLine()
        {
            this.ConnectPage(AutoPanProcess.LfoPhaseReset.BalancedRight);
        }

        public void FreeBookmark()
        {
            this.ConnectPage(AutoPanProcess.LfoPhaseReset.Right);
        }
    }

    /// <summary>
    /// An enum assigner that adds the given legends and forwards each enum input to currentWrapper
    /// subscribers.
    /// </summary>
    internal class TemplateStream<TEnum> : EnumAssignerFunction<TEnum> where TEnum : struct
    {
        public TemplateStream(String name, AssignerRegularity assignerRegularity, int assignerBase, int channelId, TEnum defaultValue, string[] legends) :
            base(name, assignerRegularity, assignerBase, channelId, defaultValue)
        {
            AddLegends(legends);
        }

        public event Action<TEnum> currentWrapper;

        /// <summary>
        /// Input arguments that are not EnumValueEventArgs of TEnum are ignored. The handler is
        /// copied to a local so an unsubscribe between the null check and the call cannot cause a
        /// null invocation.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            EnumValueEventArgs<TEnum> evs = e as EnumValueEventArgs<TEnum>;
            if (evs != null)
            {
                var handler = currentWrapper;
                if (handler != null)
                {
                    handler(evs.EnumValue);
                }
            }
        }
    }

    /// <summary>
    /// A real-valued knob with default 0, built with -60 and 3 as range arguments and the target
    /// legends. Its storage uses the auto section, and it is grouped as a master/slave link.
    /// </summary>
    class ProcessService : RealGenericFunction
    {
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0d);

        private static readonly String[] targetLegends = new String[] { "Tar", "Target" };

        public ProcessService(string name, AssignerRegularity assignerRegularity, int assignerBase, int channelId, AutoSection autoSection)
            : base(defaultValue, -60d, 3d, Double.NaN, Double.NaN, false)
        {
            SetFunctions(new KnobGenericAssignerFunction(name, assignerRegularity, assignerBase, channelId, DisplayAs.NoUnitsFreqHz, targetLegends, this), new SnapshotStorageGenericStorage(this, autoSection), new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Empty, so value changes are not sent on by this class.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }

    /// <summary>
    /// A logarithmic millisecond knob with default 100, built with 10 and 1200 as range arguments.
    /// Its snapshot storage is offset by the owner's ResolveDeployment, and its grouping is
    /// relative to the master.
    /// </summary>
    class Assembly : RealGenericFunction
    {
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100d);

        private readonly DatabaseScope block;

        public Assembly(String name, AssignerRegularity assignerRegularity, int assignerBase, int channelId, DatabaseScope owner)
            : base(defaultValue, 10d, 1200d, Double.NaN, Double.NaN, false)
        {
            this.block = owner;
            SetFunctions(new KnobGenericAssignerFunction(name, assignerRegularity, assignerBase, channelId, DisplayAs.TimeMillisec, StandardLegends.DynReleaseLegends, this, false, ScaleType.Logarithmic), new OffsetRealSnapshotStorageGenericStorage(this, this.block.ResolveDeployment), new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        void ApplySlaveOffset()
        {
        }

        protected override void UpdateHardware()
        {
            // Every value change is handed back to the owning block through ExtractProcess.
            this.block.ExtractProcess();
        }
    }

    class ActivityEventArgs : RealGenericFunction
    {
        /// <summary>
        /// These two constants, in milliseconds, are the range arguments passed to the base
        /// constructor, so this knob spans 0 to 10 ms.
        /// </summary>
        public const double versionLength = 0.0;  // ms
        public const double rootFont = 10.0;       // ms

        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);

        private readonly DatabaseScope block;

        public ActivityEventArgs(String name, AssignerRegularity assignerRegularity, int assignerBase, int channelId, DatabaseScope owner)
            : base(defaultValue, versionLength, rootFont, Double.NaN, Double.NaN, false)
        {
            this.block = owner;
            // Uses the same offset storage and relative grouping as Assembly, but with delay
            // legends and a linear scale, since no scale type is passed.
            SetFunctions(new KnobGenericAssignerFunction(name, assignerRegularity, assignerBase, channelId, DisplayAs.TimeMillisec, StandardLegends.DelayLegends, this), new OffsetRealSnapshotStorageGenericStorage(this, this.block.ResolveDeployment), new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        void ApplySlaveOffset()
        {
        }

        protected override void UpdateHardware()
        {
            // Every value change is handed back to the owning block through EnableAspect.
            this.block.EnableAspect();
        }
    }
} // namespace AudioServer
