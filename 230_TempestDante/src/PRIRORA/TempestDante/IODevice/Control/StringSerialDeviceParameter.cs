/*
 * A serial string parameter, addressed on its host by parameterName and published as a
 * StringParameter. Values pass through unchanged between native and formatted form. Equality uses
 * ordinal, case-sensitive string comparison. SetValue converts the value before requesting it;
 * since the conversion cannot fail, RequestSet alone decides whether the set is accepted.
 */
using System;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.IODevice.Control;

namespace PRIRORA.TempestDante.IODevice.Control
{
    [ParameterType(typeof(StringParameter))]
    public sealed class StringSerialDeviceParameter
        : SerialDeviceParameter<string>
    {
        #region Constructors

        public StringSerialDeviceParameter(ParameterContext context, string parameterName)
            : base(context.Host, parameterName)
        {
            // Name comes from the context, while parameterName goes to the serial base.
            Name = context.Name;
        }

        #endregion

        public override void BuildNetParameter()
        {
            NetParameter = new StringParameter(Name, this);
        }

        protected override bool SetValue(string paramValue)
        {
            string formattedValue;
            // The conversion always returns true, so the result is the result of RequestSet.
            return ConvertNativeValueToFormattedValue(paramValue, out formattedValue) && RequestSet(formattedValue);
        }

        public override string AcceptedValues
        {
            get
            {
                return string.Empty;
            }
        }

        protected override bool AreConsideredEqual(string first, string second)
        {
            return string.Equals(first, second);
        }

        public override bool ConvertFormattedValueToNativeValue(string formattedValue,
            out string nativeValue)
        {
            nativeValue = formattedValue;
            return true;
        }

        public override bool ConvertNativeValueToFormattedValue(string nativeValue,
            out string formattedValue)
        {
            formattedValue = nativeValue;
            return true;
        }
    }
}
