/*
 * An integer parameter carried over a serial connection as its decimal text: strings from the
 * device are parsed into an int, and set values are turned back into text with ToString before the
 * base class sends them.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.TempestDante.IODevice.Control
{
    [ParameterType(typeof(IntParameter))]
    public sealed class IntSerialDeviceParameter : SerialDeviceParameter<int>
    {
        public IntSerialDeviceParameter(ParameterContext context, string parameterName) : base(context.Host, parameterName)
        {
            Name = context.Name;
        }

        public override void BuildNetParameter()
        {
            NetParameter = new IntParameter(Name, this);
        }

        #region Overrides of DeviceParameter

        /// <summary>
        /// A string such as "12" parses to 12 and is requested; text that int.TryParse rejects,
        /// such as "12.5", returns false and, through the short-circuit, no set is requested.
        /// </summary>
        protected override bool SetValue(string paramValue)
        {
            int parsedValue;
            return ConvertNativeValueToFormattedValue(paramValue, out parsedValue) && RequestSet(parsedValue);
        }

        public override string AcceptedValues => "integer";

        #endregion

        #region Overrides of DeviceParameter

        protected override bool AreConsideredEqual(int first, int second)
        {
            return first == second;
        }

        public override bool ConvertFormattedValueToNativeValue(int formattedValue, out string nativeValue)
        {
            nativeValue = formattedValue.ToString();
            return true;
        }

        public override bool ConvertNativeValueToFormattedValue(string nativeValue, out int formattedValue)
        {
            return int.TryParse(nativeValue, out formattedValue);
        }

        #endregion
    }
}
