using System;

using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.Blacklight
{
    /// <summary> A primary blacklight port error state monitor. </summary>
    public class PrimaryBlacklightPortErrorStateMonitor : BlacklightPortErrorStateMonitor
    {

        #region Instance variables.

        /// <summary> The device error state. </summary>
        private bool deviceErrorState;

        #endregion

        #region Constructor.

        /// <summary>   Initializes a new instance of the <see cref="PrimaryBlacklightPortErrorStateMonitor"/>
        ///             class. </summary>
        ///
        /// <param name="primaryBlacklightPortDriver">  The primary blacklight port driver. </param>
        public PrimaryBlacklightPortErrorStateMonitor(PrimaryBlacklightPortDriver primaryBlacklightPortDriver) : base(primaryBlacklightPortDriver)
        {
        }

        #endregion

        #region Properties.

        /// <summary>   Gets a value indicating whether the device error state is true. </summary>
        ///
        /// <value> True if the device error state is true, false if not. </value>
        public bool DeviceErrorState
        {
            get
            {
                return deviceErrorState;
            }
            private set
            {
                // Assigning the same value again is ignored, so DeviceErrorStateChanged fires only
                // when the state really flips.
                if (deviceErrorState == value) return;
                deviceErrorState = value;
                OnDeviceErrorStateChanged();
            }
        }

        #endregion

        /// <summary>   Updates the device error state. </summary>
        public void UpdateDeviceErrorState()
        {
            // Public entry point that re-reads the driver's configured and detected device types
            // and updates the error state from them.
            RefreshDeviceErrorState();
        }

        /// <summary>   Updates the device error state. </summary>
        private void RefreshDeviceErrorState()
        {
            var primaryBlacklightPortDriver = BlacklightPortDriver as PrimaryBlacklightPortDriver;
            // If the base monitor holds some other kind of driver, the check is skipped and the
            // previous state is kept.
            if(primaryBlacklightPortDriver == null) return;

            // An unset configured type falls back to the enum's default value, so an unconfigured
            // port is compared against that default rather than skipped.
            var configuredDeviceType = primaryBlacklightPortDriver.ConfiguredDeviceType.GetValueOrDefault();

            // Any mismatch between the detected and configured type counts as an error. Only an
            // exact match clears it.
            if(primaryBlacklightPortDriver.DetectedDeviceType == configuredDeviceType)
            {
                DeviceErrorState = false;
                return;
            }

            DeviceErrorState = true;
        }

        #region Events.

        /// <summary>   Event queue for all listeners interested in DeviceErrorStateChanged events. </summary>
        public event EventHandler DeviceErrorStateChanged;

        /// <summary>   Executes the device error state changed action. </summary>
        protected virtual void OnDeviceErrorStateChanged()
        {
            // Copying the delegate to a local first means a listener unsubscribing between the
            // null check and Invoke cannot cause a null dereference.
            EventHandler handler = DeviceErrorStateChanged;
            if(handler != null) handler.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
