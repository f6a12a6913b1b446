/*
 * Serves as the shared base for phasescope modules. The constructor builds the assigner controls,
 * reset switches and meters, registers them with the base class, creates enum-driven selector
 * widgets and subscribes to sample-rate changes. Each DSP update method follows one path: take the
 * inherited lock previousSyncObjectAndfirstAddress, fetch the process through UncheckVector, do
 * nothing if it is null, translate the control's current value into a DSP number, write it and
 * trace the call. ListFile removes the sample-rate subscription; until it runs, the event keeps a
 * reference to the instance and keeps invoking ResolveActivity.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AudioServer
{
    /// <summary>
    /// Abstract base class for Phasescope modules.
    /// Contains assigner components that are shared by all the versions of 
    /// the module, and acts as an interface to the PhasescopeProcess class
    /// that is common to all versions.
    /// </summary>
    abstract class VectorOptions : TreeNodeSerializer, ProjectList
    {
        /// <summary>
        /// One static trace source named "PhaseScope" is shared by all instances, and every update
        /// method in this class writes its verbose and error traces to it.
        /// </summary>
        public static readonly SeverityTraceSource captionID = new("PhaseScope");

        /// <summary>
        /// These single-entry legend arrays are attached to the Leq and peak-hold reset switches
        /// after those switches are created. Because they are static, all instances share the same
        /// arrays.
        /// </summary>
        private static readonly string[] previousPathAndfirstAddress = new string[] { "Leq Reset" };
        private static readonly string[] parentCaptionAndfirstAddress = new string[] { "Hold Reset" };
        /// <summary>
        /// The constructor applies this red LED colour to both the meter-type control and the
        /// peak-hold-time control.
        /// </summary>
        protected const LedColourType lockMapAndfirstAddress = LedColourType.Red;
        protected const LedColourType childLineAndfirstAddress = LedColourType.Blue;
        protected const LedColourType messageAndfirstAddress = LedColourType.White;
        protected const LedColourType nextIdAndfirstAddress = LedColourType.Blue;

        private readonly AspectSite rootSessionAndfirstAddress;                   // Phasescope meter type (Peak or VU)
        private readonly ActivitySite pathCountAndfirstAddress;                 // Sets peak-hold time for peak meter, including decay time for VU meter
        private readonly ToolboxSet urlDisposedAndfirstAddress;                // Attack rate
        private readonly SymbolScope fontHandleAndfirstAddress;                // Release rate
        /// <summary>
        /// This control is created under the "Reference" name and given a white LED.
        /// </summary>
        private readonly TemplateType windowLengthAndfirstAddress;
        private readonly SolutionToken syncObjectPositionAndfirstAddress;             // Leq integration time
        private readonly ActionService childCancelAndfirstAddress;                   // Vectorscope zoom. Uses same assigner bus as peakHold
        private readonly AspectInvoker childUrlAndfirstAddress;             // Controls that reset the Leq meter and peak holds
        private readonly VectorSerializer nameAndfirstAddress;             // Controls that reset the Leq meter and peak holds
        private readonly PartitionService lastWindowAndfirstAddress;       // correlation meter
        private readonly PartitionService keywordsSetAndfirstAddress;       // Leq meter
        private readonly ServerDictionary currentColorAndfirstAddress;       // Signal level meters
        /// <summary>
        /// The list starts empty, and the protected CloneForm property exposes it.
        /// DisconnectComponent indexes the list by input number, so an input number is accepted
        /// only if an entry exists at that position.
        /// </summary>
        private readonly List<SelectionFactory> outputLengthAndfirstAddress = [];   // Per-input polarity invert buttons

        /// <summary>
        /// The constructor builds the controls in a fixed order: seven controls through
        /// EnableBookmark, then the In button, JoinPartition, two reset switches and three meters
        /// through DeployTeltanex, and finally the selector widgets. Only after all of that does it
        /// subscribe to sample-rate changes. Each control name is namesMap followed by a fixed
        /// suffix; for example, a namesMap of "PS1" gives "PS1MeterType" and "PS1LeqReset".
        /// </summary>
        protected VectorOptions(AssignerRegularity captionID, int firstAddress, AutoSection rootLog, string namesMap)
            : base(captionID, firstAddress, rootLog, (LedColourType)(11), false, false)
        {

            // Enable master/slave grouping on the first four controls
            EnableBookmark(rootSessionAndfirstAddress = new AspectSite(namesMap + "MeterType",
                                                                   captionID,
                                                                   firstAddress,
                                                                   0,
                                                                   this),
                       lockMapAndfirstAddress);

            // Each control is assigned to its readonly field inside the argument list, so the
            // field is already set when EnableBookmark receives the object. The same pattern is
            // used for every control below.
            EnableBookmark(pathCountAndfirstAddress = new ActivitySite(namesMap + "PeakHoldTime",
                                                                   captionID,
                                                                   firstAddress,
                                                                   0,
                                                                   this),
                       lockMapAndfirstAddress);

            // The attack-rate and release-rate controls are registered with a null LED colour,
            // while every other control gets an explicit colour.
            EnableBookmark(urlDisposedAndfirstAddress = new ToolboxSet(namesMap + "AttackRate",
                                                                  captionID,
                                                                  firstAddress,
                                                                  0,
                                                                  this),
                       null);

            EnableBookmark(fontHandleAndfirstAddress = new SymbolScope(namesMap + "ReleaseRate",
                                                                 captionID,
                                                                 firstAddress,
                                                                 0,
                                                                 this),
                       null);

            EnableBookmark(windowLengthAndfirstAddress = new TemplateType(namesMap + "Reference",
                                                               captionID,
                                                               firstAddress,
                                                               0,
                                                               this),
                       LedColourType.White);

            EnableBookmark(syncObjectPositionAndfirstAddress = new SolutionToken(namesMap + "LeqIntegration",
                                                               captionID,
                                                               firstAddress,
                                                               0,
                                                               this),
                       LedColourType.Blue);

            EnableBookmark(childCancelAndfirstAddress = new ActionService(namesMap + "Zoom",
                                                                captionID,
                                                                firstAddress,
                                                                0,
                                                                this),
                       LedColourType.Blue);

            // Set up "In" button and LEDs, none of which do anything in the Phasescope
            ShowStream(namesMap + "Reset");
            FormatTextFile(namesMap + "In", true, TextFileList.BitmapOptions.firstAddress, StandardLegends.FxInLegends);
            base.keywordsCollectionAndfirstAddress.GenericAssignerFunction.SetInputValidity(InputValidity.FxIn, true);

            JoinPartition();

            // Set up reset switches
            DeployTeltanex(childUrlAndfirstAddress = new AspectInvoker(namesMap + "LeqReset",
                                                            captionID,
                                                            firstAddress,
                                                            0,
                                                            this,
                                                            childColor),
                              LedColourType.Blue);
            // The legend is added after DeployTeltanex has registered the switch. The peak-hold
            // reset switch below repeats this with its own array.
            childUrlAndfirstAddress.AddLegends(previousPathAndfirstAddress);

            DeployTeltanex(nameAndfirstAddress = new VectorSerializer(namesMap + "PeakHoldReset",
                                                            captionID,
                                                            firstAddress,
                                                            0,
                                                            this,
                                                            childColor),
                              LedColourType.Red);
            nameAndfirstAddress.AddLegends(parentCaptionAndfirstAddress);

            // The correlation meter and the Leq meter differ only in name and in the integer
            // argument before DisplayAs: 0 here and 1 for the Leq meter below. All three meters
            // use the StereoMeter display.
            DeployTeltanex(lastWindowAndfirstAddress = new PartitionService(namesMap + "CorrelationMeter",
                                                                captionID,
                                                                firstAddress,
                                                                0,
                                                                this,
                                                                childColor,
                                                                null,
                                                                0,
                                                                DisplayAs.StereoMeter),
                              LedColourType.Blue);

            DeployTeltanex(keywordsSetAndfirstAddress = new PartitionService(namesMap + "LeqMeter",
                                                                captionID,
                                                                firstAddress,
                                                                0,
                                                                this,
                                                                childColor,
                                                                null,
                                                                1,
                                                                DisplayAs.StereoMeter),
                              LedColourType.Blue);

            // The signal meter, like the peak-hold reset switch, gets a red LED; the other
            // deployed items get blue.
            DeployTeltanex(currentColorAndfirstAddress = new ServerDictionary(namesMap + "SignalMeter",
                                                                captionID,
                                                                firstAddress,
                                                                0,
                                                                this,
                                                                childColor,
                                                                DisplayAs.StereoMeter),
                              LedColourType.Red);

            // Set up assigner selector widgets 
            GenerateCommand(captionID, firstAddress, namesMap);

            (SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate as FunctionViewerControl).ValueChanged += ResolveActivity;
        }

        /// <summary>Gets the assigner function for the zoom control.</summary>
        protected ActionService SortDeployment => childCancelAndfirstAddress;

        /// <summary>
        /// The property returns the field's own list instance, not a copy. Entries a subclass adds
        /// through it are therefore the same entries DisconnectComponent checks and indexes.
        /// </summary>
        protected List<SelectionFactory> CloneForm  => outputLengthAndfirstAddress;   // Polarity invert controls

        protected ServerDictionary OrderRegistry => currentColorAndfirstAddress;

        /// <summary>
        /// For use from the factory/socket service.  Allows for a bit of sanity checking
        /// on the calls to the DSP, instead of calling straight through.
        /// </summary>
        public PhaseScopeProcess UncheckVector => rootUriAndfirstAddress as PhaseScopeProcess;


        void DisposeResource()
        {
        }

        /// <summary>
        /// This explicit ProjectList implementation is reachable only through that interface. It
        /// calls LoadNode on the correlation, Leq and signal meters, in that order.
        /// </summary>
        void ProjectList.NavigateSolution()
        {
            lastWindowAndfirstAddress.LoadNode();
            keywordsSetAndfirstAddress.LoadNode();
            currentColorAndfirstAddress.LoadNode();
        }

        /// <summary>
        /// Creates the assigner control widgets, and sets their parameter values from
        /// the appropriate enums.
        /// </summary>
        private void GenerateCommand(AssignerRegularity captionID, int firstAddress, string rootLog)
        {
            // Create lists
            List<PhaseScopePeakHoldTime> peakHoldTimes = new
                (Enum.GetValues(typeof(PhaseScopePeakHoldTime))
                .OfType<PhaseScopePeakHoldTime>());
            // Enum.GetValues returns the declared values sorted by underlying value, and OfType
            // turns the untyped Array into typed items. Each list therefore holds every member of
            // its enum, in value order.
            List<PhaseScopeMeterType> meterTypes = new
                (Enum.GetValues(typeof(PhaseScopeMeterType))
                .OfType<PhaseScopeMeterType>());
            List<PhaseScopeLeqIntegration> leqIntegrations = new
                (Enum.GetValues(typeof(PhaseScopeLeqIntegration))
                .OfType<PhaseScopeLeqIntegration>());

            // Create dictionaries
            Dictionary<PhaseScopePeakHoldTime, LedValueEventArgs> peakHoldLeds = peakHoldTimes.ToDictionary(
                    value => value,
                    value => LedValueEventArgs.On);
            // Every enum value maps to the same LedValueEventArgs.On state. ToDictionary throws if
            // a key repeats, so two enum members sharing one underlying value would make this call
            // fail.
            Dictionary<PhaseScopeMeterType, LedValueEventArgs> meterTypeLeds = meterTypes.ToDictionary(
                    value => value,
                    value => LedValueEventArgs.On);
            Dictionary<PhaseScopeLeqIntegration, LedValueEventArgs> leqIntegrationLeds = leqIntegrations.ToDictionary(
                    value => value,
                    value => LedValueEventArgs.On);

            // The three EnumToSwitch objects are not kept in fields. Each receives a control name,
            // a matching "Cycle" name, a three-letter legend, the full value list and the LED map,
            // all placed at the lower left. Because rootLog is the constructor's namesMap, a
            // prefix of "PS1" gives "PS1PeakHoldTime" and "PS1PeakHoldTimeCycle". That control
            // name is the same one the constructor gave the peak-hold-time control.
            new EnumToSwitch<PhaseScopePeakHoldTime>(rootLog + "PeakHoldTime",
                                        captionID,
                                        firstAddress,
                                        0,
                                        rootLog + "PeakHoldTimeCycle",
                                        new string[] { "PkH" },
                                        peakHoldTimes,
                                        peakHoldLeds,
                                        AssignerFunctionLocation.LowerLeft);

            new EnumToSwitch<PhaseScopeMeterType>(rootLog + "MeterType",
                                        captionID,
                                        firstAddress,
                                        0,
                                        rootLog + "MeterTypeCycle",
                                        new string[] { "Typ" },
                                        meterTypes,
                                        meterTypeLeds,
                                        AssignerFunctionLocation.LowerLeft);

            new EnumToSwitch<PhaseScopeLeqIntegration>(rootLog + "LeqIntegration",
                                        captionID,
                                        firstAddress,
                                        0,
                                        rootLog + "LeqIntegrationCycle",
                                        new string[] { "Int" },
                                        leqIntegrations,
                                        leqIntegrationLeds,
                                        AssignerFunctionLocation.LowerLeft);
        }


        /// <summary>
        /// The rate is read fresh from the global settings viewer on each call rather than cached,
        /// so callers always get the current value.
        /// </summary>
        protected double ConnectMenu()
        {
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        /// <summary>
        /// This handler runs on each sample-rate ValueChanged event. It ignores both arguments and
        /// re-reads the rate through ConnectMenu instead of taking it from the event.
        /// </summary>
        private void ResolveActivity(object captionID, EventArgs firstAddress)
        {
            // Locking on the same inherited object used by every other DSP write keeps a
            // sample-rate update from interleaving with a meter, hold, integration, phase or reset
            // call.
            lock (previousSyncObjectAndfirstAddress)
            {
                // The as-cast behind UncheckVector yields null when the base process object is
                // absent or is not a PhaseScopeProcess. In that case the new rate is dropped
                // without a trace.
                if (UncheckVector is not null)
                {
                    ((ISampleRateAwareProcess)UncheckVector).SampleRate = ConnectMenu();
                }
            }
        }

        /// <summary>Calls a DSP function to update the meter type.
        /// Called when the appropriate assigner function's value changes.</summary>
        public void EditDialog()
        {
            lock (previousSyncObjectAndfirstAddress)
            {
                if (UncheckVector is not null)
                {
                    // The value is read from the meter-type control's current enum value at the
                    // moment of the call, not passed in by the caller.
                    var meterType = rootSessionAndfirstAddress.CurrentEnumValue.EnumValue;
                    uint dspValue;
                    // Typ_PeakVU is written as 0 and Typ_MixMinus as 1. Any other value is traced
                    // as an error and also written as 0, so the DSP falls back to the same setting
                    // as Typ_PeakVU.
                    switch (meterType)
                    {
                        case PhaseScopeMeterType.Typ_PeakVU:
                            dspValue = 0;
                            break;
                        case PhaseScopeMeterType.Typ_MixMinus:
                            dspValue = 1;
                            break;
                        default:
                            captionID.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                "Unknown Meter type {0}",
                                meterType);
                            dspValue = 0;
                            break;
                    }
                    UncheckVector.MeterType = dspValue;
                    captionID.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                        "UpdateLeqIntegration called for \"{0} {1}\". GUI val {2}, written DSP val {3}",
                        ResolveDrive, DisconnectPackage, meterType, dspValue);
                }
            }
        }

        /// <summary>Calls a DSP function to update the peak-hold time.
        /// Called when the appropriate assigner function's value changes.</summary>
        public void SplitToolbox()
        {
            lock (previousSyncObjectAndfirstAddress)
            {
                if (UncheckVector is not null)
                {
                    var peakHoldTime = pathCountAndfirstAddress.CurrentEnumValue.EnumValue;
                    float dspValue;
                    // Named hold times pass through as seconds; for example, PkH_10s becomes
                    // 10.0F. PkH_Ilim is sent as the large value 999999 and PkH_NONE as 0. An
                    // unrecognised value is traced as an error and sent as 2.
                    switch (peakHoldTime)
                    {
                        case PhaseScopePeakHoldTime.PkH_3s:
                            dspValue = 3.0F;
                            break;
                        case PhaseScopePeakHoldTime.PkH_10s:
                            dspValue = 10.0F;
                            break;
                        case PhaseScopePeakHoldTime.PkH_Ilim:
                            dspValue = 999999.0F;
                            break;
                        case PhaseScopePeakHoldTime.PkH_NONE:
                            dspValue = 0F;
                            break;
                        default:
                            captionID.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                "Unknown peak hold time {0}",
                                peakHoldTime);
                            dspValue = 2F;
                            break;
                    }
                    UncheckVector.PeakHoldTime = dspValue;
                    captionID.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                        "UpdatePeakHoldTime called for \"{0} {1}\". GUI val {2}, written DSP val {3}",
                        ResolveDrive, DisconnectPackage, peakHoldTime, dspValue);
                }
            }
        }

        /// <summary>Calls a DSP function to update the Leq integration time.
        /// Called when the appropriate assigner function's value changes.</summary>
        public void OpenTextFile()
        {
            lock (previousSyncObjectAndfirstAddress)
            {
                if (UncheckVector is not null)
                {
                    var leqIntegration = syncObjectPositionAndfirstAddress.CurrentEnumValue.EnumValue;
                    float dspValue;
                    // Each named integration time becomes its number of seconds as a float; for
                    // example, Int_30s becomes 30.0F. Int_DISable is sent as 999999, the same
                    // large value used for PkH_Ilim. An unrecognised value is traced as an error
                    // and sent as 2.
                    switch (leqIntegration)
                    {
                        case PhaseScopeLeqIntegration.Int_1s:
                            dspValue = 1.0F;
                            break;
                        case PhaseScopeLeqIntegration.Int_2s:
                            dspValue = 2.0F;
                            break;
                        case PhaseScopeLeqIntegration.Int_10s:
                            dspValue = 10.0F;
                            break;
                        case PhaseScopeLeqIntegration.Int_30s:
                            dspValue = 30.0F;
                            break;
                        case PhaseScopeLeqIntegration.Int_60s:
                            dspValue = 60.0F;
                            break;
                        case PhaseScopeLeqIntegration.Int_120s:
                            dspValue = 120.0F;
                            break;
                        case PhaseScopeLeqIntegration.Int_DISable:
                            dspValue = 999999.0F;
                            break;
                        default:
                            captionID.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                "Unknown Leq Integration setting {0}",
                                leqIntegration);
                            dspValue = 2F;
                            break;
                    }
                    UncheckVector.LeqIntegrationTime = dspValue;
                    captionID.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                        "UpdateLeqIntegration called for \"{0} {1}\". GUI val {2}, written DSP val {3}",
                        ResolveDrive, DisconnectPackage, leqIntegration, dspValue);
                }
            }
        }

        /// <summary>Calls a DSP function to update the sense of a polarity invert switch.
        /// Called when appropriate assigner function's value changes.</summary>
        /// <param name="captionID">The number of the polarity invert control that has changed.</param>
        public void DisconnectComponent(int captionID)
        {
            // Out-of-range input numbers return before the lock is taken and without any trace.
            // With an empty list every number is rejected; with two entries only 0 and 1 pass.
            if ((captionID < 0) || (captionID >= outputLengthAndfirstAddress.Count))
            {
                return;
            }

            lock (previousSyncObjectAndfirstAddress)
            {
                if (UncheckVector != null)
                {
                    // The invert state is the current bool value of that input's own control, and
                    // it is sent to SetPhaseInvert together with the same input number.
                    bool namesMap = outputLengthAndfirstAddress[captionID].CurrentBoolValue.BoolValue;
                    // The trace below qualifies the name as VectorOptions.captionID because the
                    // int parameter of the same name hides the static trace source inside this
                    // method.
                    UncheckVector.SetPhaseInvert(captionID, namesMap);
                    ((System.Diagnostics.TraceSource)VectorOptions.captionID).TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "UpdatePhaseInvert(inputNum={0}) called for \"{1} {2}\". Written DSP value invert={3}", captionID, ResolveDrive, DisconnectPackage, namesMap);
                }
            }
        }

        /// <summary> Virtual function to be overridden by sub-classes, intended to perform
        /// clean-up operations (e.g. unregister event handlers) whenever the module
        /// is removed from the device.
        /// 'Clean up' method for the class. Unregisters the sample rate change handler.
        /// </summary>
        public virtual void ListFile()
        {
            (SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate as FunctionViewerControl).ValueChanged -= ResolveActivity;
        }

        /// <summary>Resets the module's Leq meter.
        /// Called when the appropriate assigner function's value changes.</summary>
        public void BuildSymbol()
        {
            lock (previousSyncObjectAndfirstAddress)
            {
                if (UncheckVector is not null)
                {
                    // The Leq reset runs under the same lock as the setting updates, so it cannot
                    // overlap a concurrent integration-time or sample-rate write.
                    UncheckVector.ResetLeqA();
                    captionID.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                        "ResetLeq called for \"{0} {1}\".",
                        ResolveDrive, DisconnectPackage);
                }
            }
        }

        /// <summary>Resets the peak-hold on the module's peak/VU meter.
        /// Called when the appropriate assigner function's value changes.</summary>
        public void ReduceBitmap()
        {
            lock (previousSyncObjectAndfirstAddress)
            {
                if (UncheckVector is not null)
                {
                    // Like the Leq reset, this call does nothing when UncheckVector is null; only
                    // a successful call is traced.
                    UncheckVector.ResetPeakHold();
                    captionID.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                        "ResetPeakHold called for \"{0} {1}\".",
                        ResolveDrive, DisconnectPackage);
                }
            }
        }
    }
}
