/*
 * When an offline-device configuration is deleted, unmakes all routes within the domain of that
 * configuration's device address and sends any resulting warnings to the status bar as short
 * messages. It is exported as a shared part, and it subscribes to ConfigurationDeleted in its
 * constructor, so cleanup runs for as long as the instance lives.
 */
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;

// ReSharper disable once CheckNamespace
namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// Unmakes any connections for which an offline device has been deleted.
    /// </summary>
    [Export(typeof (IOfflineSetupInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class OfflineDeviceRoutesCleaner : IOfflineSetupInitComponent
    {
        private readonly LocalClientRoutesUnmaker routesUnmaker;

        [ImportingConstructor]
        private OfflineDeviceRoutesCleaner(IConfiguresOfflineDevices configurations, LocalClientRoutesUnmaker routesUnmaker)
        {
            this.routesUnmaker = routesUnmaker;
            // No unsubscribe exists here, so this handler stays attached to the configurations
            // source.
            configurations.ConfigurationDeleted += OnConfigurationDeleted;
        }

        private void OnConfigurationDeleted(object sender, ConfigurationEventArgs e)
        {
            UnmakeRoutes(e.Device);
        }

        private void UnmakeRoutes(DanteDeviceDriver device)
        {
            // The deleted configuration's event arguments must carry a device, since its NetHost
            // address selects which routes are unmade.
            PriroraAssert.Assert(device != null, "device != null");
            routesUnmaker.UnmakeAllRoutesWithinDomain(device.NetHost.Address,
                m => StatusBar.SendMessage(new PRIRORA.NetworkTypes.WarningMsgEventArgs(m,
                    PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Short)));
        }
    }
}
