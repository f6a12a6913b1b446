using System;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using IOCard;
using PRIRORA.IOCard;
using static PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings;

namespace PRIRORA.IOCard {
    /// <summary>
    /// A proxy for external clock selection logic
    /// </summary>
    internal class OptionsInvokerDriveConverter : IDisposable {
        #region NULL defaults

        /// <summary>
        /// Default value to set for onboard clock.
        /// </summary>
        public const ClockSelection ClockSelectionDefault = default;

        /// <summary>
        /// Default value to set onboard clock rate to.
        /// </summary>
        public const Rate RateDefault = default;
        #endregion

        #region MEMBER VALUES
        /// <summary>
        /// Stores last used clock selection in case of connect/disconnect
        /// </summary>
        private ClockSelection selectedClockPairBuffer = ClockSelectionDefault;

        /// <summary>
        /// Stores last used clock rate in case of connect/disconnect
        /// </summary>
        private Rate selectedClockRateBuffer = RateDefault;

        private DeviceParameter<bool> clockSelectionParameter;
        private DeviceParameter<Rate> rateParameter;
        private DeviceParameter<bool> connectedParameter;
        #endregion

        #region Constructor and destructor
        /// <summary>
        /// Creates a new instance with parameters
        /// </summary>
        public OptionsInvokerDriveConverter(DiskManagerDriveConverter output)
        {
            // Only the connected-state parameter is subscribed to. It is kept in a field, so
            // Dispose can detach the handler.
            DeviceParameter<bool> clockSel = output.FindAssistantAndAddCommand;
            connectedParameter = clockSel;
            ClockSelectionParameter = output.ConnectActivityAndAddCommand;
            RateParameter = output.CopyStreamAndAddCommand;

            // Monitor for switching connected / disconnected mode
            clockSel.ValueUpdated += OnConnectedValueUpdated;
        }


        /// <summary>
        /// Gets or sets the clock selection parameter to control
        /// </summary>
        private DeviceParameter<bool> ClockSelectionParameter { get => clockSelectionParameter; set => clockSelectionParameter = value; }

        /// <summary>
        /// Gets or sets the clock rate parameter to control
        /// </summary>
        private DeviceParameter<Rate> RateParameter { get => rateParameter; set => rateParameter = value; }

        #endregion

        #region Functions

        /// <summary>
        /// Method to react to changes on the IsConnected_RCC parameter.
        /// Depending on connected or disconnected status, this methods handles
        /// clock select and clock rate. This method also saves the previous rate / select.
        /// </summary>
        private void OnConnectedValueUpdated(object sender, ParameterValueEventArgs<bool> args)
        {
            UpdateClockControl(args.Value);
        }

        /// <summary>
        /// Handles internal or external onboard clock control.
        /// Adapts the rate (programmed_rate) and the clock selection (provide_clock) parameter values, including their alias parameters.
        /// </summary>
        private void UpdateClockControl(bool isConnected)
        {
            var clockSelection = ClockSelectionParameter;
            var rateSelection = RateParameter;

            // After Dispose both parameters are null, so a late connection update changes nothing.
            if (clockSelection == null || rateSelection == null)
                return;

            if (isConnected)
            {
                // Restore old settings
                clockSelection.IsEnabled = true;
                // Before any disconnect, the saved values are still the defaults, so a first
                // connect requests the defaults.
                clockSelection.RequestSet(selectedClockPairBuffer.ToBool());

                rateSelection.IsEnabled = true;
                rateSelection.RequestSet(selectedClockRateBuffer);
            }
            else
            {
                // Save old settings and set new
                selectedClockPairBuffer = clockSelection.FormattedValue.ToClockSelect();
                // The default is requested before the parameter is disabled.
                clockSelection.RequestSet(ClockSelectionDefault.ToBool());
                clockSelection.IsEnabled = false;

                selectedClockRateBuffer = rateSelection.FormattedValue;
                rateSelection.RequestSet(RateDefault);
                rateSelection.IsEnabled = false;
            }
        }

        #endregion

        ~OptionsInvokerDriveConverter()
        {
            // Passing false skips clearing the references.
            Dispose(false);
        }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (connectedParameter != null)
                {
                    connectedParameter.ValueUpdated -= OnConnectedValueUpdated;
                    connectedParameter = null;
                }
                ClockSelectionParameter = null;
                RateParameter = null;
            }
        }

        #endregion

    }
}
