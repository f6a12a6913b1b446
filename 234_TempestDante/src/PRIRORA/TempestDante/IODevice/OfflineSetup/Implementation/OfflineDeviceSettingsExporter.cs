#region Using Directives

using System;
using System.ComponentModel.Composition;
using System.Linq;

using TempestDante.IODevice.OfflineSetup.Implementation;

#endregion Using Directives

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// A singleton component which depends on IConfiguresOfflineDevices and will rebroadcast a new set of
    /// OfflineDeviceSettings whenever the collection of configurations changes.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public sealed class OfflineDeviceSettingsExporter
    {
        #region Data

        /// <summary>
        /// Backing component which provides new Offline Device settings.
        /// </summary>
        private readonly IConfiguresOfflineDevices m_optionsResolver;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="OfflineDeviceSettingsExporter"/> class.
        /// To manage the creation and lifecycle of OfflineDeviceSettingsExporter event handlers.
        /// </summary>
        /// <param name="optionsResolver">The component providing the offline device configurations.</param>
        [ImportingConstructor]
        private OfflineDeviceSettingsExporter(IConfiguresOfflineDevices optionsResolver)
        {
            m_optionsResolver = optionsResolver;
            // Subscribing ties this shared exporter to the resolver for the life of the process.
            // There is no unsubscribe path.
            m_optionsResolver.ConfigurationAdded += DeviceConfig_ConfigurationAdded;
            m_optionsResolver.ConfigurationUpdated += DeviceConfig_ConfigurationUpdated;
            m_optionsResolver.ConfigurationDeleted += DeviceConfig_ConfigurationDeleted;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets all of the settings
        /// </summary>
        public OfflineDeviceSettingsCollection Settings
        {
            get
            {
                // A fresh snapshot is built on every read by reading Settings from each
                // configuration. Callers that need a consistent view should hold on to the result.
                return new OfflineDeviceSettingsCollection(m_optionsResolver.AllOfflineDeviceConfigurations.Select(_ => _.Settings));
            }
        }

        #endregion
        #region Events

        /// <summary>
        /// Occurs only when a Settings is manually changed or received; not when settings are simply accessed. <br />
        /// </summary>
        public event EventHandler SettingsChanged;

        /// <summary> Raises the event.
        /// <para></para></summary>
        private void OnSettingsChanged()
        {
            SettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        #region OfflineDeviceConfiguration event handlers

        private void HandleOfflineDeviceConfiguration_SnapshottedSettingsChanged(object sender, EventArgs e)
        {
            OnSettingsChanged();
        }

        /// <summary>
        /// Adds the snapshotted settings changed event for this configuration's device.
        /// </summary>
        /// <param name="device">The device.</param>
        private void AddSnapshottedSettingsChanged(DanteDeviceDriver device)
        {
            device.SnapshottedSettingsChanged += HandleOfflineDeviceConfiguration_SnapshottedSettingsChanged;
        }

        /// <summary>
        /// Removes the snapshotted settings changed event for this configuration's device.
        /// </summary>
        /// <param name="device">The device.</param>
        private void RemoveSnapshottedSettingsChanged(DanteDeviceDriver device)
        {
            device.SnapshottedSettingsChanged -= HandleOfflineDeviceConfiguration_SnapshottedSettingsChanged;
        }

        #endregion

        #region DeviceConfig event handlers

        private void DeviceConfig_ConfigurationAdded(object sender, ConfigurationEventArgs e)
        {
            // The handler is hooked per device, so snapshot changes on that device also raise
            // SettingsChanged, not just adding and removing configurations.
            AddSnapshottedSettingsChanged(e.Device);
            OnSettingsChanged();
        }

        private void DeviceConfig_ConfigurationUpdated(object sender, ConfigurationChangeEventArgs e)
        {
            // Unhooking the old device before hooking the new one keeps at most one subscription
            // per configuration when a configuration is replaced.
            RemoveSnapshottedSettingsChanged(e.OldDevice);
            AddSnapshottedSettingsChanged(e.Device);
            OnSettingsChanged();
        }

        private void DeviceConfig_ConfigurationDeleted(object sender, ConfigurationEventArgs e)
        {
            // Removing the subscription on delete stops a deleted device from raising
            // SettingsChanged later.
            RemoveSnapshottedSettingsChanged(e.Device);
            OnSettingsChanged();
        }

        #endregion

        #endregion
    }
}
