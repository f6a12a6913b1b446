/*
 * Carries a value of one enum type in both directions between the control surface and the DAW.
 * Surface input arrives as EnumValueEventArgs and goes to the DAW as EnumDawControlValue, and DAW
 * input returns the same way to the displays. The optional list of valid entries reaches the
 * surface through the prepare data. The optional default is what the displays show before any DAW
 * value arrives.
 */
namespace PRIRORA.DawControl.Assigner.DawAssignerFunctions
{
    /// <summary>
    /// Passes a TEnum value both ways; TEnum is limited to enums.
    /// </summary>
    public class EnumDawAssignerFunction<TEnum> : DawAssignerFunction
        where TEnum : struct, System.Enum
    {
        public EnumDawAssignerFunction(PRIRORA.NetworkTypes.FunctionId functionId, string[] legends, 
            DawControlMessage dawControlMessage, bool sendsToDaw, bool receivesFromDaw,
            TEnum[] validEnumEntries = null, System.Nullable<TEnum> defaultValue = default, 
            System.Nullable<OutgoingMessagePortBehaviour> outgoingMessagePortBehaviour = default, 
            System.Nullable<IncomingMessagePortBehaviour> incomingMessagePortBehaviour = default)
            : base(functionId, legends, PRIRORA.NetworkTypes.DisplayAs.DisplayAsDawEncoder, dawControlMessage, sendsToDaw, receivesFromDaw, outgoingMessagePortBehaviour, incomingMessagePortBehaviour)
        {
            m_validEnumEntries = validEnumEntries;
            // Without a default, m_defaultValue keeps default(TEnum), the value whose number is
            // zero, whether or not the enum declares such a member.
            if (defaultValue.HasValue)
            {
                m_defaultValue = defaultValue.Value;
            }
        }

        protected override PRIRORA.NetworkTypes.ValueEventArgs GetDefaultValue()
        {
            return PRIRORA.NetworkTypes.EnumValueEventArgs<TEnum>.GetEnumValueEventArgs(m_defaultValue);
        }

        protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            PRIRORA.NetworkTypes.EnumValueEventArgs<TEnum> enumValueEventArgs = e as PRIRORA.NetworkTypes.EnumValueEventArgs<TEnum>;
            
            // Input of any other type is dropped silently, whereas DAW input of the wrong type is
            // traced.
            if (enumValueEventArgs != null)
            {
                SendToDaw(new EnumDawControlValue<TEnum>(enumValueEventArgs.EnumValue));
            }
        }

        protected override void ProcessDawInput(DawControlMessage dawControlMessage, DawControlValue valueToProcess)
        {
            EnumDawControlValue<TEnum> enumDawControlValue = valueToProcess as EnumDawControlValue<TEnum>;

            if (enumDawControlValue != null)
            {
                SendToDisplays(PRIRORA.NetworkTypes.EnumValueEventArgs<TEnum>.GetEnumValueEventArgs(enumDawControlValue.Value));
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "EnumDawAssignerFunction {0} received DAW input {1} for message {2}", 
                    Id, valueToProcess, dawControlMessage);
            }
            else
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, 
                    "EnumDawAssignerFunction.ProcessDawInput received input of unsupported type {0}.", 
                    valueToProcess.GetType());
            }
        }

        /// <summary>
        /// Reuses prepare data that is already of the enum type, or installs a new instance. It
        /// then sets the valid entries before the base CollatePrepareData runs. A null list is
        /// passed on as null.
        /// </summary>
        protected override void CollatePrepareData()
        {
            PRIRORA.NetworkTypes.EnumPrepareEventArgs<TEnum> enumPrepareData = PrepareData as PRIRORA.NetworkTypes.EnumPrepareEventArgs<TEnum>;

            if (enumPrepareData == null)
            {
                enumPrepareData = new PRIRORA.NetworkTypes.EnumPrepareEventArgs<TEnum>();
                PrepareData = enumPrepareData;
            }

            enumPrepareData.ValidEnumEntries = m_validEnumEntries;

            base.CollatePrepareData();
        }


        /// <summary>
        /// Null when the constructor was given no list of entries.
        /// </summary>
        private readonly TEnum[] m_validEnumEntries;
        private readonly TEnum m_defaultValue;
    }
}
