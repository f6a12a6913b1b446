namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    using System;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

    /// <summary>
    ///   Provides default implementations for some class members that are only of interest
    ///   to the out-of-the-box Dante Domain Manager and are not overridable by plugins.
    /// </summary>
    internal abstract class OfflineDeviceSettingsApplierDefaults : IAppliesOfflineDevicesSettings
    {
        protected OfflineDeviceSettingsApplierDefaults ()
        {
        }

        #region IAppliesOfflineDevicesSettings interface implementation

        /// <summary>
        /// Applying a single settings object throws by default, while applying a collection is
        /// silently ignored.
        /// </summary>
        ISpecifiesOfflineDevice IAppliesOfflineDevicesSettings.ApplySettings (OfflineDeviceSettings active)
        {
            throw new NotSupportedException ();
        }

        /// <summary>
        /// An empty body means a bulk apply does nothing in plugin setups.
        /// </summary>
        void IAppliesOfflineDevicesSettings.ApplySettings (OfflineDeviceSettingsCollection active)
        {
        }

        #endregion
    }
}
