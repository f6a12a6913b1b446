/*
 * Defines the abstract base for a phase-scope meter block: its constructor builds and registers
 * the child controls (meter options, reset buttons, meters and cycle switches) under names made
 * from a shared prefix, then subscribes to sample-rate changes. The public handlers each read one
 * child control's current value, map it to the number the DSP expects, and write it to the process
 * returned by SearchAction. Every DSP write happens inside a lock on the inherited logIDAndlastLog
 * object and is skipped when SearchAction is null. ExitDeployment must be called when an instance
 * is discarded so the sample-rate subscription is released.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace AudioServer
{

    /// <summary>
    /// A definition for the FunctionsDefinition which contains a list of the PhaseScope Functions.
    /// </summary>
    internal abstract class ProcessType : MenuInvoker, ActivatorManager
    {

        #region Constructor

        /// <summary>
        /// Creates a new instance of this function type within the FunctionsDefinition.
        /// </summary>
        /// <param name="regularity">The Regularity that this function type has been assigned to.</param>
        /// <param name="regular">The Regular associated with this type of function</param>
        /// <param name="parentPath">The parent's AssignerRegularity (not the parent Function's).</param>
        /// <param name="subordinatePath">The prefix of the names of the child functions.</param>
        protected ProcessType(AssignerRegularity regularity, int regular, AutoSection parentPath, string subordinatePath)
            : base(regularity, regular, parentPath, LedColourType.Purple, false, false)
        {
            /* Attach NamedGenericFunctions.
             */
            this.StoreFunction(this.meterType = new PackageTable(subordinatePath + "MeterType", regularity, regular, 0, this), MeterColour);
            // Each option function is registered with the LED colour it shows; the name is the
            // shared prefix plus a fixed suffix, so two instances with the same prefix would
            // produce clashing names.
            this.StoreFunction(this.peakHoldTime = new ActivatorFactory(subordinatePath + "PeakHoldTime", regularity, regular, 0, this), MeterColour);
            // Attack and release rate are registered with a null colour, unlike the other options.
            this.StoreFunction(this.attackRate = new PaneProvider(subordinatePath + "AttackRate", regularity, regular, 0, this), null);
            this.StoreFunction(this.releaseRate = new AssistantInfo(subordinatePath + "ReleaseRate", regularity, regular, 0, this), null);
            this.StoreFunction(this.reference = new ActivityQueue(subordinatePath + "Reference", regularity, regular, 0, this), ReferenceColour);
            this.StoreFunction(this.leqIntegration = new ConditionOptions(subordinatePath + "LeqIntegration", regularity, regular, 0, this), LeqColour);
            this.StoreFunction(this.zoom = new DialogDictionary(subordinatePath + "Zoom", regularity, regular, 0, this), DisplayColour);
            this.AddResetFunction(subordinatePath + "Reset");

            // The "In" switch is set up by the base class with the FxIn legends; its input
            // validity is then set to Hold on the assigner that the base class exposes through
            // logCacheAndlastLog.
            this.ClearContext(subordinatePath + "In", true, StubEditor.ActionToken.lastLog, StandardLegends.FxInLegends);
            this.logCacheAndlastLog.GenericAssignerFunction.SetInputValidity(InputValidity.Hold, true);

            /* Attach GroupAware SwitchAssignerFunctions.
             */
            this.AddGroupAwareFunction();
            // The switches from here on are all handed m_groupingAwareFunction, so
            // AddGroupAwareFunction is called before any of them is built.
            this.StoreAssignerFunction(this.leqReset = new ActivatorDesigner(subordinatePath + "LeqReset", regularity, regular, 0, this, this.m_groupingAwareFunction), LeqColour);
            this.leqReset.AddLegends(LeqResetLegends);
            this.StoreAssignerFunction(this.peakHoldReset = new BitmapInvoker(subordinatePath + "PeakHoldReset", regularity, regular, 0, this, this.m_groupingAwareFunction), MeterColour);
            this.peakHoldReset.AddLegends(PeakResetLegends);
            // The correlation and Leq meters share the CommandSite type and differ only in name,
            // colour and the numeric argument passed after the null.
            this.StoreAssignerFunction(this.correlationMeter = new CommandSite(subordinatePath + "CorrelationMeter", regularity, regular, 0, this, this.m_groupingAwareFunction, null, 0, DisplayAs.DisplayFormat), DisplayColour);
            this.StoreAssignerFunction(this.leqMeter = new CommandSite(subordinatePath + "LeqMeter", regularity, regular, 0, this, this.m_groupingAwareFunction, null, 1, DisplayAs.DisplayFormat), LeqColour);
            this.StoreAssignerFunction(this.signalMeter = new ActivatorInvoker(subordinatePath + "SignalMeter", regularity, regular, 0, this, this.m_groupingAwareFunction, DisplayAs.DisplayFormat), MeterColour);
            // Builds the three cycle switches after all stored functions exist, and before the
            // sample-rate handler is attached.
            this.SortNode(regularity, regular, subordinatePath);
            // Subscribing last means a sample-rate change can only reach a fully built instance,
            // and ExitDeployment unsubscribes.
            SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += this.EditRegistry;
        }

        #endregion

        #region Fields

        /// <summary>
        /// The source of Severity messages from this class.
        /// </summary>
        public static readonly SeverityTraceSource lockCache = new SeverityTraceSource("PhaseScope");

        /// <summary>
        /// LeqColour and DisplayColour are both yellow, so Leq controls and display controls light
        /// the same colour.
        /// </summary>
        protected const LedColourType MeterColour = LedColourType.Magenta;
        protected const LedColourType LeqColour = LedColourType.Yellow;
        protected const LedColourType ReferenceColour = LedColourType.White;
        protected const LedColourType DisplayColour = LedColourType.Yellow;

        /// <summary>
        /// The option functions are read by the callback handlers below to find the value the user
        /// picked.
        /// </summary>
        private readonly PackageTable meterType;
        private readonly ActivatorFactory peakHoldTime;
        private readonly PaneProvider attackRate;
        private readonly AssistantInfo releaseRate;
        private readonly ActivityQueue reference;
        private readonly ConditionOptions leqIntegration;
        private readonly DialogDictionary zoom;
        /// <summary>
        /// Starts empty and is filled nowhere in this class; subclasses reach it through CheckMenu,
        /// and RemoveEditor indexes into it by input number.
        /// </summary>
        private readonly List<DiskHelper> phaseInverts = new List<DiskHelper>();
        private readonly ActivatorDesigner leqReset;
        private readonly BitmapInvoker peakHoldReset;
        private readonly CommandSite correlationMeter;
        private readonly CommandSite leqMeter;
        private readonly ActivatorInvoker signalMeter;

        // Legends of the reset switches.
        private static readonly string[] LeqResetLegends = new[]
        {
            "Leq Reset"
        };
        /// <summary>
        /// Each reset button gets a single legend string, added right after the button is stored.
        /// </summary>
        private static readonly string[] PeakResetLegends = new[]
        {
            "Hold Reset"
        };

        #endregion

        #region Child functions

        /// <summary>
        /// The Zoom GenericFunction.
        /// </summary>
        protected DialogDictionary ToggleNetwork
        {
            get { return this.zoom; }
        }
        

        /// <summary>
        /// List members are the various Phase Invert GenericFunctions
        /// </summary>
        protected List<DiskHelper> CheckMenu
        {
            get { return this.phaseInverts; }
        }

        /// <summary>
        /// The Signal Meter function.
        /// </summary>
        protected ActivatorInvoker AddContext
        {
            get { return this.signalMeter; }
        }
        #endregion

        /// <summary>
        /// Returns null when the inherited process object is missing or is not a PhaseScopeProcess,
        /// because the as cast yields null instead of throwing; every handler treats null as
        /// nothing to update.
        /// </summary>
        public PhaseScopeProcess SearchAction
        {
            get { return this.querySetAndlastLog as PhaseScopeProcess; }
        }
        #region GenericFunctionType methods

        /// <summary>
        /// Copies the options of the meter functions.
        /// </summary>
        void ActivatorManager.ResolveDockingPane()
        {
            // This explicit interface method can only be called through an ActivatorManager
            // reference; it copies options for the three meters only.
            this.correlationMeter.CopyOptions();
            this.leqMeter.CopyOptions();
            this.signalMeter.CopyOptions();
        }
        #endregion

        #region Create child GenericFunctions

        /// <summary>
        /// Create child GenericFunctions
        /// </summary>
        /// <param name="regularity">Assigned AssignerRegularity</param>
        /// <param name="regular">Assigned Regular</param>
        /// <param name="autoSection">The prefix of the names of the child functions.</param>
        private void SortNode(AssignerRegularity regularity, int regular, string autoSection)
        {
            // Get the enumeration values.
            var peakholdtimeValues = Enum.GetValues(typeof(PhaseScopePeakHoldTime)).OfType<PhaseScopePeakHoldTime>().ToList();
            // OfType turns the untyped array from Enum.GetValues into a typed list, in the order
            // GetValues returns the values.
            var metertypeValues = Enum.GetValues(typeof(PhaseScopeMeterType)).OfType<PhaseScopeMeterType>().ToList();
            var leqintegrationValues = Enum.GetValues(typeof(PhaseScopeLeqIntegration)).OfType<PhaseScopeLeqIntegration>().ToList();

            // Build the enum to LED value lookup tables.
            var peakholdtimeDict = peakholdtimeValues.ToDictionary(k => k, v => LedValueEventArgs.On);
            // Every enum value maps to LedValueEventArgs.On, so the LED is lit whichever value is
            // selected.
            var metertypeDict = metertypeValues.ToDictionary(k => k, v => LedValueEventArgs.On);
            var leqintegrationDict = leqintegrationValues.ToDictionary(k => k, v => LedValueEventArgs.On);

            // Each cycle switch gets the option's name, a separate "Cycle" name, a short legend,
            // the list of values to step through and the LED lookup.
            new EnumToSwitch<PhaseScopePeakHoldTime>(autoSection + "PeakHoldTime", regularity, regular, 0, autoSection + "PeakHoldTimeCycle", new[] { "PkH" }, peakholdtimeValues, peakholdtimeDict);
            new EnumToSwitch<PhaseScopeMeterType>(autoSection + "MeterType", regularity, regular, 0, autoSection + "MeterTypeCycle", new[] { "Typ" }, metertypeValues, metertypeDict);
            new EnumToSwitch<PhaseScopeLeqIntegration>(autoSection + "LeqIntegration", regularity, regular, 0, autoSection + "LeqIntegrationCycle", new[] { "Int" }, leqintegrationValues, leqintegrationDict);
        }
        #endregion

        
        /// <summary>
        /// Calculate the sample rate for the DSP.
        /// </summary>
        protected double DeployControl()
        {
            // Reads the rate fresh on each call rather than caching it, so the DSP always receives
            // the rate current when the event fires.
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        /// <summary>
        /// Callback handler handling updates to the sample rate:
        /// Passes on the value to the DSP.
        /// </summary>
        private void EditRegistry(object sender, EventArgs e)
        {
            // Runs on the settings viewer's event, so it takes the same lock as the switch
            // handlers to keep its write from interleaving with theirs.
            lock (this.logIDAndlastLog)
            {
                // The explicit cast below throws InvalidCastException if the process does not
                // implement ISampleRateAwareProcess.
                if (SearchAction != null)
                {
                    ((ISampleRateAwareProcess)SearchAction).SampleRate = this.DeployControl();
                }
            }
        }

        /// <summary>
        /// Callback handler for the Meter Type Cycle switch.
        /// </summary>
        public void ChangeQueue()
        {
            lock (this.logIDAndlastLog)
            {
                if (SearchAction != null)
                {
                    // Maps the selection to the DSP code: SinglePoint writes 0 and Full writes 1.
                    var assignerValue = this.meterType.CurrentEnumValue.EnumValue;
                    uint meterTypeInt;
                    switch (assignerValue)
                    {
                        case PhaseScopeMeterType.SinglePoint:
                            meterTypeInt = 0;
                            break;
                        case PhaseScopeMeterType.Full:
                            meterTypeInt = 1;
                            break;
                        // An unrecognised value is logged as an error and writes 0, the same code
                        // as SinglePoint.
                        default:
                            lockCache.TraceEvent(TraceEventType.Error, 0, "Unknown Meter type {0}", assignerValue);
                            meterTypeInt = 0;
                            break;
                    }
                    SearchAction.MeterType = meterTypeInt;

                    lockCache.TraceEvent(TraceEventType.Verbose, 0, "UpdateLeqIntegration called for \"{0} {1}\". GUI val {2}, written DSP val {3}", this.Regularity, this.Regular, assignerValue, meterTypeInt);
                }
            }
        }

        /// <summary>
        /// Callback handler for the Peak Hold Time Cycle switch.
        /// </summary>
        public void RebuildProcess()
        {
            lock (this.logIDAndlastLog)
            {
                if (SearchAction != null)
                {
                    // The selection is written to the DSP as seconds of hold; for example, Slow
                    // writes 10.0.
                    var assignerValue = this.peakHoldTime.CurrentEnumValue.EnumValue;
                    float peakHoldTimeFloat;
                    switch (assignerValue)
                    {
                        case PhaseScopePeakHoldTime.Fast: // 3 seconds
                            peakHoldTimeFloat = 3;
                            break;
                        case PhaseScopePeakHoldTime.Slow: // 10 seconds
                            peakHoldTimeFloat = 10;
                            break;
                        case PhaseScopePeakHoldTime.Infinite: // Infinite
                            peakHoldTimeFloat = 999999;
                            break;
                        case PhaseScopePeakHoldTime.Disabled: // 0
                            peakHoldTimeFloat = 0;
                            break;
                        // An unrecognised value is logged and writes 2, a hold time that none of
                        // the named cases produces.
                        default:
                            lockCache.TraceEvent(TraceEventType.Error, 0, "Unknown peak hold time {0}", assignerValue);
                            peakHoldTimeFloat = 2;
                            break;
                    }
                    SearchAction.PeakHoldTime = peakHoldTimeFloat;
                    lockCache.TraceEvent(TraceEventType.Verbose, 0, "UpdatePeakHoldTime called for \"{0} {1}\". GUI val {2}, written DSP val {3}", this.Regularity, this.Regular, assignerValue, peakHoldTimeFloat);
                }
            }
        }
        /// <summary>
        /// Callback handler for the Leq Integration Cycle switch.
        /// </summary>
        public void ShowMenuItem()
        {
            lock (this.logIDAndlastLog)
            {
                if (SearchAction != null)
                {
                    // The selection is written to the DSP as seconds of integration; for example,
                    // _30S writes 30.0.
                    var assignerValue = this.leqIntegration.CurrentEnumValue.EnumValue;
                    float leqIntegrationTimeFloat;
                    switch (assignerValue)
                    {
                        case PhaseScopeLeqIntegration._1S: // 1 sec
                            leqIntegrationTimeFloat = 1;
                            break;
                        case PhaseScopeLeqIntegration._2S: // 2 sec
                            leqIntegrationTimeFloat = 2;
                            break;
                        case PhaseScopeLeqIntegration._10S: // 10 sec
                            leqIntegrationTimeFloat = 10;
                            break;
                        case PhaseScopeLeqIntegration._30S: // 30 sec
                            leqIntegrationTimeFloat = 30;
                            break;
                        case PhaseScopeLeqIntegration._60S: // 60 sec
                            leqIntegrationTimeFloat = 60;
                            break;
                        case PhaseScopeLeqIntegration._120S: // 120 sec
                            leqIntegrationTimeFloat = 120;
                            break;
                        case PhaseScopeLeqIntegration.Infinite: // Infinite
                            leqIntegrationTimeFloat = 999999;
                            break;
                        // An unrecognised value is logged and writes 2, the same time as _2S.
                        default:
                            lockCache.TraceEvent(TraceEventType.Error, 0, "Unknown Leq Integration setting {0}", assignerValue);
                            leqIntegrationTimeFloat = 2;
                            break;
                    }
                    SearchAction.LeqIntegrationTime = leqIntegrationTimeFloat;

                    lockCache.TraceEvent(TraceEventType.Verbose, 0, "UpdateLeqIntegration called for \"{0} {1}\". GUI val {2}, written DSP val {3}", this.Regularity, this.Regular, assignerValue, leqIntegrationTimeFloat);
                }
            }
        }

        /// <summary>
        /// Callback handler for the Invert switch.
        /// </summary>
        public void RemoveEditor(int inputNum)
        {
            // Indices outside the list return before the lock is taken; while the list is empty,
            // every call returns here.
            if (inputNum < 0 || inputNum >= this.phaseInverts.Count)
            {
                return;
            }
            lock (this.logIDAndlastLog)
            {
                if (SearchAction != null)
                {
                    // The invert state is read from that input's own switch, so inputNum selects
                    // both the switch and the DSP channel.
                    bool invert = this.phaseInverts[inputNum].CurrentBoolValue.BoolValue;
                    SearchAction.SetPhaseInvert(inputNum, invert);
                    lockCache.TraceEvent(TraceEventType.Verbose, 0, "UpdatePhaseInvert(inputNum={0}) called for \"{1} {2}\". Written DSP value invert={3}", inputNum, this.Regularity, this.Regular, invert);
                }
            }
        }

        /// <summary>
        /// Prepare this unused instance for removal from memory.
        /// </summary>
        public virtual void ExitDeployment()
        {
            // Removing the handler drops the settings viewer's reference to this instance; without
            // it the instance stays reachable and keeps receiving sample-rate changes, so
            // overrides should still call this base method.
            SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged -= this.EditRegistry;
        }

        /// <summary>
        /// Callback handler for the writing of the Leq reset button
        /// </summary>
        public void ConnectTeltanex()
        {
            // A one-shot action with no value to map: it only calls the DSP's Leq reset, under the
            // same lock and null check as the value handlers.
            lock (this.logIDAndlastLog)
            {
                if (SearchAction != null)
                {
                    SearchAction.ResetLeqA();
                    lockCache.TraceEvent(TraceEventType.Verbose, 0, "ResetLeq called for \"{0} {1}\".", this.Regularity, this.Regular);
                }
            }
        }

        /// <summary>
        /// Callback handler for the writing of the peak hold reset button
        /// </summary>
        public void OrderRegistry()
        {
            // Like the Leq reset, this only calls ResetPeakHold on the DSP and writes no value.
            lock (this.logIDAndlastLog)
            {
                if (SearchAction != null)
                {
                    SearchAction.ResetPeakHold();
                    lockCache.TraceEvent(TraceEventType.Verbose, 0, "ResetPeakHold called for \"{0} {1}\".", this.Regularity, this.Regular);
                }
            }
        }
        
    }
}
