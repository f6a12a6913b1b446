/*
 * Combines two underlying assigner functions, an off side and an on side, behind one function
 * shown as a switch. Switch input goes to whichever side is active, and that side's prepare and
 * LED data come back to the combined function. The constructor builds the combined
 * TwoToOneSwitchFunction and one private TwoToOneSwitchControl per FunctionType, assigning each
 * control to its original function when an id is given. Controls cache incoming data per side in
 * dictionaries, and the combined function hands switch input to HandleNewValue. Subclasses choose
 * the active side from the hook UpdateActiveFunctionOnControlPrepareDataChanged by calling
 * SetActiveFunction, which replays the cached data for the new side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

#pragma warning disable CS1591

namespace PRIRORA.AssignerLib.Adaptors
{
    public class TwoToOneSwitchBase
    {
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("TwoToOneSwitch");

        public enum FunctionType
        {
            OffFunction,
            OnFunction
        };

        private static readonly string[] s_defaultLegends = { "----" };

        public AssignerFunction CombinedSwitchFunction => m_combinedSwitchFunction;

        public ControlId GetControlIdForFunctionType(FunctionType funcType) =>
                    m_functionTypesToControls[funcType].Id;

        /// <summary>
        /// lockInputTo pins switch input to one side, lockOutputFrom pins displayed LED data to one
        /// side, and pullLegendsFrom/pullColourFrom copy legends or base colour from one side
        /// whichever is active. Each control is named from the combined id and shares its
        /// regularity, regular and index, e.g. combined name "Gain" gives
        /// "Gain.TwoToOneSwitch.OnFunctionControl".
        /// </summary>
        protected TwoToOneSwitchBase(
            FunctionId offOriginalFunctionId,
            FunctionId onOriginalFunctionId,
            FunctionId combinedFunctionId,
            string[] combinedFunctionLegends = null,
            FunctionType? pullLegendsFrom = null,
            FunctionType? pullColourFrom = null,
            FunctionType? lockInputTo = null,
            FunctionType? lockOutputFrom = null,
            bool mapSwitchOnOffToLockedOutput = false
            )
        {
            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                $"Creating switch for Off {offOriginalFunctionId?.Name ?? "Null"}, On {onOriginalFunctionId?.Name ?? "Null"}, Combined {combinedFunctionId.Name}"
            );

            Assigner theAssigner = Assigner.TheAssigner;

            // Legends come from the active original function only when the caller gave neither
            // explicit legends nor a side to pull them from.
            m_useKeyLegendsFromOriginalFunction = combinedFunctionLegends == null && !pullLegendsFrom.HasValue;
            m_functionTypeNamesForwarded = pullLegendsFrom;
            // With no explicit legends the combined function starts with the single default
            // legend, which pulled legends may later replace.
            string[] resourceLanguage = combinedFunctionLegends ?? s_defaultLegends;

            m_functionTypeColoursForwarded = pullColourFrom;
            m_functionTypeControlAsInput = lockInputTo;
            m_functionTypeControlForOutputSwitchingActiveFunction = lockOutputFrom;
            m_mapSwitchValueToLockedOutput = mapSwitchOnOffToLockedOutput;

            // Built before the controls are assigned, because any prepare or display data reaching
            // a control is passed on to this function.
            m_combinedSwitchFunction = new TwoToOneSwitchFunction(combinedFunctionId, resourceLanguage, this);

            foreach (FunctionType functionType in Enum.GetValues(typeof(FunctionType)))
            {
                FunctionId originalFunctionId = functionType == FunctionType.OffFunction ? offOriginalFunctionId : onOriginalFunctionId;

                var ctlId = combinedFunctionId;

                var control = new TwoToOneSwitchControl(
                    ctlId.Name + ".TwoToOneSwitch." + functionType + "Control",
                    ctlId.Regularity,
                    ctlId.Regular,
                    ctlId.Index,
                    functionType,
                    this)
                    ;
                m_functionTypesToControls[functionType] = control;

                // Both sides are seeded with null so later lookups by type never miss a key; null
                // means no data has arrived yet and is skipped when data is replayed.
                m_latestPrepareData[functionType] = null;
                m_latestInputData[functionType] = null;

                // A null id leaves that side's control unassigned, so it never supplies prepare or
                // LED data.
                if (originalFunctionId != null)
                {
                    theAssigner.AssignById(control, originalFunctionId);
                }
            }
        }

        private AssignerFunction m_combinedSwitchFunction;

        private Dictionary<FunctionType, AssignerControl> m_functionTypesToControls =
            new Dictionary<FunctionType, AssignerControl>();
        private bool m_useKeyLegendsFromOriginalFunction;
        private FunctionType? m_functionTypeNamesForwarded;
        private FunctionType? m_functionTypeColoursForwarded;
        private FunctionType? m_functionTypeControlAsInput;
        private FunctionType? m_functionTypeControlForOutputSwitchingActiveFunction;
        private readonly bool m_mapSwitchValueToLockedOutput;
        /// <summary>
        /// True only while the last value passed to a side was a Press; SetActiveFunction uses it
        /// to send a Release to the side being left.
        /// </summary>
        private bool m_switchactive = false;

        private Dictionary<FunctionType, PrepareEventArgs> m_latestPrepareData =
            new Dictionary<FunctionType, PrepareEventArgs>();
        private Dictionary<FunctionType, LedValueEventArgs> m_latestInputData =
            new Dictionary<FunctionType, LedValueEventArgs>();

        /// <summary>
        /// The off side is active until a subclass calls SetActiveFunction with true.
        /// </summary>
        FunctionType m_activeFunctionType = FunctionType.OffFunction;

        /// <summary>
        /// Replays the active side's cached prepare data onto the combined function; the fourth
        /// argument is true only when no pullColourFrom side was configured.
        /// </summary>
        void UpdatePrepareData()
        {
            PrepareEventArgs prepareData = m_latestPrepareData[m_activeFunctionType];

            if (prepareData != null)
            {
                HelperFunctions.PassOnPrepareData(
                    prepareData,
                    m_combinedSwitchFunction,
                    m_useKeyLegendsFromOriginalFunction,
                    !m_functionTypeColoursForwarded.HasValue,
                    true,
                    true);
            }
        }

        protected virtual void UpdateActiveFunctionOnControlPrepareDataChanged(FunctionType functionType, PrepareEventArgs prepareData)
        {

        }

        /// <summary>
        /// The data is stored before the hook runs because a switch made by the hook replays the
        /// stored data. If the hook makes this side active, UpdatePrepareData runs inside
        /// SetActiveFunction and again just below.
        /// </summary>
        void NewPrepareDataFromFunction(FunctionType functionType, PrepareEventArgs prepareData)
        {
            m_latestPrepareData[functionType] = prepareData;

            // trigger processing switching
            UpdateActiveFunctionOnControlPrepareDataChanged(functionType, prepareData);

            // Update switch function if necessary
            if (functionType == m_activeFunctionType)
                UpdatePrepareData();

            // Replace key legends from original function if required
            if (functionType == m_functionTypeNamesForwarded)
            {
                // A null pullLegendsFrom never equals a FunctionType, so this runs only for the
                // configured side, whether or not it is active.
                m_combinedSwitchFunction.ReplaceLegends(
                    m_latestPrepareData[functionType].Legends,
                    prepareAgain: true
                    );
            }

            if (functionType == m_functionTypeColoursForwarded)
            {
                m_combinedSwitchFunction.SetBaseColour(
                    m_latestPrepareData[functionType].BaseColour,
                    prepareAgain: true
                    );
            }
        }

        /// <summary>
        /// With lockOutputFrom set, the displays always show that side's LED data, whichever side
        /// is active.
        /// </summary>
        void UpdateDisplayData()
        {
            FunctionType inputtedFunctionType = m_functionTypeControlForOutputSwitchingActiveFunction ?? m_activeFunctionType;

            LedValueEventArgs activeFunctionCurrentInput = m_latestInputData[inputtedFunctionType];

            if (activeFunctionCurrentInput != null)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    String.Format("Sending to Displays of {0}, {1}, {2}",
                    m_combinedSwitchFunction.Name,
                    m_combinedSwitchFunction.Regularity,
                    m_combinedSwitchFunction.Regular)
                );
                m_combinedSwitchFunction.SendToDisplays(activeFunctionCurrentInput);
            }
        }

        /// <summary>
        /// Every value is cached, but only the side that drives the display pushes it on at once;
        /// the other side's value is replayed if it becomes the shown one.
        /// </summary>
        void NewInputDataFromFunction(FunctionType functionType, LedValueEventArgs ledValue)
        {
            m_latestInputData[functionType] = ledValue;

            // Update switch function if necessary
            FunctionType tempActiveFunctionType = m_functionTypeControlForOutputSwitchingActiveFunction ?? m_activeFunctionType;

            if (functionType == tempActiveFunctionType)
                UpdateDisplayData();
        }

        /// <summary>
        /// Example with mapSwitchOnOffToLockedOutput and lockOutputFrom = OnFunction: On is sent
        /// unchanged to the on side, while Off is sent as On to the off side. Press, Release and
        /// other values go to the lockInputTo side, or else to the active side.
        /// </summary>
        void HandleNewValue(SwitchValueEventArgs switchValue)
        {
            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "Adaptor sending {0} to underlying function via control for {1}.", switchValue.SwitchValue, m_activeFunctionType);

            SwitchValueEventArgs passedValue = switchValue;

            FunctionType functionType = m_functionTypeControlAsInput ?? m_activeFunctionType;

            // Optionally map any received switch on/off to control value on the specified locking function
            if (m_mapSwitchValueToLockedOutput)
            {
                // Mapping without a lockOutputFrom side is logged as an error, and the value is
                // still sent unmapped to the default side.
                if (m_functionTypeControlForOutputSwitchingActiveFunction == null)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error,
                        "NewValueFromFunction: mapSwitchOnOffToLockedOutput specified, but no locked output function specified");
                }
                else
                {
                    FunctionType lockFunctionType = (FunctionType)m_functionTypeControlForOutputSwitchingActiveFunction;

                    if (switchValue.SwitchValue == SwitchEventType.On)
                    {
                        functionType = lockFunctionType;
                    }
                    else if (switchValue.SwitchValue == SwitchEventType.Off)
                    {
                        passedValue = new SwitchValueEventArgs(SwitchEventType.On, switchValue.SurfaceId);
                        functionType = (lockFunctionType == FunctionType.OffFunction) ? FunctionType.OnFunction : FunctionType.OffFunction;
                    }
                }
            }

            // Taken from the value actually sent, so mapped On/Off values clear the flag and never
            // count as a held press.
            m_switchactive = ( passedValue.SwitchValue == SwitchEventType.Press);
            m_functionTypesToControls[functionType].Send(passedValue);
        }

        /// <summary>
        /// Does nothing when the requested side is already active; otherwise it may release the old
        /// side, then replays the new side's cached prepare and display data.
        /// </summary>
        protected void SetActiveFunction(bool useOnFunction)
        {
            FunctionType newFuncType = useOnFunction ? FunctionType.OnFunction : FunctionType.OffFunction;

            if (m_activeFunctionType != newFuncType)
            {
                // If changing functions with the switch active, generate
                // an overriding switch release on the old function; with lockInputTo none is
                // needed, as the real release reaches the locked function that got the press
                if (m_switchactive == true && !m_functionTypeControlAsInput.HasValue)
                {
                    m_switchactive = false;
                    // This must run before the active type changes below so the Release reaches
                    // the side that got the press.
                    m_functionTypesToControls[m_activeFunctionType].Send(SwitchValueEventArgs.Release);
                }

                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    String.Format("Switching active function from {0} to {1}", m_activeFunctionType, newFuncType));


                m_activeFunctionType = newFuncType;

                UpdatePrepareData();

                UpdateDisplayData();
            }
        }

        /// <summary>
        /// Stands in for a hardware control on one side and reports what that side's function sends
        /// back to the owning switch, tagged with its FunctionType.
        /// </summary>
        private class TwoToOneSwitchControl : AssignerControl
        {
            private readonly TwoToOneSwitchBase m_switch;
            private readonly FunctionType m_type;

            public TwoToOneSwitchControl(
                string name,
                AssignerRegularity regularity,
                int regular,
                int index,
                FunctionType type,
                TwoToOneSwitchBase ttos)
                : base(name, regularity, regular, index)
            {
                m_switch = ttos;
                m_type = type;
            }

            public override void Prepare(PrepareEventArgs e)
            {
                m_switch.NewPrepareDataFromFunction(m_type, e);
            }

            public override void Display(ValueEventArgs e)
            {
                // Only LED values are cached; any other value type is logged and dropped.
                if (!(e is LedValueEventArgs ledValue))
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "TwoToOneSwitchControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})",
                        e.GetType(), typeof(LedValueEventArgs));
                    return;
                }

                m_switch.NewInputDataFromFunction(m_type, ledValue);
            }
        }

        /// <summary>
        /// The combined function that real controls are assigned to; it shows as a switch and
        /// passes switch input to the owning switch.
        /// </summary>
        private class TwoToOneSwitchFunction : AssignerFunction
        {
            private readonly TwoToOneSwitchBase m_switch;

            public TwoToOneSwitchFunction(
                FunctionId id,
                string[] legends,
                TwoToOneSwitchBase ttos)
                : base(id, DisplayAs.DisplayAsSwitch)
            {
                m_switch = ttos;
                AddLegends(legends);
            }

            protected internal override void Input(ValueEventArgs e)
            {
                // Non-switch input is logged and ignored, so HandleNewValue only ever sees switch
                // values.
                if (!(e is SwitchValueEventArgs value))
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "TwoToOneSwitchFunction.Input() called, but value isn't SwitchValueEventArgs");
                    return;
                }

                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                    "Adaptor function received input {0}",
                    value.SwitchValue);

                m_switch.HandleNewValue(value);
            }
        }
    }
}
