using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib.Adaptors
{
    /// <summary>
    /// This adaptor can be used to modify the LedValueEventArgs that are sent as display updates. By default it will not modify any thing
    /// but mappings can be added to modify in any way that we need.
    /// Also legends can be changed from the underlying function that are shorter
    /// </summary>
    public class MappedLedValueSwitch
    {
        /// <summary>
        /// Creates a switch to fill in as the value of a QAmeters event property
        /// </summary>
        /// <param name="originalFunctionName">The adaptee's function name token</param>
        /// <param name="originalFunctionRegularity">The adaptee's function regularity</param>
        /// <param name="originalFunctionRegular">The adaptee's function regular</param>
        /// <param name="originalFunctionIndex">The adaptee's function index</param>
        /// <param name="mappedLedSwitchFunctionName">The adapter function's name token </param>
        /// <param name="mappingDictionary">Defines how the status of adaptee is converted into value to send on to the adapter's</param>
        /// <param name="mappedLedSwitchFunctionLegends">String of up to 4 legends for the momentary function if default legends from adaptee are wrong</param>

        public MappedLedValueSwitch(string originalFunctionName, AssignerRegularity originalFunctionRegularity,
            int originalFunctionRegular, int originalFunctionIndex, string mappedLedSwitchFunctionName,
            Dictionary<LedStatus, LedValueEventArgs> mappingDictionary, string[] mappedLedSwitchFunctionLegends = null)
            : this(new FunctionId(originalFunctionName, originalFunctionRegularity, originalFunctionRegular,
                originalFunctionIndex), mappedLedSwitchFunctionName, mappingDictionary, mappedLedSwitchFunctionLegends)

        {
        }

        /// <summary>
        /// Creates a switch to fill in as the value of a QAmeters event property
        /// </summary>
        /// <param name="originalFunctionId">Identifies the adaptee</param>
        /// <param name="mappedLedSwitchFunctionName">The adapter function's name token </param>
        /// <param name="mappingDictionary">Defines how the status of adaptee is converted into value to send on to the adapter's</param>
        /// <param name="mappedLedSwitchFunctionLegends">String of up to 4 legends for the momentary function if default legends from adaptee are wrong</param>
        public MappedLedValueSwitch(FunctionId originalFunctionId, string mappedLedSwitchFunctionName,
            Dictionary<LedStatus, LedValueEventArgs> mappingDictionary,
            string[] mappedLedSwitchFunctionLegends = null)
        {
            Assigner assigner = Assigner.TheAssigner;
            // The dictionary is kept by reference, and each display update looks it up. It must
            // not be null, because ControlDisplayValueChanged calls TryGetValue on it without a
            // check.
            m_mapping = mappingDictionary;
            // Null legends mean the adaptee's legends are passed through, and the function is
            // created with the placeholder legends. A supplied array turns pass-through off.
            m_passLegendsThrough = mappedLedSwitchFunctionLegends == null;
            var legends = mappedLedSwitchFunctionLegends ?? s_defaultLegends;

            var controlName = mappedLedSwitchFunctionName + "MappedLedValueSwitchControl";
            m_control = new MappedLedValueSwitchControl(controlName, originalFunctionId.Regularity,
                originalFunctionId.Regular, originalFunctionId.Index, this);
            m_mappedFunction = new MappedLedValueSwitchFunction(mappedLedSwitchFunctionName,
                originalFunctionId.Regularity,
                originalFunctionId.Regular, originalFunctionId.Index, this, legends);
            // After this call the adaptee's display updates arrive at Display below. The mapped
            // function must be assigned separately through MappedLedAssignerFunction.
            assigner.AssignById(m_control, originalFunctionId);

        }

        private readonly MappedLedValueSwitchControl m_control;
        private readonly MappedLedValueSwitchFunction m_mappedFunction;
        private readonly bool m_passLegendsThrough;
        private readonly Dictionary<LedStatus, LedValueEventArgs> m_mapping;
        private static readonly SeverityTraceSource s_traceSource = new SeverityTraceSource("MappedLedValueSwitch");
        private static readonly string[] s_defaultLegends = new[] { "----" };

        /// <summary>
        /// Indicates if legends from Adaptee function are passed through to display controls
        /// </summary>
        public bool PassLegendsThrough => m_passLegendsThrough;

        /// <summary>
        /// Provides access to the function that needs to be assigned to provide a SwitchValueEventArgs
        /// where if that result is LedDisplayValueEventArgs the LedStatus is retargeted according to the mapping dictionary 
        /// passed in at construction
        /// </summary>
        public AssignerFunction MappedLedAssignerFunction => m_mappedFunction;

        /// <summary>
        /// When the adaptee's LedStatus has an entry, the stored LedValueEventArgs is sent in place
        /// of the original. That same instance is sent each time the status occurs. Statuses with
        /// no entry pass through unchanged, so an empty dictionary makes this adaptor transparent.
        /// </summary>
        protected void ControlDisplayValueChanged(LedValueEventArgs ledValueEventArgs)
        {
            if (m_mapping.TryGetValue(ledValueEventArgs.LedStatus, out LedValueEventArgs mappedValue))
            {
                m_mappedFunction.SendToDisplays(mappedValue);
            }
            else
            {
                m_mappedFunction.SendToDisplays(ledValueEventArgs);
            }
        }

        protected class MappedLedValueSwitchControl : AssignerControl
        {
            private readonly MappedLedValueSwitch m_adaptor;

            public MappedLedValueSwitchControl(string name, AssignerRegularity regularity, int regular, int index,
                MappedLedValueSwitch adaptor) : base(name, regularity, regular, index)
            {
                m_adaptor = adaptor;
            }

            /// <summary>
            /// Values of any other type are traced and dropped, and they are never mapped or
            /// forwarded.
            /// </summary>
            public override void Display(ValueEventArgs e)
            {
                LedValueEventArgs ledArgs = e as LedValueEventArgs;
                if (ledArgs == null)
                {
                    s_traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "MappedLedValueSwitch.Control Display() called but ValueEventArgs ({0}) isn't correct type ({1})",
                        e.GetType(), typeof(LedValueEventArgs));
                    return;
                }

                m_adaptor.ControlDisplayValueChanged(ledArgs);
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // Prepare data reaches the mapped function, with legends passed on only in
                // pass-through mode.
                HelperFunctions.PassOnPrepareData(e, m_adaptor.m_mappedFunction, m_adaptor.PassLegendsThrough);
            }
        }

        protected class MappedLedValueSwitchFunction : AssignerFunction
        {
            public const int ShortLegendLength = 4;
            private readonly MappedLedValueSwitch m_adaptor;

            public MappedLedValueSwitchFunction(string functionToCreateName,
                AssignerRegularity functionToCreateRegularity, int functionToCreateRegular, int functionToCreateIndex,
                MappedLedValueSwitch adaptor, string[] legends)
                : base(
                    functionToCreateName, functionToCreateRegularity, functionToCreateRegular, functionToCreateIndex,
                    DisplayAs.DisplayAsSwitch, null)
            {
                m_adaptor = adaptor;
                AddLegends(legends);
            }

            /// <summary>
            /// Input of any type is forwarded to the adaptee without checks or changes, so only
            /// display values are remapped.
            /// </summary>
            protected internal override void Input(ValueEventArgs e)
            {
                s_traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                    "Adaptor sending {0} to underlying function via control", e);
                m_adaptor.m_control.Send(e);
            }
        }
    }
}
