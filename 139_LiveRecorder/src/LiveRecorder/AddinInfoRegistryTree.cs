using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace LiveRecorder
{
    internal delegate void SettingsChangedHandler(LiveRecorderSettings settings);

    internal class LiveRecorderSettingsPage :
        IODevice.DriveOptionsRegistryTree
    {
        /// <summary>
        /// Event to notify LiveRecorderDeviceDriver that the user has changed the settings
        /// </summary>
        private SettingsChangedHandler settingsChanged;

        /// <summary>
        /// Control that is displayed on the settings page
        /// </summary>
        private RehearseMode.PartitionAttributeRegistryTree control;

        /// <summary>
        /// Settings that were deployed to the device driver without
        /// having access to the settings page control which gets
        /// created later.        
        /// </summary>
        private LiveRecorderSettings pendingSettings;

        /// <summary>
        /// Address position of the device driver. This is necessary 
        /// because the control will fail on OnNameChanged 
        /// when the name of the parent tree node is null
        /// </summary>
        private string addressPosition = string.Empty;

        private readonly object syncRoot = new object();

        public LiveRecorderSettingsPage(SettingsChangedHandler handler)
        {
            settingsChanged = handler;
        }

        public void CreateControl(
            IODevice.ResourceFactoryRegistryTree environment, RehearseMode.PartitionHelperRegistryTree ioProvider)
        {
            // A repeat call while a control already exists returns early, so events are not
            // attached twice and defaults are not sent again.
            lock (syncRoot)
            {
                if (control != null)
                {
                    return;
                }

                RehearseMode.PartitionAttributeRegistryTree.IconOptionsRegistryTree _factory =
                    environment.Services.LoadControl<RehearseMode.PartitionAttributeRegistryTree.IconOptionsRegistryTree>();

                control =  _factory.ConnectWindow(ioProvider);
                // Set before anything else, since the control fails when the name is null;
                // addressPosition starts as an empty string.
                control.ResolveDockingPane =  addressPosition;

                // Pending settings are applied before the handlers are attached, so restoring them
                // raises no change notifications.
                ApplyPendingSettings();

                control.containerCollection +=
                    new EventHandler<IntValueEventArgs>(OnRecorderNumberChanged);

                control.categoryEnabled += 
                    new EventHandler<BoolValueEventArgs>(OnRehearseModeChanged);
            }
            // we need to send the default settings to the device driver
            // so that default settings will get set without a settings
            // dialog being shown.
            RaiseSettingsChanged(GetSettings());
        }

        public void DestroyControl()
        {
            lock (syncRoot)
            {
                /// ensure that any cached settings is cleared out now
                /// to avoid any potential mem leaks.
                pendingSettings = null;

                if (control == null)
                {
                    return;
                }

                control.Dispose();
                control = null;
            }
        }

        public void SetAddressPosition(string address)
        {
            // Stored outside the lock so a control created later still receives the latest
            // address.
            addressPosition = address;

            lock (syncRoot)
            {
                if (control != null)
                {
                    control.ResolveDockingPane = addressPosition;
                }
            }
        }

        public LiveRecorderSettings GetSettings()
        {
            lock (syncRoot)
            {
                // Returns null until CreateControl has run, and again after DestroyControl.
                return control == null ? null : new LiveRecorderSettings
                {
                    RecorderNumber = control.LoadWindow,
                    RehearseModeEngaged = control.SortForm,
                };
            }
        }

        public bool ApplySettings(LiveRecorderSettings settings)
        {
            lock (syncRoot)
            {
                // Replaces any earlier pending value; it is kept only while no control exists, and
                // the result tells whether it reached the control.
                pendingSettings = settings;
                return ApplyPendingSettings();
            }
        }

        private bool ApplyPendingSettings()
        {
            if (control == null || pendingSettings == null)
            {
                return false;
            }

            // Null fields are left as they stand on the control, so a partial settings object
            // changes only what it carries.
            if ( pendingSettings.RecorderNumber != null)
            {
                control.LoadWindow = 
                    pendingSettings.RecorderNumber.Value;
            }

            if (pendingSettings.RehearseModeEngaged != null)
            {
                control.SortForm =
                    pendingSettings.RehearseModeEngaged.Value;
            }

            pendingSettings = null;
            return true;
        }

        private void RaiseSettingsChanged(LiveRecorderSettings settings)
        {
            if (settingsChanged != null)
            {
                settingsChanged(settings);
            }
        }

        private void OnRecorderNumberChanged(object sender, IntValueEventArgs e)
        {
            RehearseMode.PartitionAttributeRegistryTree _control = sender as RehearseMode.PartitionAttributeRegistryTree;

            // Only the changed field is set; the other stays null and so is left alone when
            // applied.
            LiveRecorderSettings _settings = new LiveRecorderSettings
            {
                RecorderNumber = _control.LoadWindow
            };

            RaiseSettingsChanged(_settings);
        }

        private void OnRehearseModeChanged(object sender, BoolValueEventArgs e)
        {
            RehearseMode.PartitionAttributeRegistryTree _control = sender as RehearseMode.PartitionAttributeRegistryTree;

            LiveRecorderSettings _settings = new LiveRecorderSettings
            {
                RehearseModeEngaged = _control.SortForm
            };

            RaiseSettingsChanged(_settings);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    DestroyControl();
                    // Cleared after the control is gone so no further changes reach the driver.
                    settingsChanged = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

    }
}
