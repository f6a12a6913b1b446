/*
 * Wraps a two-state device setting that travels as text. It maps true and false to two upper-cased
 * native strings and publishes the setting as a BoolParameter. Text arriving through SetValue is
 * matched against those strings, and only a match is forwarded to RequestSet.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TempestDante.IODevice.Control
{
    [ParameterType(typeof(BoolParameter))]
    public sealed class BoolSerialDeviceParameter :
        SerialDeviceParameter<bool>
    {
        /// <summary>
        /// Both strings are stored upper-cased, and null constructor arguments fall back to "TRUE"
        /// and "FALSE". A device given "On" for true therefore matches "on", "ON" or "On".
        /// </summary>
        readonly string trueNativeValue;
        readonly string falseNativeValue;

        public BoolSerialDeviceParameter(
            ParameterContext context,
            string parameterName,
            string trueValue,
            string falseValue)
            : base(context.Host, parameterName)
        {
            this.Name = context.Name;
                
            this.trueNativeValue = trueValue == null ? "TRUE" : trueValue.ToUpper();
            this.falseNativeValue = falseValue == null ? "FALSE" : falseValue.ToUpper();

            return;
        }
			
        public override void BuildNetParameter()
        {
            this.NetParameter =
                new BoolParameter(
                    base.Name,
                    this);

            return;
        }

        protected override bool SetValue(string paramValue)
        {
            bool formattedValue;

            // Conversion fails for strings other than the true or false string, so only those reach RequestSet.
            if (!ConvertNativeValueToFormattedValue(paramValue, out formattedValue))
                return false;

            return this.RequestSet(formattedValue);
        }

        /// <summary>
        /// Lists both native strings in quotes, for example "ON", "OFF" when the pair passed in was
        /// On and Off.
        /// </summary>
        public override string AcceptedValues
        {
            get
            {
                return
                    "\"" + this.trueNativeValue + "\"" +
                    ", " +
                    "\"" + this.falseNativeValue + "\"";
            }
        }

        protected override bool AreConsideredEqual(bool first, bool second)
        {
            return first == second;
        }

        /// <summary>
        /// Always succeeds: true yields the stored true string and false yields the stored false
        /// string.
        /// </summary>
        public sealed override bool ConvertFormattedValueToNativeValue(bool formattedValue, out string nativeValue)
        {
            nativeValue = formattedValue ? this.trueNativeValue : this.falseNativeValue;

            return true;
        }

        public sealed override bool ConvertNativeValueToFormattedValue(string nativeValue, out bool formattedValue)
        {
            // The true string maps to true and the false string to false; any other string
            // reports failure. A null nativeValue throws here.
            string upperValue = nativeValue.ToUpper();
            // Upper-casing the input makes matching case-insensitive. If both native strings are
            // equal, a matching input always converts to true.
            formattedValue = upperValue.Equals(this.trueNativeValue);

            return formattedValue || upperValue.Equals(this.falseNativeValue);
        }
    }
}
