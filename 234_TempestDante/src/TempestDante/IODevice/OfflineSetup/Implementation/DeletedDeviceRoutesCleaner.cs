/*
 * Removes every route tied to a device whose offline configuration is deleted. The shared part
 * subscribes to the configurator's ConfigurationDeleted event when it is built. Each event passes
 * the device's network host address to the routes unmaker. The unmaker reports each message
 * through a callback, and the callback shows it as a status-bar warning.
 */
using System;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;
using PRIRORA.RoutingEngine;
using System.ComponentModel.Composition;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    [Export( typeof( IOfflineSetupInitComponent ) )]
    [PartCreationPolicy( CreationPolicy.Shared )]
    internal sealed class DeletedDeviceRoutesCleaner : IOfflineSetupInitComponent
    {
        [ImportingConstructor]
        private DeletedDeviceRoutesCleaner( IConfiguresOfflineDevices configurator, 
                                            LocalClientRoutesUnmaker routesUnmaker )
        {
            this.routesUnmaker = routesUnmaker;
            // Because the subscription is made in the constructor, cleanup starts once the
            // container creates this shared part, and deletions raised before then are not seen.
            configurator.ConfigurationDeleted += OnConfigurationDeleted;
        }

        private void OnConfigurationDeleted( object sender, ConfigurationEventArgs e )
        {
            UnmakeAllRoutesOfDevice( e.Device ); 
        }

        private void UnmakeAllRoutesOfDevice( DanteDeviceDriver device )
        {
            PriroraAssert.Assert( device != null, "device != null" );
            // Routes are found by the device's host address, and each message the unmaker sends
            // back becomes a warning shown for the Show duration.
            routesUnmaker.UnmakeAllRoutesWithinDomain( device.NetHost.Address, 
                                                       message => StatusBar.SendMessage( new WarningMsgEventArgs( message,
                                                                                                                  MsgAssignerArgs.StatusMessageDuration.Show,
                                                                                                                  default( Guid ) ) ) );
        }

        private readonly LocalClientRoutesUnmaker routesUnmaker;
    }
}
