using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IOCard
{
    /// <summary>
    ///     Represents a read only <see cref="IODevice.Parameter.DeviceParameter" /> reporting the achieved gain.
    /// </summary>
    public class AchievedGainDeviceParameter : GainDeviceParameter
    {
        private readonly string displayName;

        /// <summary>
        ///     Construction
        /// </summary>
        /// <param name="host"><see cref="IODevice.Parameter.IHostsDeviceParameters" /> host.</param>
        /// <param name="name">Display <see cref="IODevice.Parameter.DeviceParameter.Name" />.</param>
        public AchievedGainDeviceParameter(IHostsGainParameters host, string name)
            : base(host)
        {
            displayName = name;
            // The range is fixed at -100 to 100 whatever the input gain allows, so the reported
            // value is bounded here and not by the hardware.
            GainRange = new GainRange
            {
                LowerLimit = () => -100.0,
                UpperLimit = () => 100.0
            };
        }

        /// <summary>
        ///     Gets the device parameter name.
        /// </summary>
        /// <value>
        ///     The name.
        /// </value>
        public override string Name
        {
            get { return displayName; }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether instances can update metering values.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance can update metering values; otherwise, <c>false</c>.
        /// </value>
        protected override bool RequestsBlocked
        {
            get { return true; }
            // Any attempt to unblock requests throws, so writes stay blocked for the whole life of
            // the instance.
            set { throw new System.InvalidOperationException("Achieved gain is read only"); }
        }

        /// <summary>
        ///     Identifies whether the hardware parameter can be set.
        /// </summary>
        public override bool CanSetValueInHost
        {
            // read only
            get { return false; }
        }

        /// <summary>
        ///     Convert formatted DeviceParameter value to native value.
        /// </summary>
        /// <param name="formattedValue">The formatted value.</param>
        /// <param name="nativeValue">The native value.</param>
        /// <returns>
        ///     <c>true</c> if convert function result in a native value which is accepted by device.
        /// </returns>
        public override bool ConvertFormattedValueToNativeValue(double formattedValue, out ushort nativeValue)
        {
            // Conversion borrows the input gain parameter's scale, so achieved and requested gain
            // read the same native words identically.
            IHostsGainParameters host = GainParameterHost;
            if (host != null)
            {
                GainDeviceParameter gain = host.InputGainParameter;
                if (gain != null)
                    return gain.ConvertFormattedValueToNativeValue(formattedValue, out nativeValue);
            }
            // With no host or no input gain there is no scale to use, so zero is returned together
            // with false and callers must check the result.
            nativeValue = 0;
            return false;
        }

        /// <summary>
        ///     Convert native value to formatted DeviceParameter value.
        /// </summary>
        /// <param name="nativeValue">Native value.</param>
        /// <param name="formattedValue">Formatted native value as double.</param>
        /// <returns>
        ///     <c>true</c> if convert function result in a formatted value.
        /// </returns>
        public override bool ConvertNativeValueToFormattedValue(ushort nativeValue, out double formattedValue)
        {
            IHostsGainParameters host = GainParameterHost;
            if (host != null)
            {
                GainDeviceParameter gain = host.InputGainParameter;
                if (gain != null)
                    return gain.ConvertNativeValueToFormattedValue(nativeValue, out formattedValue);
            }
            // This mirrors the formatted-to-native path, giving zero and false when no input gain
            // is available.
            formattedValue = 0L;
            return false;
        }
    }
}
