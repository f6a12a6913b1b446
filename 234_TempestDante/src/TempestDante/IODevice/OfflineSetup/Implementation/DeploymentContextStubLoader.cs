/*
 * Turns saved offline device settings into setups: each entry's linked device settings are
 * resolved to a driver by the network list, and that driver is handed to the shared
 * AssemblySiteStubLoader as a new setup. An entry yields null if it has no linked settings, no
 * driver can be resolved, or the driver is already linked to a setup. The collection overload
 * applies entries in order and discards the results.
 */
namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    #region Using Directives

    using System.ComponentModel.Composition;

    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

    #endregion // Using Directives

    [Export(typeof(IAppliesOfflineDevicesSettings))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeploymentContextStubLoader : IAppliesOfflineDevicesSettings
    {
        private readonly NetworkListStubLoader networkList;
        private readonly AssemblySiteStubLoader configurator;

        [ImportingConstructor]
        private DeploymentContextStubLoader(NetworkListStubLoader networkList,
            AssemblySiteStubLoader configurator)
        {
            this.networkList = networkList;
            this.configurator = configurator;
        }

        #region IAppliesOfflineDevicesSettings Members

        public void ApplySettings(OfflineDeviceSettingsCollection settings)
        {
            foreach (OfflineDeviceSettings offlineSettings in settings)
            {
                ApplySettings(offlineSettings);
            }
        }

        public ISpecifiesOfflineDevice ApplySettings(OfflineDeviceSettings offlineDeviceSettings)
        {
            DeviceSettings deviceSettings = offlineDeviceSettings.LinkedDeviceSettings;
            if (deviceSettings == null)
            {
                return null;
            }

            DanteDeviceDriver danteDeviceDriver = networkList.JoinAspect(deviceSettings);
            if (danteDeviceDriver == null)
            {
                return null;
            }

            // AddDanteDevice throws for a driver the host does not contain, which stops the
            // collection overload part-way through.
            return configurator.AddDanteDevice(danteDeviceDriver);
        }

        #endregion
    }
}
