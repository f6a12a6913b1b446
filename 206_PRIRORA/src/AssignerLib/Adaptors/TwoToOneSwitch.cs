/*
 * Lets one combined switch function drive either of two original functions, chosen by an active
 * side that starts as the Off side. The base constructor creates the combined function and one
 * control per side. Each control is registered against its side's original function id and
 * location. Prepare and display data from each control are cached per side, and only the active
 * side's data reaches the combined function. Input on the combined function goes to the active
 * side's control unless it is locked to one side. Subclasses pick the active side through
 * SetActiveFunction, as TwoToOneSwitchWhenValid does from the prepare hook.
 */
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib.Adaptors
{
    /// <summary>
    /// Class TwoToOneSwitch. This adaptor adds allows a single pair of assignables to function as a switch which
    /// alternates between two sets (pairs) of functions based a switch trigger (In this case a two sided ("hold" or "latch/hold") switch)
    /// The Off assignable of the original pair becomes assignable to the switch and is the only function shown in the UI
    /// 
    /// For example, if you have a two sided switch (one that has separate source for on/off) assigned to MuteLeft and a one sided "switch (e.g. talkback) 
    /// then TwoToOneSwitch adaptor can be used to make the switch able to switch between MuteLeft and
    /// TB_Key(16)_On. In this example MuteLeft is the Off/Down function of the original MuteLeft/TB_Key(16)_On assignable pair and is the function that
    /// would be assigned to the switch using the adaptor. 
    /// </summary>
    public class TwoToOneSwitchBase
    {
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("TwoToOneSwitch");

        /// <summary>
        /// Enum.GetValues returns these in value order, so the constructor creates and assigns the
        /// Off side's control before the On side's.
        /// </summary>
        public enum FunctionType
        {
            OffFunction = 0,
            OnFunction = 1
        }

        private static readonly string[] DefaultLegends = new string[] { "----" };

        /// <summary>
        /// The single function exposed to users as CombinedSwitchFunction.
        /// </summary>
        private readonly TwoToOneSwitchFunction m_functionFunction;
        private readonly bool m_passLegendsThrough;
        /// <summary>
        /// Currently active side; it stays OffFunction, the default value 0, until
        /// SetActiveFunction changes it.
        /// </summary>
        private FunctionType m_outputFunctionType;
        /// <summary>
        /// When set, the combined function's legends are replaced by that side's legends each time
        /// it prepares, whether or not that side is active.
        /// </summary>
        private readonly FunctionType? m_legendsFrom;
        /// <summary>
        /// When set, that side's base colour is applied on each of its prepares, and colour
        /// pass-through in HandleChange is turned off.
        /// </summary>
        private readonly FunctionType? m_colourFrom;
        /// <summary>
        /// When set, input always goes to this side's control instead of following the active side.
        /// </summary>
        private readonly FunctionType? m_inputTo;
        /// <summary>
        /// Per-side caches; the constructor pre-fills both keys with null, so lookups by either
        /// FunctionType never miss.
        /// </summary>
        private readonly Dictionary<FunctionType, TwoToOneSwitchControl> m_controlFunctions = new Dictionary<FunctionType, TwoToOneSwitchControl>();
        private readonly Dictionary<FunctionType, LedValueEventArgs> m_lastDisplayValues = new Dictionary<FunctionType, LedValueEventArgs>();
        private readonly Dictionary<FunctionType, PrepareEventArgs> m_lastPrepareDatas = new Dictionary<FunctionType, PrepareEventArgs>();

        protected TwoToOneSwitchBase(
            NetworkFunctionId offOriginalFunctionId, NetworkFunctionId onOriginalFunctionId,
            FunctionId combinedFunctionId, string[] combinedFunctionLegends = null, FunctionType? pullLegendsFrom = null, FunctionType? pullColourFrom = null, FunctionType? lockInputTo = null)
        {
            Assigner assigner = Assigner.TheAssigner;

            // Legends pass through from the active side only if no fixed legends were given and
            // none are pulled from a fixed side. With pullLegendsFrom but no legends, the
            // placeholder shows until that side prepares.
            m_passLegendsThrough = null == combinedFunctionLegends && pullLegendsFrom == null;
            m_legendsFrom = pullLegendsFrom;
            string[] legends = combinedFunctionLegends ?? DefaultLegends;
            m_colourFrom = pullColourFrom;
            m_inputTo = lockInputTo;

            m_functionFunction =
                new TwoToOneSwitchFunction(combinedFunctionId, legends, this);

            foreach (FunctionType funcType in System.Enum.GetValues(typeof (FunctionType)))
            {
                NetworkFunctionId functionId = (funcType == FunctionType.OffFunction)
                    ? offOriginalFunctionId
                    : onOriginalFunctionId;

                // Names combine the combined function name with the side; for example, a name X
                // gives X.TwoToOneSwitch.OffFunctionControl. Each control carries its side, so its
                // callbacks tell the adaptor where the data came from.
                TwoToOneSwitchControl controlFunction =
                    new TwoToOneSwitchControl(combinedFunctionId.Name + ".TwoToOneSwitch." + funcType + "Control",
                        combinedFunctionId.Regularity,
                        combinedFunctionId.Regular, combinedFunctionId.Index, funcType, this);
                m_controlFunctions[funcType] = controlFunction;
                m_lastPrepareDatas[funcType] = null;
                m_lastDisplayValues[funcType] = null;
                
                // Each side is assigned using the location carried in its own NetworkFunctionId.
                assigner.AssignById(controlFunction, functionId, functionId.Location);
            }
        }


        public AssignerFunction CombinedSwitchFunction
        {
            get { return m_functionFunction; }
        }

        /// <summary>
        /// Re-sends the active side's cached prepare data to the combined function, passing colour
        /// through only if it isn't pulled from a fixed side. If the active side hasn't prepared
        /// yet, nothing is sent and the combined function keeps its previous prepare state.
        /// </summary>
        private void HandleChange()
        {
            PrepareEventArgs activePrepareData = m_lastPrepareDatas[m_outputFunctionType];
            if (activePrepareData != null)
            {
                HelperFunctions.PassOnPrepareData(activePrepareData, m_functionFunction, m_passLegendsThrough, m_colourFrom == null, true, true);
            }
        }

        /// <summary>
        /// Hook called on every prepare from either side, before the active-side check, so an
        /// override that switches sides here changes whether that prepare is forwarded; the base
        /// does nothing.
        /// </summary>
        protected virtual void UpdateActiveFunctionOnControlPrepareDataChaged(FunctionType functionType,
                                                                              PrepareEventArgs prepareData)
        {
        }

        private void ControlPrepared(FunctionType functionType, PrepareEventArgs e)
        {
            // Cached first, so the hook, HandleChange and the legend and colour pulls all read the
            // new data.
            m_lastPrepareDatas[functionType] = e;
            UpdateActiveFunctionOnControlPrepareDataChaged(functionType, e);
            if (m_outputFunctionType == functionType)
            {
                HandleChange();
            }
            // Applied after HandleChange, so pulled legends and colour override whatever the
            // active side's prepare passed on.
            if (m_legendsFrom == functionType)
            {
                m_functionFunction.ReplaceLegends(m_lastPrepareDatas[functionType].Legends, true);
            }
            if (m_colourFrom == functionType)
            {
                m_functionFunction.SetBaseColour(m_lastPrepareDatas[functionType].BaseColour, true);
            }
        }

        /// <summary>
        /// Sends the active side's cached LED value; it is skipped while that side has none.
        /// </summary>
        private void UpdateDisplayValue()
        {
            LedValueEventArgs activeDisplayValue = m_lastDisplayValues[m_outputFunctionType];
            if (activeDisplayValue != null)
            {
                m_functionFunction.SendToDisplays(activeDisplayValue);
            }
        }

        /// <summary>
        /// Values from the inactive side are only cached, ready for when that side becomes active.
        /// </summary>
        private void ControlDisplayValueChanged(FunctionType functionType, LedValueEventArgs ledValueEventArgs)
        {
            m_lastDisplayValues[functionType] = ledValueEventArgs;
            if (m_outputFunctionType == functionType)
            {
                UpdateDisplayValue();
            }
        }

        /// <summary>
        /// Switching sides re-sends the new side's cached prepare data and LED value; asking for
        /// the side that is already active does nothing.
        /// </summary>
        protected void SetActiveFunction(bool useOnFunction)
        {
            FunctionType newOutputFunctionType = useOnFunction ? FunctionType.OnFunction : FunctionType.OffFunction;
            if (m_outputFunctionType != newOutputFunctionType)
            {
                m_outputFunctionType = newOutputFunctionType;
                HandleChange();
                UpdateDisplayValue();
            }
        }

        private void AssignCallback(SwitchValueEventArgs e)
        {
            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Adaptor sending {0} to underlying function via control for {1}.", e.SwitchValue,
                m_outputFunctionType);
            // For example, with lockInputTo set to OnFunction, input goes to the On control even
            // while the Off side is the one displayed.
            FunctionType functionSelect = m_inputTo ?? m_outputFunctionType;
            m_controlFunctions[functionSelect].Send(e);
        }

        /// <summary>
        /// Combined function: it checks that the input is a switch value and hands it to
        /// AssignCallback, which chooses the control.
        /// </summary>
        private class TwoToOneSwitchFunction : AssignerFunction
        {
            private readonly TwoToOneSwitchBase m_switchAdaptor;

            public TwoToOneSwitchFunction(
                FunctionId functionToCreateName, string[] legends, TwoToOneSwitchBase adaptor)
                : base(functionToCreateName, DisplayAs.LatchingSwitch, null)
            {
                m_switchAdaptor = adaptor;
                AddLegends(legends);
            }

            protected internal override void Input(ValueEventArgs e)
            {
                var switchValue = e as SwitchValueEventArgs;
                if (switchValue == null)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "TwoToOneSwitchFunction.Input() called, but value isn't SwitchValueEventArgs");
                    return;
                }
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Adaptor function received input {0}", switchValue.SwitchValue);
                m_switchAdaptor.AssignCallback(switchValue);
            }
        }

        private class TwoToOneSwitchControl : AssignerControl
        {
            private readonly TwoToOneSwitchBase m_switchAdaptor;
            private readonly FunctionType m_functionType;

            public TwoToOneSwitchControl(
                string name, AssignerRegularity regularity, int regular, int index, 
                FunctionType functionType, TwoToOneSwitchBase adaptor)
                : base(name, regularity, regular, index)
            {
                m_switchAdaptor = adaptor;
                m_functionType = functionType;
            }

            /// <summary>
            /// Prepare and Display both tag the data with this control's side before handing it to
            /// the adaptor.
            /// </summary>
            public override void Prepare(PrepareEventArgs e)
            {
                m_switchAdaptor.ControlPrepared(m_functionType, e);
            }

            public override void Display(ValueEventArgs e)
            {
                var ledValueEventArgs = e as LedValueEventArgs;
                // Non-LED display values are logged and dropped.
                if (ledValueEventArgs == null)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "TwoToOneSwitchControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})",
                        e.GetType(), typeof(LedValueEventArgs));
                    return;
                }

                m_switchAdaptor.ControlDisplayValueChanged(m_functionType, ledValueEventArgs);
            }
        }
    }

    /// <summary>
    /// Variant whose active side follows the On function's output validity; input is not locked, so
    /// it follows the active side as well.
    /// </summary>
    public class TwoToOneSwitchWhenValid : TwoToOneSwitchBase
    {
        public TwoToOneSwitchWhenValid(NetworkFunctionId offOriginalFunctionId, NetworkFunctionId onOriginalFunctionId,
            FunctionId combinedFunctionId, string[] combinedFunctionLegends = null, FunctionType? pullLegendsFrom = null, FunctionType? pullColourFrom = null) 
            : base(offOriginalFunctionId, onOriginalFunctionId, combinedFunctionId, combinedFunctionLegends, pullLegendsFrom, pullColourFrom)
        {
        }
        
        protected override void UpdateActiveFunctionOnControlPrepareDataChaged(FunctionType functionType,
                                                                              PrepareEventArgs prepareData)
        {
            // Only On-side prepare data is considered; Off-side prepares never change the active
            // side.
            if (functionType == FunctionType.OnFunction)
            {
                // Protected output selects the On side, and any other validity selects the Off
                // side. Because this hook runs before ControlPrepared's active check, a newly
                // selected On side has its prepare data passed on once by SetActiveFunction and
                // again by that check.
                bool useOnFunction = prepareData.OutputValid == OutputValidity.Protected;
                SetActiveFunction(useOnFunction);
            }
        }
    }
}
