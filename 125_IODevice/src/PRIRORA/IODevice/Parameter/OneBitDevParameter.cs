using System.Diagnostics.CodeAnalysis;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IODevice.Parameter
{

    /// <summary>Boolean valued IODev parameter held in a single bit of host memory.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    public sealed class OneBitDeviceParameter : OneBitDeviceParameterBase
    {
        /// <summary>
        /// Starts the parameter at its default formatted value; nothing is written to the host
        /// bitfield here.
        /// </summary>
        public OneBitDeviceParameter(IParameterBitField bitField,
                                  ushort indexInHost,
                                  string name,
                                  bool defaultValue)
        : base(bitField, indexInHost, name)
        {
            InitialiseFormattedValue(defaultValue);
        }

        /// <summary>
        /// Writes the value to the host bitfield. It returns false and leaves memory untouched when
        /// there is no bitfield or the conversion fails. A failed write is traced as an error and
        /// also returns false.
        /// </summary>
        protected override bool SetValueInHost(bool formattedValue)
        {
            // Reads BitField once into a local, so the null check and the write use the same
            // instance.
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

        /// <summary>
        /// Parses the text with bool.TryParse, which ignores case and accepts only "True" or
        /// "False", with surrounding whitespace allowed. Text that does not parse returns false
        /// without requesting a change.
        /// </summary>
        protected internal override bool SetValue(string paramValue)
        {
            if (!bool.TryParse(paramValue, out bool tParsedValue))
            {
                return false;
            }

            return RequestSet(tParsedValue);
        }
    }

    /// <summary>
    /// Common base for single-bit boolean parameters. It maps false to 0 and true to 1, and any
    /// nonzero native value reads back as true.
    /// </summary>
    public abstract class OneBitDeviceParameterBase : BitFieldDeviceParameter<bool>
    {
        /// <summary>Initialise instance. Associate
        /// with specified board and word (reason) in that
        /// board.
        /// </summary>
        /// <param name="bitField">bit field that hosts this parameter</param>
        /// <param name="indexInHost">index of this parameter in host</param>
        /// <param name="name">name for this parameter</param>
        internal OneBitDeviceParameterBase(IParameterBitField bitField,
                                        ushort indexInHost,
                                        string name)
        : base(bitField, indexInHost, name)
        {
        }

        /// <summary>Test whether the two values are consided equal. We need this
        /// because the bitfield parameter limits the bits to those contained and
        /// it is possible that one call to SetValue, having FormattedValue, no
        /// longer has the sam FormattedValue.
        /// </summary>
        protected override bool AreConsideredEqual(bool first, bool second)
        {
            return first == second;
        }

        /// <summary>Convert the value from a native format to the format as seen by
        /// the C# user.
        /// </summary>
        /// <param name="nativeValue">value from host memory </param>
        /// <param name="formattedValue">value in C# world</param>
        /// <returns>always true</returns>
        public override bool ConvertNativeValueToFormattedValue(ushort nativeValue, out bool formattedValue)
        {
            // Any nonzero native value counts as true. For example, 2 and 1 both read back as
            // true.
            formattedValue = nativeValue != 0;
            return true;
        }

        public override void BuildNetParameter()
        {
            // Exposes this parameter on the network as a BoolParameter under the same name.
            NetParameter = new BoolParameter(Name, this);
        }

        /// <value>Return the list of accept values that may used by
        /// <see cref="IParameter.SetValue"/>
        /// This string can be on multiple lines
        /// </value>
        public override string AcceptedValues => BoolValueHelper.StaticAcceptedValues;

        /// <summary>Convert the value from the format the C# user sees to the
        /// coded format to be written to host memory
        /// </summary>
        /// <param name="formattedValue">value in C# world</param>
        /// <param name="nativeValue">value in host memory</param>
        public override bool ConvertFormattedValueToNativeValue(bool formattedValue, out ushort nativeValue)
        {
            // Writes only 0 or 1, so a round trip always gives back the same bool.
            nativeValue = (ushort) (formattedValue ? 1 : 0);
            return true;
        }

    }

    /// <summary>
    /// A one-bit parameter that can be read but never set. Every write path returns false.
    /// </summary>
    public sealed class ReadOnlyOneBitDeviceParameter : OneBitDeviceParameterBase
    {
        #region Construction and initialisation

        /// <summary>Initialise instance. Associate
        /// with specified board and reason in that
        /// board.
        /// </summary>
        /// <param name="bitField">associated bitfield</param>
        /// <param name="indexInHost">index within host of reason</param>
        /// <param name="name">name for this reason</param>
        public ReadOnlyOneBitDeviceParameter(IParameterBitField bitField,
                                       ushort indexInHost,
                                       string name)
        : base(bitField, indexInHost, name)
        {
        }

        #endregion

        #region IsReadOnly interface

        /// <summary>Returns
        /// <see langword="true" /> if "Set" will have no effect (i.e. calls to
        /// RequestSet, SetSilently fail),
        /// <see langword="false" /> if value can be changed.
        /// </summary>
        public override bool IsReadOnly => true;

        #endregion

        #region ISetsValue interface

        /// <summary>Always fails, as this parameter cannot be written to the host.
        /// </summary>
        protected override bool SetValueInHost(bool formattedValue)
        {
            return false;
        }

        /// <summary>Always fails, as this parameter is read-only.</summary>
        protected internal override bool SetValue(string paramValue)
        {
            return false;
        }

        #endregion

    }
}
