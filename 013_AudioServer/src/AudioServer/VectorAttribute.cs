/*
 * Builds the controls for a phase-scope processing block and pushes their settings into an
 * audio-engine PhaseScopeProcess. The abstract VectorAttribute constructor creates each control,
 * registers it through base-class methods, adds the reset and meter functions, and subscribes to
 * the global sample-rate change event. Its Update and Reset methods turn the current enum or bool
 * value into the number or call the DSP process expects. Each takes a lock on cancelList and does
 * nothing while no PhaseScopeProcess exists. RegistryQueue, SymbolContext, QueueType and
 * ViewEditor are real-valued knob functions with fixed ranges and defaults, and QueueType and
 * ViewEditor hand their hardware updates on to their owner.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;

namespace AudioServer
{
    #region PhaseScope

    /// <summary>
    /// Abstract base for a phase-scope block: it owns the parameter functions, meters and reset
    /// functions, and maps their values onto the PhaseScopeProcess held in the base class's
    /// messageList.
    /// </summary>
    abstract class VectorAttribute : BitmapSettings, MemoryQueue
    {
        #region Member Variables
        /// <summary>
        /// Shared by this class and QueueType, so trace output from the block and its zoom knob
        /// goes to one source.
        /// </summary>
        public static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("PhaseScope");

        /// <summary>
        /// Protected LED colours for derived classes; ReferenceColour is the one used here, when
        /// the reference control is registered.
        /// </summary>
        protected const LedColourType PeakColour = LedColourType.Cyan;
        protected const LedColourType LeqColour = LedColourType.Blue;
        protected const LedColourType ReferenceColour = LedColourType.Yellow;
        protected const LedColourType CorrelationColour = LedColourType.Blue;

        readonly PluginSerializer meterTypeGn;
        readonly AssemblyTable peakHoldTimeGn;
        readonly TemplateTree attackRateGn;
        readonly SymbolContext releaseRateGn;
        readonly RegistryQueue referenceGn;
        readonly GroupTree leqIntegrationGn;
        readonly QueueType zoomGn;
        /// <summary>
        /// This class only reads the list. Entries reach it through InputPhaseInvertedGn, and until
        /// they do, UpdatePhaseInvert returns early for any index.
        /// </summary>
        readonly List<ClientSet> activeMask = new List<ClientSet>();
        readonly TextFileContext leqResetAssignerFunction;
        readonly VectorScope peakHoldResetAssignerFunction;
        readonly PRIRORA.AudioServer.Common.ProcessingBlockLib.GroupAwareMeterAssignerFunction correlationMeterAssignerFunction;
        readonly PRIRORA.AudioServer.Common.ProcessingBlockLib.GroupAwareMeterAssignerFunction leqMeterAssignerFunction;
        readonly BuilderToken signalMeterAssignerFunction;
        #endregion Member Variables

        #region Private Static Variables
        /// <summary>
        /// Legend hints attached to the reset functions after they are created.
        /// </summary>
        static readonly string[] LeqResetRefNameHints = { "Leq Reset" };
        static readonly string[] PeakHoldResetRefNameHints = { "Hold Reset" };
        #endregion Private Static Variables

        #region Constructor

        /// <summary>
        /// Order matters here. The functions are created and stored first, then the input drive,
        /// then the group-aware function, and only after that the reset and meter functions that
        /// take GroupingAwareFunction.
        /// </summary>
        protected VectorAttribute(AssignerRegularity assignerRegularity, int assignerRegular, AutoSection section, string paramName) :
            base(assignerRegularity, assignerRegular, section, LedColourType.Purple, false, false)
        {
            // Each control's name is paramName plus a suffix, so a paramName of "PS" gives
            // "PSMeterType". Each one is created for instance 0 with this block as owner, and the
            // assignment inside the call both keeps the field and registers the function.
            StoreFunction(meterTypeGn = new PluginSerializer(paramName + "MeterType", assignerRegularity, assignerRegular, 0, this), LedColourType.Cyan);

            StoreFunction(peakHoldTimeGn = new AssemblyTable(paramName + "PeakHoldTime", assignerRegularity, assignerRegular, 0, this), LedColourType.Cyan);
            StoreFunction(attackRateGn = new TemplateTree(paramName + "AttackRate", assignerRegularity, assignerRegular, 0, this));
            StoreFunction(releaseRateGn = new SymbolContext(paramName + "ReleaseRate", assignerRegularity, assignerRegular, 0, this));
            StoreFunction(referenceGn = new RegistryQueue(paramName +  "Reference", assignerRegularity, assignerRegular, 0, this), ReferenceColour);
            StoreFunction(leqIntegrationGn = new GroupTree(paramName + "LeqIntegration", assignerRegularity, assignerRegular, 0, this), LedColourType.Blue);
            StoreFunction(zoomGn = new QueueType(paramName + "Zoom", assignerRegularity, assignerRegular, 0, this), LedColourType.Blue);
            
            // Registers a reset function named paramName + "Reset".
            AddResetFunction(paramName + "Reset");

            // Creates the block's in/out switch, named paramName + "In", with the standard FX-in
            // legends.
            SelectDrive(paramName + "In", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);
            // Marks the generic assigner's input as valid straight after the drive is selected.
            windowToken.GenericAssignerFunction.SetInputValidity(InputValidity.InputValid, true);

            // Keep this ahead of the three constructors below. They read GroupingAwareFunction at
            // the moment they are called, so moving this later would hand them the value it had
            // before.
            AddGroupAwareFunction();

            leqResetAssignerFunction = new TextFileContext(paramName + "LeqReset", assignerRegularity, assignerRegular, 0, this, GroupingAwareFunction);
            StoreAssignerFunction(leqResetAssignerFunction, LedColourType.Blue);
            leqResetAssignerFunction.AddLegends(LeqResetRefNameHints);

            peakHoldResetAssignerFunction = new VectorScope(paramName + "PeakHoldReset", assignerRegularity, assignerRegular, 0, this, GroupingAwareFunction);
            StoreAssignerFunction(peakHoldResetAssignerFunction, LedColourType.Cyan);
            peakHoldResetAssignerFunction.AddLegends(PeakHoldResetRefNameHints);

            // Correlation meter
            var correlationMeterUntyped = new SolutionList(paramName + "CorrelationMeter", assignerRegularity,
                assignerRegular, 0, this, null, 0, DisplayAs.DisplayAsMeter);
            // The SolutionList is kept in a GroupAwareMeterAssignerFunction field, so RemoveIcon
            // can refresh its meter source later.
            var correlationMeter = correlationMeterUntyped;
            correlationMeterAssignerFunction = correlationMeter;
            StoreAssignerFunction(correlationMeter, LedColourType.Blue);

            // Leq Meter
            var leqMeterUntyped = new SolutionList(paramName + "LeqMeter", assignerRegularity, assignerRegular, 0, this,
                null, 1, DisplayAs.DisplayAsMeter);
            // Same pattern as the correlation meter. This one is registered under paramName +
            // "LeqMeter".
            var leqMeter = leqMeterUntyped;
            leqMeterAssignerFunction = leqMeter;
            StoreAssignerFunction(leqMeter, LedColourType.Blue);

            signalMeterAssignerFunction = new BuilderToken(paramName + "SignalMeter", assignerRegularity, assignerRegular, 0, this, GroupingAwareFunction, DisplayAs.DisplayAsMeter);
            StoreAssignerFunction(signalMeterAssignerFunction, LedColourType.Cyan);

            // Builds the enum-to-switch mappings for peak hold time, meter type and Leq
            // integration.
            CreateTestServer(assignerRegularity, assignerRegular, paramName);

            // Sample-rate changes reach the process through OnSampleRateChanged, which writes the
            // new rate under the same lock as the other setters.
            PRIRORA.RalneRen.Platform.SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += OnSampleRateChanged;
        }

        #endregion Constructor

        /// <summary>
        /// Exposes the zoom knob to derived classes.
        /// </summary>
        protected QueueType ZoomGn => zoomGn;

        /// <summary>
        /// Derived classes fill the phase-invert list through this property. UpdatePhaseInvert
        /// indexes it by input number.
        /// </summary>
        protected List<ClientSet> InputPhaseInvertedGn => activeMask;

        #region Property Accessors

        /// <summary>
        /// Exposes the signal meter to derived classes.
        /// </summary>
        protected BuilderToken SignalMeterAssignerFunction => signalMeterAssignerFunction;

        /// <summary>
        /// The as cast gives null when messageList is null or is not a PhaseScopeProcess, which is
        /// why every setter below checks for null first.
        /// </summary>
        public PRIRORA.AudioEngineLib.PhaseScopeProcess PhaseScopeProcess =>
            messageList as PRIRORA.AudioEngineLib.PhaseScopeProcess;

        #endregion Property Accessors

        #region MemoryQueue Implementation

        /// <summary>
        /// Explicit interface implementation, so it can only be called through a MemoryQueue
        /// reference. It refreshes both group-aware meters and then clears the signal meter.
        /// </summary>
        void MemoryQueue.RemoveIcon()
        {
            // Need to ensure data is correctly reset when meter source changes
            correlationMeterAssignerFunction.UpdateMeterSourceInfo();
            // The Leq meter needs the same source refresh as the correlation meter.
            leqMeterAssignerFunction.UpdateMeterSourceInfo();
            signalMeterAssignerFunction.CleanSolution();
        }
        #endregion MemoryQueue Implementation

        /// <summary>
        /// For each of the three enums, collects every value and maps each one to
        /// LedValueEventArgs.On. It then builds an EnumToSwitch with a "Cycle" name and a short
        /// legend ("PkH", "Typ", "Int").
        /// </summary>
        void CreateTestServer(AssignerRegularity assignerRegularity, int assignerRegular, string paramName)
        {
            // Values come back in Enum.GetValues order, and OfType turns the untyped Array into a
            // typed list.
            var peakHoldTimeValues = Enum.GetValues(typeof(PhaseScopePeakHoldTime)).OfType<PhaseScopePeakHoldTime>().ToList();
            var meterTypes = Enum.GetValues(typeof(PhaseScopeMeterType)).OfType<PhaseScopeMeterType>().ToList();
            var leqIntegrationValues = Enum.GetValues(typeof(PhaseScopeLeqIntegration)).OfType<PhaseScopeLeqIntegration>().ToList();

            // ToDictionary throws ArgumentException on a duplicate key, so two enum names sharing
            // one underlying value would make this fail.
            var peakHoldTimeHashToValues = peakHoldTimeValues.ToDictionary(
                testItem => testItem,
                testItem => LedValueEventArgs.On);
            var meterTypehHashToValues = meterTypes.ToDictionary(
                testItem => testItem,
                testItem => LedValueEventArgs.On);
            var leqIntegrationHashToValues = leqIntegrationValues.ToDictionary(
                testItem => testItem,
                testItem => LedValueEventArgs.On);

            var peakHoldTimeEti = new EnumToSwitch<PhaseScopePeakHoldTime>(
                paramName + "PeakHoldTime",
                assignerRegularity,
                assignerRegular,
                0,
                paramName + "PeakHoldTimeCycle",
                new[] { "PkH" },
                peakHoldTimeValues,
                peakHoldTimeHashToValues);

            // The name and legend follow the same pattern as the peak hold switch: paramName +
            // "MeterType", "MeterTypeCycle" and "Typ".
            var meterTypeEti = new EnumToSwitch<PhaseScopeMeterType>(
                paramName + "MeterType",
                assignerRegularity,
                assignerRegular,
                0,
                paramName + "MeterTypeCycle",
                new[] { "Typ" },
                meterTypes,
                meterTypehHashToValues);

            // Leq integration switch: paramName + "LeqIntegration", with the "Int" legend.
            var leqIntegrationEti = new EnumToSwitch<PhaseScopeLeqIntegration>(
                paramName + "LeqIntegration",
                assignerRegularity,
                assignerRegular,
                0,
                paramName + "LeqIntegrationCycle",
                new[] { "Int" },
                leqIntegrationValues,
                leqIntegrationHashToValues);
        }

        #region Private Methods

        /// <summary>
        /// Reads the current rate from the global settings viewer each time it is called. Nothing
        /// here caches it.
        /// </summary>
        protected double GetSampleRate()
        {
            return PRIRORA.RalneRen.Platform.SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        /// <summary>
        /// Runs on the settings event. Taking the lock keeps this write from overlapping the other
        /// setters' writes to the process.
        /// </summary>
        void OnSampleRateChanged(object sender, EventArgs e)
        {
            lock (cancelList)
            {
                // The explicit cast throws InvalidCastException if the process does not implement
                // ISampleRateAwareProcess. The null check only covers a missing process.
                if (PhaseScopeProcess != null) ((ISampleRateAwareProcess)PhaseScopeProcess).SampleRate = GetSampleRate();
            }
        }

        /// <summary>
        /// Turns the GUI meter type into the DSP code: Peak gives 0 and RMS gives 1.
        /// </summary>
        public void UpdateMeterType()
        {
            lock (cancelList)
            {
                if (PhaseScopeProcess != null)
                {
                    var meterTypeBasedOnGuiEnum = meterTypeGn.CurrentEnumValue.EnumValue;
                    uint meterTypeFromGuiEnum;
                    switch (meterTypeBasedOnGuiEnum)
                    {
                        case PhaseScopeMeterType.Peak:
                            meterTypeFromGuiEnum = 0u;
                            break;

                        case PhaseScopeMeterType.RMS:
                            meterTypeFromGuiEnum = 1u;
                            break;

                        // An unrecognised value is logged as an error and falls back to 0, the
                        // same code as Peak.
                        default:

                            TraceSource.TraceEvent(TraceEventType.Error, 0, "Unknown Meter type {0}", meterTypeBasedOnGuiEnum);
                            meterTypeFromGuiEnum = 0u;
                            break;
                    }

                    PhaseScopeProcess.MeterType = meterTypeFromGuiEnum;
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateLeqIntegration called for \"{0} {1}\". GUI val {2}, written DSP val {3}", Regularity, Regular, meterTypeBasedOnGuiEnum, meterTypeFromGuiEnum);
                }
            }
        }

        /// <summary>
        /// Writes the peak hold time as a float whose number matches the seconds in each name, so
        /// TenSec writes 10, None writes 0 and Infinite writes 999999.
        /// </summary>
        public void UpdatePeakHoldTime()
        {
            lock (cancelList)
            {
                if (PhaseScopeProcess != null)
                {
                    var peakHoldTimeBasedOnGuiEnum = peakHoldTimeGn.CurrentEnumValue.EnumValue;
                    float peakHoldTimeFromGuiEnum;
                    switch (peakHoldTimeBasedOnGuiEnum)
                    {
                        case PhaseScopePeakHoldTime.ThreeSec:
                            peakHoldTimeFromGuiEnum = 3;
                            break;

                        case PhaseScopePeakHoldTime.TenSec:
                            peakHoldTimeFromGuiEnum = 10;
                            break;

                        case PhaseScopePeakHoldTime.Infinite:
                            peakHoldTimeFromGuiEnum = 999999;
                            break;

                        case PhaseScopePeakHoldTime.None:
                            peakHoldTimeFromGuiEnum = 0.0f;
                            break;

                        // An unrecognised value is logged and writes 2.0, which none of the listed
                        // cases produces.
                        default:

                            TraceSource.TraceEvent(TraceEventType.Error, 0, "Unknown peak hold time {0}", peakHoldTimeBasedOnGuiEnum);
                            peakHoldTimeFromGuiEnum = 2.0f;
                            break;
                    }

                    PhaseScopeProcess.PeakHoldTime = peakHoldTimeFromGuiEnum;

                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdatePeakHoldTime called for \"{0} {1}\". GUI val {2}, written DSP val {3}", Regularity, Regular, peakHoldTimeBasedOnGuiEnum, peakHoldTimeFromGuiEnum);
                }
            }
        }

        /// <summary>
        /// Writes the Leq integration time with the same seconds mapping. OneMin writes 60, TwoMin
        /// writes 120 and Infinite writes 999999.
        /// </summary>
        public void UpdateLeqIntegration()
        {
            lock (cancelList)
            {
                if (PhaseScopeProcess != null)
                {
                    var leqIntegrationBasedOnGuiEnum = leqIntegrationGn.CurrentEnumValue.EnumValue;
                    float leqIntegrationFromGuiEnum;
                    switch (leqIntegrationBasedOnGuiEnum)
                    {
                        case PhaseScopeLeqIntegration.OneSec:
                            leqIntegrationFromGuiEnum = 1;
                            break;

                        case PhaseScopeLeqIntegration.TwoSec:
                            leqIntegrationFromGuiEnum = 2;
                            break;

                        case PhaseScopeLeqIntegration.TenSec:
                            leqIntegrationFromGuiEnum = 10;
                            break;

                        case PhaseScopeLeqIntegration.ThirtySec:
                            leqIntegrationFromGuiEnum = 30;
                            break;

                        case PhaseScopeLeqIntegration.OneMin:
                            leqIntegrationFromGuiEnum = 60;
                            break;

                        case PhaseScopeLeqIntegration.TwoMin:
                            leqIntegrationFromGuiEnum = 120;
                            break;

                        case PhaseScopeLeqIntegration.Infinite:
                            leqIntegrationFromGuiEnum = 999999;
                            break;

                        // An unrecognised value is logged and writes 2.0, the same number TwoSec
                        // gives.
                        default:

                            TraceSource.TraceEvent(TraceEventType.Error, 0, "Unknown Leq Integration setting {0}", leqIntegrationBasedOnGuiEnum);
                            leqIntegrationFromGuiEnum = 2.0f;
                            break;
                    }

                    PhaseScopeProcess.LeqIntegrationTime = leqIntegrationFromGuiEnum;

                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateLeqIntegration called for \"{0} {1}\". GUI val {2}, written DSP val {3}", Regularity, Regular, leqIntegrationBasedOnGuiEnum, leqIntegrationFromGuiEnum);
                }
            }
        }

        /// <summary>
        /// Copies one input's phase-invert flag from its list entry into the process. The input
        /// number picks both the list entry and the DSP input.
        /// </summary>
        public void UpdatePhaseInvert(int inputInstance)
        {
            // Bounds check before taking the lock. A negative index, or any index while the list
            // is empty, returns silently with no trace.
            if (inputInstance < 0 || inputInstance >= activeMask.Count)
            {
                return;
            }

            lock (cancelList)
            {
                if (PhaseScopeProcess != null)
                {
                    var invert = activeMask[inputInstance].CurrentBoolValue.BoolValue;
                    PhaseScopeProcess.SetPhaseInvert(inputInstance, invert);

                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdatePhaseInvert(inputNum={0}) called for \"{1} {2}\". Written DSP value invert={3}", inputInstance, Regularity, Regular, invert);
                }
            }
        }

        /// <summary>
        /// Virtual hook with an empty body. QueueType.UpdateHardware calls it whenever the zoom
        /// value is set, so derived classes override it to react to zoom changes.
        /// </summary>
        public virtual void ReduceSolution()
        {
        }

        /// <summary>
        /// Asks the process to restart its Leq measurement through ResetLeqA, and logs the call at
        /// Verbose.
        /// </summary>
        public void ResetLeq()
        {
            lock (cancelList)
            {
                if (PhaseScopeProcess != null)
                {
                    PhaseScopeProcess.ResetLeqA();
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ResetLeq called for \"{0} {1}\".", Regularity, Regular);
                }
            }
        }

        /// <summary>
        /// Clears the process's held peak, under the same lock and null check as the other calls.
        /// </summary>
        public void ResetPeakHold()
        {
            lock (cancelList)
            {
                if (PhaseScopeProcess != null)
                {
                    PhaseScopeProcess.ResetPeakHold();
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ResetPeakHold called for \"{0} {1}\".", Regularity, Regular);
                }
            }
        }
        #endregion Private Methods
    }

    #endregion PhaseScope

    #region PhaseScopeReferenceNumberFunction

    ///<summary>
    /// The class of reference number functions.
    ///</summary>
    class RegistryQueue : RealGenericFunction
    {
        /// <summary>
        /// Legend names offered for the reference knob.
        /// </summary>
        static readonly string[] RefNameHints = { "Ref", "Reference" };
        static readonly RealValueEventArgs DefaultRealValue = new RealValueEventArgs(0.0);
        readonly VectorAttribute phaseScopeAssignerFunction;

        /// <summary>
        /// Real knob ranging from -60.0 to 0.0, defaulting to 0.0, the top of the range.
        /// </summary>
        public RegistryQueue(string nameIn, AssignerRegularity assignerRegularityIn, int assignerRegularIn, int instanceIn, VectorAttribute phaseScopeAssignerFunctionIn)
            : base( DefaultRealValue,
                    -60.0, 0.0,
                    Double.NaN, Double.NaN)
        {
            phaseScopeAssignerFunction = phaseScopeAssignerFunctionIn;

            // Wires up a knob assigner shown as a real number, snapshot storage tied to the
            // owner's AutoSection, and master/slave grouping. The owner must already be
            // constructed far enough for AutoSection to be readable.
            SetFunctions(new KnobGenericAssignerFunction(nameIn, assignerRegularityIn, assignerRegularIn, instanceIn,
                DisplayAs.DisplayAsReal, RefNameHints, this),
                         new SnapshotStorageGenericStorage(this, phaseScopeAssignerFunctionIn.AutoSection),
                         new LinkToMasterSlaveGenericGrouping(this));
        }

        #region method overloads
        // Called from GenericFunction upon the Set method
        protected override void UpdateHardware()
        {
             
        }
        #endregion method overloads
    }

    #endregion PhaseScopeReferenceNumberFunction

    #region PhaseScopeReleaseRateFunction

    ///<summary>
    /// The class of release rate functions.
    ///</summary>
    class SymbolContext : RealGenericFunction
    {
        /// <summary>
        /// Default of 500.0, halfway between the 100.0 and 1000.0 limits below.
        /// </summary>
        static readonly RealValueEventArgs DefaultRealValue = new RealValueEventArgs(500.0);
        readonly VectorAttribute phaseScopeAssignerFunction;


        public SymbolContext(string nameIn, AssignerRegularity assignerRegularityIn, int assignerRegularIn, int instanceIn, VectorAttribute phaseScopeAssignerFunctionIn)
            : base( DefaultRealValue,
                    100.0, 1000.0,
                    Double.NaN, Double.NaN)
        {
            phaseScopeAssignerFunction = phaseScopeAssignerFunctionIn;

            // Uses the standard meter-release legends in place of a local hint list.
            SetFunctions(new KnobGenericAssignerFunction(nameIn, assignerRegularityIn, assignerRegularIn, instanceIn,
                DisplayAs.DisplayAsReal, StandardLegends.MeterReleaseLegends, this),
                         new SnapshotStorageGenericStorage(this, phaseScopeAssignerFunctionIn.AutoSection),
                         new LinkToMasterSlaveGenericGrouping(this));
        }

        #region method overloads
        // Called from GenericFunction upon the Set method
        protected override void UpdateHardware()
        {
             
        }
        #endregion method overloads
    }

    #endregion PhaseScopeReleaseRateFunction

    #region PhaseScopeZoomFunction

    ///<summary>
    /// The class of Zoom functions.
    ///</summary>
    class QueueType : RealGenericFunction
    {
        /// <summary>
        /// Legend names offered for the zoom knob.
        /// </summary>
        static readonly string[] RefNameHints = { "Zoom", "Zoom Factor" };
        /// <summary>
        /// The default of 1.0 is the log midpoint of the range, since 1/30 ≈ 0.0333 and 30 lie an
        /// equal number of decades either side of 1.
        /// </summary>
        static readonly RealValueEventArgs DefaultRealValue = new RealValueEventArgs(1.0);
        readonly VectorAttribute phaseScopeAssignerFunction;

        public QueueType(string nameIn, AssignerRegularity assignerRegularityIn, int assignerRegularIn, int instanceIn, VectorAttribute phaseScopeAssignerFunctionIn)
            : base( DefaultRealValue,
                    1.0/30.0, 30.0, Double.NaN, Double.NaN)
        {
            phaseScopeAssignerFunction = phaseScopeAssignerFunctionIn;

            // The logarithmic scale spreads the knob evenly across that factor range, from 1/30 up
            // to 30.
            SetFunctions(new KnobGenericAssignerFunction(nameIn, assignerRegularityIn, assignerRegularIn, instanceIn,
                DisplayAs.DisplayAsReal, RefNameHints, this, false, ScaleType.Logarithmic),
                         new SnapshotStorageGenericStorage(this, phaseScopeAssignerFunctionIn.AutoSection),
                         new LinkToMasterSlaveGenericGrouping(this));
        }

        #region method overloads
        // Called from GenericFunction upon the Set method
        protected override void UpdateHardware()
        {
             
            // Logs the new zoom value, then tells the owning block to react through its
            // ReduceSolution hook.
            VectorAttribute.TraceSource.TraceEvent(TraceEventType.Verbose, 0, "PhaseScopeZoomFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);
            phaseScopeAssignerFunction.ReduceSolution();
        }
        #endregion method overloads
    }

    #endregion PhaseScopeZoomFunction

    #region PhaseScopeDelayTimeOffsetFunction

    ///<summary>
    /// The class of Delay Time Offset functions.
    ///</summary>
    class ViewEditor : RealGenericFunction
    {
        /// <summary>
        /// Legend names offered for the delay offset knob.
        /// </summary>
        static readonly string[] RefNameHints = { "Ofst", "Offset", "Delay Offset" };
        /// <summary>
        /// Default of 50.0, shown as a percent and limited to 2.0 to 98.0.
        /// </summary>
        static readonly RealValueEventArgs DefaultRealValue = new RealValueEventArgs(50.0);
        readonly DirectoryManager phaseScopeAssignerFunction;

        /// <summary>
        /// Same knob pattern as the others, but its owner is a DirectoryManager rather than a
        /// VectorAttribute.
        /// </summary>
        public ViewEditor(string nameIn, AssignerRegularity assignerRegularityIn, int assignerRegularIn, int instanceIn, DirectoryManager phaseScopeAssignerFunctionIn)
            : base( DefaultRealValue,
                    2.0, 98.0,
                    Double.NaN, Double.NaN)
        {
            phaseScopeAssignerFunction = phaseScopeAssignerFunctionIn;

            SetFunctions(new KnobGenericAssignerFunction(nameIn, assignerRegularityIn, assignerRegularIn, instanceIn,
                DisplayAs.DisplayAsPercent, RefNameHints, this),
                         new SnapshotStorageGenericStorage(this, phaseScopeAssignerFunctionIn.AutoSection),
                         new LinkToMasterSlaveGenericGrouping(this));
        }

        #region method overloads
        // Called from GenericFunction upon the Set method
        protected override void UpdateHardware()
        {
             
            // Traces through DirectoryManager's static source and then calls SavePackage on the
            // owner, so each set of this value reaches the owner straight away.
            DirectoryManager.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "PingPongDelayDelayTimeOffsetFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);
            phaseScopeAssignerFunction.SavePackage();
        }
        #endregion method overloads
    }
    #endregion PhaseScopeDelayTimeOffsetFunction
}
