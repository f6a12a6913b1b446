using System;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.Parameter
{
    /// <summary>Enumeration valued IODev parameter.  Each enumerated value
    /// occupies two bits in host memory.
    /// The use of the TryParse method is free from any side-effects.
    /// It does not cause any clashes with the use of TEnum.TryParse(),
    /// nor does the presence of a TryParse method in a class
    /// derived from this one inuence the behaviour of later TEnum.TryParse
    /// instances.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    public sealed class TwoBitsDeviceParameter<TEnum> : BitFieldDeviceParameter<TEnum>
                                                     where TEnum : struct
    {
        /// <summary>Productive constructor. Associates
        /// with specified board and reason in that
        /// board.
        /// </summary>
        /// <param name="bitField">associated bitfield</param>
        /// <param name="indexInHost">index within host of reason</param>
        /// <param name="name">name for this reason</param>
        /// <param name="defaultValue">default value for this reason</param>
        public TwoBitsDeviceParameter(IParameterBitField bitField,
                                   ushort indexInHost,
                                   string name,
                                   TEnum defaultValue)
        : base(bitField, indexInHost, name)
        {
            InitialiseFormattedValue(defaultValue);
        }
        #region BitFieldDeviceParameter overrides

        /// <summary>Test whether the two values are consided equal. We need this
        /// because the bitfield parameter limits the bits to those contained and
        /// it is possible that one call to SetValue, having FormattedValue, no
        /// longer has the sam FormattedValue.
        /// </summary>
        protected override bool AreConsideredEqual(TEnum first, TEnum second)
        {
            // Uses boxed Equals on the enum. Two values are equal only when they have the same
            // enum type and the same underlying value.
            return first.Equals(second);
        }

        /// <summary>Convert the value from the format the C# user sees to the
        /// coded format to be written to host memory
        /// </summary>
        /// <param name="formattedValue">value in C# world</param>
        /// <param name="nativeValue">value in host memory</param>
        public override bool ConvertFormattedValueToNativeValue(TEnum formattedValue, out ushort nativeValue)
        {
            // C# assigns successive integer values starting from zero.
            // Our hardware represents one of four states using two bits.
            // This means that nativeValue = int(formattedValue)
            object value = Convert.ChangeType(formattedValue,TypeCode.UInt16);
            // The unbox works because Convert.ChangeType to UInt16 returns a boxed ushort. An enum
            // value outside 0..65535 throws OverflowException, and it does not return false.
            nativeValue = (ushort)value;
            return true;
        }

        /// <summary>Convert the value from a native format to the format as seen by
        /// the C# user.
        /// </summary>
        /// <param name="nativeValue">value from host memory </param>
        /// <param name="formattedValue">value in C# world</param>
        /// <returns>always true</returns>
        public override bool ConvertNativeValueToFormattedValue(ushort nativeValue, out TEnum formattedValue)
        {
            // Enum.ToObject accepts any number, so a native value with no named member still
            // becomes a TEnum. The method returns true even then.
            formattedValue = (TEnum)Enum.ToObject(typeof(TEnum), nativeValue);
            return true;
        }

        /// <summary>
        /// Same write sequence as the one-bit parameter. Missing bitfield, failed conversion and
        /// failed write each return false, and only the failed write is traced.
        /// </summary>
        protected override bool SetValueInHost(TEnum formattedValue)
        {
            var bitField = BitField;
            if (bitField == null)
            {
                return false;
            }
            if (!ConvertFormattedValueToNativeValue(formattedValue, out ushort nativeValue))
            {
                return false;
            }
            if (!bitField.SetParameterValue(IndexInHost, nativeValue))
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                "{0} SetValueInHost({1}): host word failed to write to bitfield", this,
                formattedValue);
                return false;
            }
            return true;
        }

        public override void BuildNetParameter()
        {
            NetParameter = new EnumParameter<TEnum>(Name, this);
        }
        #endregion

        /// <summary>
        /// Enum.TryParse here is case-sensitive. It also accepts numeric strings, such as "3", even
        /// when no member has that value.
        /// </summary>
        protected internal override bool SetValue(string paramValue)
        {
            if (!Enum.TryParse(paramValue, out TEnum tParsedValue))
            {
                return false;
            }

            return RequestSet(tParsedValue);
        }

        /// <value>Return the list of accept values that may used by
        /// <see cref="IParameter.SetValue"/>
        /// This string can be on multiple lines
        /// </value>
        public override string AcceptedValues =>
            Enum.GetNames(typeof(TEnum)).AsString(false, true, " ");
    }
}
