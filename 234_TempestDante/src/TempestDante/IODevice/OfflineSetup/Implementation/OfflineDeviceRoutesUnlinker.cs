/*
 * Removes an offline device's routes from the routing engine once its offline configuration is
 * deleted. The importing constructor stores the routes unmaker and subscribes to the
 * configurator's ConfigurationDeleted event. The handler then passes the event's device on to
 * UnlinkFromRoutingEngine, which works out the device's domain address.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    ///   Provides offline <see cref="DanteDeviceDriver"/> services.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupInitComponent))]
    internal sealed class OfflineDeviceRoutesUnlinker : IOfflineSetupInitComponent
    {
        #region Constructors

        [ImportingConstructor]
        private OfflineDeviceRoutesUnlinker(IConfiguresOfflineDevices offlineDevicesConfigurator,
                                            LocalClientRoutesUnmaker routesUnmaker)
        {
            this.routesUnmaker = routesUnmaker;

            // The subscription is made at construction, so unlinking runs for every deletion
            // raised after this part is composed.
            offlineDevicesConfigurator.ConfigurationDeleted += OnConfigurationDeleted;
        }

        #endregion

        #region Methods

        private void OnConfigurationDeleted(object sender, ConfigurationEventArgs e)
        {
            UnlinkFromRoutingEngine(e.Device);
        }

        /// <summary> Unlinks specified device from routing engine. </summary>
        private void UnlinkFromRoutingEngine(DanteDeviceDriver device)
        {
            PriroraAssert.Assert(device != null, "device != null");

            // The cast throws InvalidCastException if NetHost is not a Domain.
            string domainAddress = ((Domain)device.NetHost).Address;

            // Every message string the unmaker reports is shown on the status bar as a warning
            // that stays until it is replaced.
            routesUnmaker.UnmakeAllRoutesWithinDomain(domainAddress, s => StatusBar.SendMessage(
                                                          new WarningMsgEventArgs(s,
                                                              MsgAssignerArgs.StatusMessageDuration.Indefinite)));
        }

        #endregion

        #region Fields

        private readonly LocalClientRoutesUnmaker routesUnmaker;

        #endregion
    }
}
