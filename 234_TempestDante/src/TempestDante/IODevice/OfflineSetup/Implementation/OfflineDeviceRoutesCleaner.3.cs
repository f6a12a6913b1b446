/*
 * Clears the network routes of an offline device whenever that device's configuration is deleted.
 * A single shared part receives the configurator's ConfigurationDeleted event. It passes the
 * device's host address to the routes unmaker, and every message the unmaker reports is shown on
 * the status bar as a warning.
 */
namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    using System.ComponentModel.Composition;
    using global::PRIRORA.RoutingEngine;
    using global::PRIRORA.StatusBarLib;
    using global::PRIRORA.TempestDante.IODevice;
    using global::PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
    using global::PRIRORA.UtilsLib;
    using global::PRIRORA.NetworkTypes;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupInitComponent))]

    internal sealed class OfflineDeviceRoutesCleaner: IOfflineSetupInitComponent
    {
        #region Constructors

        /// <summary>
        /// The event subscription is made here, so deletions are handled only once the container
        /// has built this shared instance.
        /// </summary>
        [ImportingConstructor]
        private OfflineDeviceRoutesCleaner(IConfiguresOfflineDevices offlineDevicesConfigurator, LocalClientRoutesUnmaker routesUnmaker)
        {
            this.routesUnmaker = routesUnmaker;       

            offlineDevicesConfigurator.ConfigurationDeleted+= this.OnConfigurationDeleted;
        }

        #endregion

        #region Private Methods

        private void OnConfigurationDeleted(object sender, ConfigurationEventArgs e)
        {
            this.UnmakeRoutesOfDevice(e.Device);
        }

        private void UnmakeRoutesOfDevice(DanteDeviceDriver device)
        {
            // Checked before NetHost is dereferenced on the next line.
            PriroraAssert.Assert(device != null, "device != null");
            // The lambda is the unmaker's message callback; each reported message becomes one
            // status-bar warning.
            this.routesUnmaker.UnmakeAllRoutesWithinDomain((device).NetHost.Address,
                                                            message => StatusBar.SendMessage(new WarningMsgEventArgs(message)));
        }

        private readonly LocalClientRoutesUnmaker routesUnmaker;
        #endregion
    }
}
