using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UIFramework.Assigner;
using System;

namespace PRIRORA.ViewModel.IO.Device
{
    /// <summary>
    /// ViewModel for changing the settings of an IO device
    /// </summary>
    public sealed class ChangeSettingsViewModel : AssignerControlViewModel
    {
        /// <summary>
        /// Raised for each settings payload the server sends to HandleDisplay.
        /// </summary>
        public event EventHandler<DeviceIOSettingsValueEventArgs> SettingChangedInServer;

        /// <summary>
        /// default constructor
        /// </summary>
        public ChangeSettingsViewModel()
        {

        }

        /// <summary>
        /// return false to disable automatic recheck of views after call to Prepare()
        /// </summary>
        protected bool UsePrepareAndDisplayStateInvalidation
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Always returns true; the result does not report whether the server accepted the change.
        /// </summary>
        public bool RequestChange(DeviceIOSettingsValueEventArgs args)
        {
            // send the requested setting
            ((AssignableControl)EventAssignerControl).Send(args);

            // success
            return true;
        }

        /// <summary>
        /// called when the model needs to be displayed
        /// </summary>
        protected override void HandleDisplay(ValueEventArgs e)
        {
            // Only settings payloads are accepted; any other notification type fails loudly
            // instead of being ignored.
            DeviceIOSettingsValueEventArgs settingsARgs = e as DeviceIOSettingsValueEventArgs;
            if (settingsARgs == null)
            {
                throw new ArgumentException("Unable to process type: " + e.GetType(), "e");
            }
            else
            {
                // update changed setting
                OnSettingChangedInServer(settingsARgs);
            }
        }

        /// <summary>
        /// disposes the object (called when this object is deleted)
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // clear events
                    this.SettingChangedInServer = null;
                }
            }
            finally
            {
                // Runs in finally so the base class still releases its resources even if clearing
                // the event throws.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// triggers SettingChangedInServer event
        /// </summary>
        private void OnSettingChangedInServer(DeviceIOSettingsValueEventArgs args)
        {
            // Copy to a local so a handler unsubscribing on another thread between the null check
            // and the call cannot cause a NullReferenceException.
            EventHandler<DeviceIOSettingsValueEventArgs> sendEvent = SettingChangedInServer;
            if (sendEvent != null)
            {
                sendEvent(this, args);
            }
        }
    }
}
