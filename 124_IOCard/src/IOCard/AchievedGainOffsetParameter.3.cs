using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Parameter;
using Adc = PRIRORA.IOCard.Adc;

namespace PRIRORA.IOCard
{
    /// <summary>
    ///     Class for the Input AchievedGainOffset Parameter - reports status of the input gain.
    /// </summary>
    internal sealed class AchievedGainOffsetParameter : Adc.GainOffsetParameter
    {
        #region Constructors
        /// <summary>
        ///     Initialises a new instance of the <see cref="AchievedGainOffsetParameter" /> class.
        /// </summary>
        /// <param name="host">
        ///     An object that hosts a group of device parameters for an ADC channel.
        /// </param>
        public AchievedGainOffsetParameter(IHostsDeviceParameters host) : base(host)
        {
        }
        #endregion //Constructors

        #region Properties
        /// <summary>
        ///     Gets the Name of the Device Parameter.
        /// </summary>
        public override string Name
        {
            get { return Adc.ParameterId.AchievedGainOffset.ToString(); }
        }
        #endregion //Properties

        #region Methods
        /// <summary>
        ///     Attaches the delegate that handles the ConfirmedValueUpdated event of the supplied device parameter in this
        ///     instance, effectively making it one of the offsetting device parameters.
        /// </summary>
        /// <param name="deviceParameter">The offsetting device parameter in this instance.</param>
        protected override void AttachValueChangedHandler(DeviceParameter<bool> deviceParameter)
        {
            // The achieved offset follows confirmed values only, unlike InputGainOffsetParameter,
            // which follows requested values.
            deviceParameter.ConfirmedValueUpdated += OnConfirmedValueUpdated;
        }

        /// <summary>
        ///     Selects the appropriate value of the OffsettingParameter to use when calculating this Device Parameter.
        /// </summary>
        /// <param name="deviceParameter">The DeviceParameter object that is offsetting this DeviceParameter's value.</param>
        /// <returns>
        ///     Returns a true or false value depending on what the offsetting parameter specifies should be returned as the
        ///     offsetting value.
        /// </returns>
        protected override bool SelectValue(DeviceParameter<bool> deviceParameter)
        {
            // The confirmed value is used, so this reports what the hardware has acknowledged.
            return deviceParameter.ConfirmedFormattedValue;
        }

        /// <summary>
        ///     Handles the ConfirmedValueUpdated Event of the offsetting parameters and refreshes the offset value appropriately.
        /// </summary>
        private void OnConfirmedValueUpdated(object sender, EventArgs e)
        {
            // Any confirmed change recalculates the offset from all the offsetting parameters.
            RefreshFormattedValue();
        }

        /// <summary>
        ///     Returns a value indicating whether the supplied group parameters contains enough information to be characterised as
        ///     an offsetting device parameter for this instance.
        /// </summary>
        /// <param name="offsettingParameters">Dictionary of offsetting parameters.</param>
        /// <returns>true if value is valid for being characterised as an offsetting parameter; otherwise false.</returns>
        protected override bool ValidateOffsetters(Dictionary<DeviceParameter<bool>, double> offsettingParameters)
        {
            // The offset is only calculated once every offsetter has received at least one
            // confirmed value. An empty dictionary passes this check.
            return offsettingParameters.Keys.All(p => p.ReceivedAnyConfirmedValue);
        }
        #endregion
    }
}
