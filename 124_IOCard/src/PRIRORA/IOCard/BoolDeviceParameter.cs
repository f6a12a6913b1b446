using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IOCard
{
    public abstract class BoolDeviceParameter : DeviceParameter<bool>
    {
        protected BoolDeviceParameter(IHostsDeviceParameters host)
            : base(host)
        {
        }

        /// <summary>
        ///     Convert native value to formatted DeviceParameter value.
        /// </summary>
        /// <param name="nativeValue">Native value.</param>
        /// <param name="formattedValue">Formatted native value as bool.</param>
        /// <returns>
        ///     <c>true</c> if convert function result in a formatted value.
        /// </returns>
        public override bool ConvertNativeValueToFormattedValue(ushort nativeValue, out bool formattedValue)
        {
            // Any nonzero native word counts as true. For example, 2 and 1 both read as true.
            formattedValue = nativeValue != 0;
            return true;
        }

        /// <summary>
        ///     Convert formatted DeviceParameter value to native value.
        /// </summary>
        /// <param name="formattedValue">The formatted value.</param>
        /// <param name="nativeValue">The native value.</param>
        /// <returns>
        ///     <c>true</c> if convert function result in a native value which is accepted by device.
        /// </returns>
        public override bool ConvertFormattedValueToNativeValue(bool formattedValue, out ushort nativeValue)
        {
            // True is always written as 1, so a value of 2 read from the device would be written
            // back as 1.
            nativeValue = (ushort) (formattedValue ? 1 : 0);
            return true;
        }

        /// <summary>
        ///     By default performs a value comparison. Derived types may override this behaviour to specify a different comparison
        ///     (e.g reference).
        /// </summary>
        /// <param name="first">The first.</param>
        /// <param name="second">The second.</param>
        /// <returns><c>true</c> if both values are equal.</returns>
        protected sealed override bool AreConsideredEqual(bool first, bool second)
        {
            return first == second;
        }


        /// <summary>
        ///     Performs a meaningful parse related synchronously to this instance's value.
        /// </summary>
        /// <param name="paramValue">Parameter value.</param>
        /// <returns>True when the parameter is parsed successfully.</returns>
        protected sealed override bool SetValue(string paramValue)
        {
            bool result;
            // A value that fails to parse returns false and sends no request. Accepted values are
            // parsed by bool.TryParse, which ignores case.
            return bool.TryParse(paramValue, out result) && RequestSet(result);
        }


        public sealed override string AcceptedValues
        {
            get { return BoolValueHelper.StaticAcceptedValues; }
        }
    }
}
