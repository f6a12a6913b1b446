/*
 * Abstract base implementing IAppliesOfflineDevicesSettings with explicit members. Applying one
 * entry through the interface throws NotSupportedException, and applying a whole collection does
 * nothing.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "This is a stub class: the implementation is meaningless.")]
    internal abstract class TreeNodeHelperToolboxSite : IAppliesOfflineDevicesSettings
    {
        protected TreeNodeHelperToolboxSite()
        {
        }

        #region stubs

        /// <summary>
        /// Reached only through an IAppliesOfflineDevicesSettings reference; every call throws,
        /// whatever settings are passed.
        /// </summary>
        ISpecifiesOfflineDevice IAppliesOfflineDevicesSettings.ApplySettings(OfflineDeviceSettings offlineDeviceSettings)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The collection overload never calls the single-entry one, so it returns without error
        /// and applies nothing.
        /// </summary>
        void IAppliesOfflineDevicesSettings.ApplySettings(OfflineDeviceSettingsCollection settings)
        {
        }
        #endregion

    }
}
