/*
 * Connects a gate processing block's controls to its DSP process. The RackGate constructor
 * registers one function object per gate parameter. When a value changes, that object's
 * UpdateHardware calls the matching Update method on its owner. The Update method converts the
 * control value (dB, milliseconds, Hz, an enum or a bool) into the form RackGateProcess expects
 * and writes it while holding the cancelList lock. A process is taken from the
 * AddCommand.RackGates pool in DisposeMenu and handed back in SaveFunction, and every Update does
 * nothing while no process is held. A sample-rate change recomputes every coefficient that depends
 * on the rate. The reverb function classes at the end follow the same pattern but forward to a
 * ContextInvoker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using static AudioServer.NetworkType;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.AssignerLib.Adaptors;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;

using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace AudioServer
{
    /// <summary>
    /// Two-in, two-out gate block. Its Update methods are the single place where control values
    /// become DSP parameters, and each one is driven by the function object that owns that
    /// parameter.
    /// </summary>
    class RackGate : OptionsDesigner, GroupInfo, TeltanexHelper
    {
        /// <summary>
        /// Index passed to Process.GetOutputSlot when QuoteConfig reports a slot for the sidechain
        /// solo feed.
        /// </summary>
        private const int OutputSlot = 1;

        private readonly RackGateThresholdFunction thresholdFunction;
        private readonly RackGateRangeFunction rangeFunction;
        private readonly RackGateAttackFunction attackFunction;
        private readonly RackGateReleaseFunction releaseFunction;
        private readonly RackGateHoldFunction holdFunction;
        private readonly RackGateLpfFreqFunction lpfFreqFunction;
        private readonly RackGateHpfFreqFunction hpfFreqFunction;
        private readonly RackGateLevelModeFunction levelModeFunction;
        private readonly ToolbarScope filtersInFunction;
        private readonly RackGateExternalSidechainFunction externalSidechainFunction;
        private readonly ComponentService duckModeFunction;
        private readonly GroupAwareMeterAssignerFunction statusMeter;
        private readonly PluginDictionary scSoloFunction;
        /// <summary>
        /// Set only through GroupInfo.FormatPath and read by OrderDeployment. It stays null until
        /// FormatPath has been called.
        /// </summary>
        private SoloBusToFeed soloBusToFeed;

        public static readonly SeverityTraceSource Tracer = new SeverityTraceSource("RackGateBlock");

        /// <summary>
        /// Views the inherited messageList as a RackGateProcess. If messageList holds another type
        /// or nothing, this yields null and every Update method skips its write.
        /// </summary>
        private RackGateProcess Process
        {
            get => messageList as RackGateProcess;
            set => messageList = value;
        }
        public override int NumOutputs => 2;
        public override int NumInputs => 2;
        /// <summary>
        /// Each parameter object is created with this gate as owner and stored before the
        /// sample-rate handler is attached. A rate change therefore always finds every field
        /// assigned.
        /// </summary>
        public RackGate(AssignerRegularity regularity, int regular, AutoSection autoSection, LedColourType ledColour = LedColourType.Green) : base(regularity, regular, autoSection, ledColour, true)
        {
            this.StoreFunction(this.thresholdFunction = new RackGateThresholdFunction("RackGateThreshold", regular, regularity, 0, this), null);
            this.StoreFunction(this.rangeFunction = new RackGateRangeFunction("RackGateRange", regular, regularity, 0, this), null);
            this.StoreFunction(this.attackFunction = new RackGateAttackFunction("RackGateAttack", regular, regularity, 0, this), null);
            this.StoreFunction(this.releaseFunction = new RackGateReleaseFunction("RackGateRelease", regular, regularity, 0, this), null);
            this.StoreFunction(this.holdFunction = new RackGateHoldFunction("RackGateHold", regular, regularity, 0, this), null);
            this.StoreFunction(this.lpfFreqFunction = new RackGateLpfFreqFunction("RackGateLpfFreq", regular, regularity, 0, this), null);
            this.StoreFunction(this.hpfFreqFunction = new RackGateHpfFreqFunction("RackGateHpfFreq", regular, regularity, 0, this), null);
            this.StoreFunction(this.levelModeFunction = new RackGateLevelModeFunction("RackGateLevelMode", regular, regularity, 0, this), null);
            this.StoreFunction(this.filtersInFunction = new ToolbarScope("RackGateFiltersIn", regular, regularity, 0, this), null);
            // Unlike the functions above, the external-sidechain and duck-mode constructors take
            // regularity before regular.
            this.StoreFunction(this.externalSidechainFunction = new RackGateExternalSidechainFunction("RackGateExternalSidechain", regularity, regular, 0, this), null);
            this.StoreFunction(this.duckModeFunction = new ComponentService("RackGateDuckMode", regularity, regular, 0, this), null);
            // The level-mode switches are built after levelModeFunction is stored under the same
            // name they refer to.
            CreateLevelModeSwitches(regularity, regular);
            // The sidechain solo function gets this gate as its TeltanexHelper. That is how it
            // later reaches OrderDeployment, QuoteConfig and the other explicit interface members
            // below. It is stored with a yellow LED, unlike the other functions, which pass null.
            this.StoreFunction(this.scSoloFunction = new PluginDictionary("RackGateScSolo", regularity, regular, 0, (TeltanexHelper)this, (string[])null, (AssignerRegularity[])null, default(SoloPriorityLevel?), false), LedColourType.Yellow);
            // The switch instance is not kept in a field. It is created against the
            // "RackGateScSolo" name with the momentary name "RackGateMomentaryScSolo".
            new LatchToMomentarySwitch("RackGateScSolo", base.Regularity, base.Regular, 0, "RackGateMomentaryScSolo", true, (string[])null);
            SelectDrive("RackGateIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);
            base.AddResetFunction("RackGateReset");
            // The meter is kept in statusMeter so RemoveIcon can refresh its source info. It is
            // then registered through StoreAssignerFunction, not StoreFunction.
            GroupAwareMeterAssignerFunction statusMeterFunction = (this.statusMeter = new SolutionList("RackGateStatusMeter", regularity, regular, 0, this, (MeterFormatBehaviour?)null, 0, DisplayAs.DisplayAsMeter));
            StoreAssignerFunction(statusMeterFunction);
            ((FunctionViewerControl)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).ValueChanged += OnSampleRateChanged;
        }
        /// <summary>
        /// Adds three switch views of the same "RackGateLevelMode" function. Two select Peak or RMS
        /// directly. The third cycles through every RackGateLevelMode value in the order
        /// Enum.GetValues returns them, which is sorted by underlying value.
        /// </summary>
        private void CreateLevelModeSwitches(AssignerRegularity regularity, int regular)
        {
            new EnumToSwitch<RackGateLevelMode>("RackGateLevelMode", regularity, regular, 0, "RackGateLevelModePeak", new string[] { "Peak" }, RackGateLevelMode.Peak, AssignerFunctionLocation.Here, (LedColourType?)null, (RackGateLevelMode?)null, true);
            new EnumToSwitch<RackGateLevelMode>("RackGateLevelMode", regularity, regular, 0, "RackGateLevelModeRMS", new string[] { "RMS" }, RackGateLevelMode.RMS, AssignerFunctionLocation.Here, (LedColourType?)null, (RackGateLevelMode?)null, true);
            new EnumToSwitch<RackGateLevelMode>("RackGateLevelMode", regularity, regular, 0, "RackGateCycleLevelMode", (string[])null,
                Enum.GetValues(typeof(RackGateLevelMode)).Cast<RackGateLevelMode>().ToList(),
                (Dictionary<RackGateLevelMode, LedValueEventArgs>)null, AssignerFunctionLocation.Here, (LedColourType?)null, (RackGateLevelMode?)null, (RackGateLevelMode?)null, true);
        }
        protected override void DisposeMenu()
        {
            // Holds the same lock the Update methods take, so no Update can write to a process
            // while it is being swapped in.
            lock (cancelList)
            {
                // After this assignment the Update methods stop skipping and start writing to the
                // pooled process.
                Process = AddCommand.RackGates.Allocate();
            }
        }
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                // The null check means calling this twice, or without a prior allocation, frees
                // nothing extra.
                if (Process != null)
                {
                    AddCommand.RackGates.Free(Process);
                }
                // Clearing the reference under the lock makes later Update calls skip instead of
                // writing to an instance already returned to the pool.
                Process = null;
            }
        }
        public override void RemoveIcon()
        {
            base.RemoveIcon();
            // Runs after the base removal so the meter's source info reflects the block's state
            // after removal.
            statusMeter.UpdateMeterSourceInfo();
        }
        /// <summary>
        /// Records which solo bus the sidechain solo should feed. It then makes the solo function
        /// act on the new feed through NavigateActivator.
        /// </summary>
        void GroupInfo.FormatPath(SoloBusToFeed feed)
        {
            soloBusToFeed = feed;
            // The guard skips the call if this runs before the constructor has assigned
            // scSoloFunction.
            if (scSoloFunction != null)
            {
                scSoloFunction.NavigateActivator();
            }
        }
        /// <summary>
        /// The result depends entirely on the feed recorded by FormatPath, passed on to
        /// SoloFeedHelpers.FeedsSoloBus with the queried regularity and number.
        /// </summary>
        bool TeltanexHelper.OrderDeployment(AssignerRegularity regularity, int regular)
        {
            return SoloFeedHelpers.FeedsSoloBus(soloBusToFeed, regularity, regular);
        }
        /// <summary>
        /// Returns null when no process is allocated. Otherwise it returns the process's slot for
        /// OutputSlot, read under the lock so the process cannot be freed mid-read.
        /// </summary>
        int? TeltanexHelper.QuoteConfig()
        {
            int? slot = null;
            lock (cancelList)
            {
                if (Process != null)
                {
                    slot = Process.GetOutputSlot(OutputSlot);
                }
            }
            return slot;
        }
        /// <summary>
        /// Same action as FormatPath performs after a feed change, without changing soloBusToFeed.
        /// </summary>
        void TeltanexHelper.AllocateBuilder()
        {
            if (scSoloFunction != null)
            {
                scSoloFunction.NavigateActivator();
            }
        }
        /// <summary>
        /// This block supplies no panner gains to the solo function.
        /// </summary>
        IPannerGains TeltanexHelper.NavigateMemory()
        {
            return null;
        }
        FormatComponent TeltanexHelper.CleanEditor => null;
        /// <summary>
        /// Read fresh on every call rather than cached, so the coefficients recomputed after a rate
        /// change use the new rate.
        /// </summary>
        protected double GetSampleRate()
        {
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }
        /// <summary>
        /// Only the attack, hold, release and filter values are recomputed because only their
        /// conversions divide or multiply by the sample rate. Threshold, range, level mode,
        /// filters-in and duck mode are unaffected.
        /// </summary>
        private void OnSampleRateChanged(object sender, EventArgs args)
        {
            UpdateAttack();
            UpdateHold();
            UpdateRelease();
            UpdateHpfFreq();
            UpdateLpfFreq();
        }

        public void UpdateThreshold()
        {
            lock (cancelList)
            {
                if (Process != null)
                {
                    // The threshold knob's range is -80 to 0 with default -48, as set by
                    // RackGateThresholdFunction.
                    var realValue = thresholdFunction.CurrentRealValue.RealValue;
                    var value = ProcessingBlockUtils.DBToLn(realValue);
                    // Threshold receives the DBToLn result as it is, with no further exponential,
                    // unlike Depth in UpdateRange.
                    Process.Threshold = value;
                    ((TraceSource)Tracer).TraceEvent(TraceEventType.Verbose, 0, "RackGateProcessingBlock.UpdateThreshold() called for \"{0} {1}\". GUI value {2}, written DSP value Threshold={3}", Regularity, Regular, realValue, value);
                }
            }
        }
        public void UpdateRange()
        {
            lock (cancelList)
            {
                if (Process != null)
                {
                    var realValue = rangeFunction.CurrentRealValue.RealValue;
                    var dbVal = ProcessingBlockUtils.DBToLn(realValue);
                    // Depth is the exponential of the DBToLn result. At the range knob's default
                    // of 0, the trace shows the value DBToLn(0) produces, raised to e.
                    var value = Math.Exp(dbVal);
                    Process.Depth = value;
                    ((TraceSource)Tracer).TraceEvent(TraceEventType.Verbose, 0, "RackGateProcessingBlock.UpdateRange() called for \"{0} {1}\". GUI value {2}, written DSP value Depth={3}", Regularity, Regular, realValue, value);
                }
            }
        }
        public void UpdateAttack()
        {
            lock (cancelList)
            {
                if (Process != null)
                {
                    var realValue = attackFunction.CurrentRealValue.RealValue;
                    // Converts milliseconds to a sample count and takes its reciprocal as a
                    // per-sample step. For example, 10 ms at 48000 Hz gives 480 samples and Attack
                    // ≈ 0.002083. In double arithmetic a 0 ms value yields positive infinity
                    // rather than an exception.
                    var value = 1 / (realValue / 1000.0 * GetSampleRate());
                    Process.Attack = value;
                    ((TraceSource)Tracer).TraceEvent(TraceEventType.Verbose, 0, "RackGateProcessingBlock.UpdateAttack() called for \"{0} {1}\". GUI val {2}, written DSP value Attack={3}", Regularity, Regular, realValue, value);
                }
            }
        }
        public void UpdateRelease()
        {
            lock (cancelList)
            {
                if (Process != null)
                {
                    var realValue = releaseFunction.CurrentRealValue.RealValue;
                    // Same conversion as attack. The knob's 10 to 1200 ms range keeps the divisor
                    // above zero. The 100 ms default at 48000 Hz gives 4800 samples and Release ≈
                    // 0.000208.
                    var value = 1 / (realValue / 1000.0 * GetSampleRate());
                    Process.Release = value;
                    ((TraceSource)Tracer).TraceEvent(TraceEventType.Verbose, 0, "RackGateProcessingBlock.UpdateRelease() called for \"{0} {1}\". GUI val {2}, written DSP value Release={3}", Regularity, Regular, realValue, value);
                }
            }
        }
        public void UpdateHold()
        {
            lock (cancelList)
            {
                if (Process != null)
                {
                    var realValue = holdFunction.CurrentRealValue.RealValue;
                    // Hold is a whole number of samples, rounded to nearest with Math.Round's
                    // default banker's rounding. For example, 50 ms at 48000 Hz gives 2400, and
                    // 0.0104 ms at 48000 Hz gives 0.4992, which rounds to 0.
                    var value = (int)Math.Round(realValue / 1000.0 * GetSampleRate());
                    Process.Hold = value;
                    ((TraceSource)Tracer).TraceEvent(TraceEventType.Verbose, 0, "RackGateProcessingBlock.UpdateHold() called for \"{0} {1}\". GUI value {2}, written DSP value Hold={3}", Regularity, Regular, realValue, value);
                }
            }
        }
        public void UpdateLpfFreq()
        {
            lock (cancelList)
            {
                if (Process != null)
                {
                    var realValue = lpfFreqFunction.CurrentRealValue.RealValue;
                    // Converts the cutoff in Hz to angular frequency in radians per sample. For
                    // example, 1000 Hz at 48000 Hz gives 2π·1000/48000 ≈ 0.1309.
                    var value = 2 * Math.PI * realValue / GetSampleRate();
                    Process.LpfFreqW0 = value;
                    ((TraceSource)Tracer).TraceEvent(TraceEventType.Verbose, 0, "RackGateProcessingBlock.UpdateLpfFreq() called for \"{0} {1}\". GUI value {2}, written DSP value LpfFreqW0={3}", Regularity, Regular, realValue, value);
                }
            }
        }
        public void UpdateHpfFreq()
        {
            lock (cancelList)
            {
                if (Process != null)
                {
                    var realValue = hpfFreqFunction.CurrentRealValue.RealValue;
                    // Same Hz to radians-per-sample conversion as the low-pass filter, written to
                    // the high-pass coefficient.
                    var value = 2 * Math.PI * realValue / GetSampleRate();
                    Process.HpfFreqW0 = value;
                    ((TraceSource)Tracer).TraceEvent(TraceEventType.Verbose, 0, "RackGateProcessingBlock.UpdateHpfFreq() called for \"{0} {1}\". GUI value {2}, written DSP value HpfFreqW0={3}", Regularity, Regular, realValue, value);
                }
            }
        }
        public void UpdateLevelMode()
        {
            lock (cancelList)
            {
                if (Process != null)
                {
                    var realized = levelModeFunction.CurrentEnumValue.EnumValue;
                    // The DSP takes a flag, not the enum. Peak maps to true and every other level
                    // mode, RMS included, maps to false.
                    var value = realized == RackGateLevelMode.Peak;
                    Process.PeakMode = value;
                    ((TraceSource)Tracer).TraceEvent(TraceEventType.Verbose, 0, "RackGateProcessingBlock.UpdateLevelMode() called for \"{0} {1}\". GUI value {2}, written DSP value PeakMode={3}", Regularity, Regular, realized, value);
                }
            }
        }
        public void UpdateFiltersIn()
        {
            lock (cancelList)
            {
                if (Process != null)
                {
                    var value = filtersInFunction.CurrentBoolValue.BoolValue;
                    Process.FiltIn = value;
                    ((TraceSource)Tracer).TraceEvent(TraceEventType.Verbose, 0, "RackGateProcessingBlock.UpdateFiltersIn() called for \"{0} {1}\". Written DSP value FiltIn={2}", Regularity, Regular, value);
                }
            }
        }
        public void UpdateExternalSidechain()
        {
            lock (cancelList)
            {
                if (Process != null)
                {
                    // This setting goes through a method on the process rather than a property and
                    // is not traced.
                    Process.UseExternalSidechain(externalSidechainFunction.CurrentBoolValue.BoolValue);
                }
            }
        }
        public void UpdateDuckMode()
        {
            lock (cancelList)
            {
                if (Process != null)
                {
                    var value = duckModeFunction.CurrentBoolValue.BoolValue;
                    Process.DuckMode = value;
                    ((TraceSource)Tracer).TraceEvent(TraceEventType.Verbose, 0, "RackGateProcessingBlock.UpdateDuckMode() called for \"{0} {1}\". Written DSP value DuckMode={2}", Regularity, Regular, value);
                }
            }
        }
    }

    /// <summary>
    /// Range control in dB, from -80 to 0 with default 0. Every hardware update is forwarded to the
    /// owning gate's UpdateRange.
    /// </summary>
    class RackGateRangeFunction : RealGenericFunction

    {
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0);
        private RackGate owner;
        public RackGateRangeFunction(string name, int regular, AssignerRegularity regularity, int index, RackGate gate) : base(DefaultValue, -80.0, 0.0, double.NaN, double.NaN)
        {
            owner = gate;
            // The knob shows the value as a percent using the dynamics range legends. Snapshot
            // storage uses the gate's AutoSection, and grouping is offset-relative.
            base.SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index,
                DisplayAs.DisplayAsPercent, StandardLegends.DynRangeLegends, this, true, default(ScaleType), double.NaN, double.NaN, 1.0, DisplayUnits.DisplayUnitsAuto, default(KnobGenericAssignerFunction.LinkBehaviour), false, true, 1.0), new OffsetRealSnapshotStorageGenericStorage(this, gate.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this));
        }
        protected override void UpdateHardware()
        {
            ((TraceSource)RackGate.Tracer).TraceEvent(TraceEventType.Verbose, 0, "RackGateRangeFunction: Update Hardware called with value {0}", CurrentRealValue);
            owner.UpdateRange();
        }
    }

    /// <summary>
    /// Release time control in milliseconds, 10 to 1200 with default 100. The knob uses a
    /// logarithmic scale and a time display, and UpdateHardware forwards to UpdateRelease.
    /// </summary>
    class RackGateReleaseFunction : RealGenericFunction

    {
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(100);
        private RackGate owner;
        public RackGateReleaseFunction(string name, int regular, AssignerRegularity regularity, int index, RackGate gate) : base(DefaultValue, 10, 1200, double.NaN, double.NaN)
        {
            owner = gate;
            base.SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index,
                DisplayAs.DisplayAsTime, StandardLegends.DynReleaseLegends, this, false, ScaleType.Logarithmic), new OffsetRealSnapshotStorageGenericStorage(this, gate.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this));
        }
        protected override void UpdateHardware()
        {
            ((TraceSource)RackGate.Tracer).TraceEvent(TraceEventType.Verbose, 0, "RackGateReleaseFunction: Update Hardware called with value {0}", CurrentRealValue);
            owner.UpdateRelease();
        }
    }

    /// <summary>
    /// Threshold control in dB, -80 to 0 with default -48. Each update is traced and then written
    /// through UpdateThreshold.
    /// </summary>
    class RackGateThresholdFunction : RealGenericFunction

    {
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(-48);
        private RackGate owner;
        public RackGateThresholdFunction(string name, int regular, AssignerRegularity regularity, int index, RackGate gate) : base(DefaultValue, -80, 0, double.NaN, double.NaN)
        {
            owner = gate;
            base.SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index,
                DisplayAs.DisplayAsPercent, StandardLegends.DynThresholdLegends, this, false), new OffsetRealSnapshotStorageGenericStorage(this, gate.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this));
        }
        protected override void UpdateHardware()
        {
            ((TraceSource)RackGate.Tracer).TraceEvent(TraceEventType.Verbose, 0, "RackGateThresholdFunction: Update Hardware called with value {0}", CurrentRealValue);
            owner.UpdateThreshold();
        }
    }

    /// <summary>
    /// Reverb amount control from 0 to 100 with default 50. It is tied to a ContextInvoker instead
    /// of a gate and forwards updates to its IncreaseActivator.
    /// </summary>
    class ReverbDegenAmountFunction : RealGenericFunction

    {
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(50);
        private ContextInvoker owner;
        public ReverbDegenAmountFunction(string name, int regular, AssignerRegularity regularity, int index, ContextInvoker reverb) : base(DefaultValue, 0, 100, double.NaN, double.NaN)
        {
            base.SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index,
                DisplayAs.DisplayAsPercent, StandardLegends.FxAmountLegends, this, false), new OffsetRealSnapshotStorageGenericStorage(this, reverb.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this));
            // Here owner is assigned after SetFunctions, whereas the other classes assign it
            // first.
            owner = reverb;
        }
        protected override void UpdateHardware()
        {
            ((TraceSource)ContextInvoker.sessionPosition).TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenAmountFunction: Update Hardware called with value {0}", CurrentRealValue);
            owner.IncreaseActivator();
        }
    }

    /// <summary>
    /// Reverb damping control from 0 to 100 with default 25. Updates are traced on
    /// ContextInvoker.sessionPosition and forwarded to RebuildAssistant.
    /// </summary>
    class ReverbDegenDampingFunction : RealGenericFunction

    {
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(25);
        private ContextInvoker owner;
        public ReverbDegenDampingFunction(string name, int regular, AssignerRegularity regularity, int index, ContextInvoker reverb) : base(DefaultValue, 0, 100, double.NaN, double.NaN)
        {
            owner = reverb;
            base.SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index,
                DisplayAs.DisplayAsPercent, StandardLegends.ReverbDampingLegends, this, false), new OffsetRealSnapshotStorageGenericStorage(this, reverb.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this));
        }
        protected override void UpdateHardware()
        {
            ((TraceSource)ContextInvoker.sessionPosition).TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenDampingFunction: Update Hardware called with value {0}", CurrentRealValue);
            owner.RebuildAssistant();
        }
    }

    /// <summary>
    /// Reverb high-pass frequency control from 20 to 500 Hz with default 20, so the default sits at
    /// the lower limit. It uses the factor-based storage and grouping variants rather than the
    /// offset ones.
    /// </summary>
    class ReverbDegenHpfFreqFunction : RealGenericFunction

    {
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(20);
        private ContextInvoker owner;
        public ReverbDegenHpfFreqFunction(string name, int regular, AssignerRegularity regularity, int index, ContextInvoker reverb) : base(DefaultValue, 20, 500, double.NaN, double.NaN)
        {
            owner = reverb;
            base.SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index,
                DisplayAs.DisplayAsFreq, StandardLegends.HpfFreqLegends, this, false), new FactorRealSnapshotStorageGenericStorage(this, reverb.AutoSection), new FactorRelativeMasterSlaveGenericGrouping(this));
        }
        protected override void UpdateHardware()
        {
            ((TraceSource)ContextInvoker.sessionPosition).TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenHpfFreqFunction: Update Hardware called with value {0}", CurrentRealValue);
            owner.ShowView();
        }
    }

    /// <summary>
    /// Reverb low-pass frequency control from 500 to 22000 Hz with default 22000, the upper limit.
    /// It also uses factor-based storage and grouping, and forwards updates to ToggleView.
    /// </summary>
    class ReverbDegenLpfFreqFunction : RealGenericFunction

    {
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(22000);
        private ContextInvoker owner;
        public ReverbDegenLpfFreqFunction(string name, int regular, AssignerRegularity regularity, int index, ContextInvoker reverb) : base(DefaultValue, 500, 22000, double.NaN, double.NaN)
        {
            owner = reverb;
            base.SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index,
                DisplayAs.DisplayAsFreq, StandardLegends.LpfFreqLegends, this, false), new FactorRealSnapshotStorageGenericStorage(this, reverb.AutoSection), new FactorRelativeMasterSlaveGenericGrouping(this));
        }
        protected override void UpdateHardware()
        {
            ((TraceSource)ContextInvoker.sessionPosition).TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenLpfFreqFunction: Update Hardware called with value {0}", CurrentRealValue);
            owner.ToggleView();
        }
    }
}
