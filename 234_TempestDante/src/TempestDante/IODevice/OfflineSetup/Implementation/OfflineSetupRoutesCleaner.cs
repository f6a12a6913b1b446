namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    using System.ComponentModel.Composition;
    using global::PRIRORA.IODevice;
    using global::PRIRORA.SolraLor.Domains;
    using global::PRIRORA.RoutingEngine;
    using global::PRIRORA.TempestDante.IODevice;
    using global::PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

    /// <summary>
    /// Provides handling of events from the underlying offline setup.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupInitComponent))]
    internal sealed class OfflineSetupRoutesCleaner : IOfflineSetupInitComponent
    {
        /// <summary>
        /// Facilitates routing on offline devices.
        /// </summary>
        private readonly LocalClientRoutesUnmaker routesUnmaker;

        /// <summary>
        /// Initializes a new instance of this type.
        /// </summary>
        /// <param name="configurator">
        /// A configurator of offline device types.
        /// </param>
        /// <param name="routesUnmaker">
        /// A router of offline devices.
        /// </param>
        [ImportingConstructor]
        private OfflineSetupRoutesCleaner(IConfiguresOfflineDevices configurator, LocalClientRoutesUnmaker routesUnmaker)
        {
            // Store in the routing instance in the container.
            this.routesUnmaker = routesUnmaker;

            // HOOK: for configuration deleted events to clear routes.
            configurator.ConfigurationDeleted += this.OnConfigurationDeleted;
        }

        /// <summary>
        /// Handles the ConfigurationDeleted for the <see cref="OfflineSetupRoutesCleaner"/> type.
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The dante driver just now deleted.
        /// </param>
        private void OnConfigurationDeleted(object sender, ConfigurationEventArgs e)
        {
            // Routes are cleared as soon as the configuration is deleted, so no stale routing to
            // the removed device stays behind.
            this.ClearRoutes(e.Device);
        }

        /// <summary>
        /// Clears routes within the desired domain.
        /// </summary>
        /// <param name="driver">
        /// The Dante driver instance, has the domain.
        /// </param>
        private void ClearRoutes(DanteDeviceDriver driver)
        {
            // The driver is cast to its base to reach the net host, which must be a domain; every
            // route in that domain's address is removed, not only routes touching this device.
            this.routesUnmaker.UnmakeAllRoutesWithinDomain(((Domain)((DeviceDriverBase)driver).NetHost).Address);
        }
    }
}
