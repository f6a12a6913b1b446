using System;
using PRIRORA.IODevice.Parameter;
using Adc = PRIRORA.IOCard.Adc;

namespace PRIRORA.IOCard
{
    /// <summary>
    ///     Class for the Input GainOffset Parameter - offsets the input gain.
    /// </summary>
    internal sealed class InputGainOffsetParameter : Adc.GainOffsetParameter
    {
        #region Constructors
        /// <summary>
        ///     Initialises a new instance of the <see cref="InputGainOffsetParameter" /> class.
        /// </summary>
        /// <param name="host">
        ///     An object that hosts a group of device parameters for an ADC channel.
        /// </param>
        public InputGainOffsetParameter(IHostsDeviceParameters host) : base(host)
        {
        }
        #endregion //Constructors

        #region Properties
        /// <summary>
        ///     Gets the Name of the Device Parameter.
        /// </summary>
        public override string Name
        {
            get { return Adc.ParameterId.GainOffset.ToString(); }
        }
        #endregion //Properties

        #region Methods
        /// <summary>
        ///     Attaches the delegate that handles the ValueUpdated event of the supplied device parameter in this instance,
        ///     effectively making it one of the offsetting device parameters.
        /// </summary>
        /// <param name="deviceParameter">The offsetting device parameter in this instance.</param>
        protected override void AttachValueChangedHandler(DeviceParameter<bool> deviceParameter)
        {
            // This reacts to every value update, including requests the hardware has not yet
            // confirmed.
            deviceParameter.ValueUpdated += OnValueUpdated;
        }

        /// <summary>
        ///     Selects the appropriate value of the OffsettingParameter to use when calculating this Device Parameter.
        /// </summary>
        /// <param name="deviceParameter">The DeviceParameter object that is offsetting this DeviceParameter's value.</param>
        /// <returns>The current formatted value of the offsetting parameter.</returns>
        protected override bool SelectValue(DeviceParameter<bool> deviceParameter)
        {
            // The requested value is used, so the offset follows the setting before the hardware
            // confirms it.
            return deviceParameter.FormattedValue;
        }

        /// <summary>
        ///     Handles the ValueUpdated Event of the offsetting parameters and refreshes the offset value appropriately.
        /// </summary>
        private void OnValueUpdated(object sender, EventArgs e)
        {
            // Each update recalculates the offset from all the offsetting parameters.
            RefreshFormattedValue();
        }
        #endregion
    }
}
