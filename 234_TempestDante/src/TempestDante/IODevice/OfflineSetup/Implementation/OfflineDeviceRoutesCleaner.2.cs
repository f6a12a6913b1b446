/*
 * Registers a listener that clears routes when an offline device's configuration is deleted. As a
 * shared MEF part it is created once per container, and its constructor subscribes to the
 * configurer's ConfigurationDeleted event. The handler takes the deleted device, asserts it is not
 * null, and asks the routes unmaker to unmake all routes within that device's domain. Any message
 * the unmaker reports is shown as a long-lived status bar warning.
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
    // ReSharper disable once UnusedType.Global
    // ReSharper disable once ClassNeverInstantiated.Global
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupInitComponent))]
    internal sealed class OfflineDeviceRoutesCleaner : IOfflineSetupInitComponent
    {
        private readonly LocalClientRoutesUnmaker routesUnmaker;

        // ReSharper disable once UnusedMember.Local
        [ImportingConstructor]
        private OfflineDeviceRoutesCleaner(IConfiguresOfflineDevices configurer,
            LocalClientRoutesUnmaker routesUnmaker)
        {
            this.routesUnmaker = routesUnmaker;
            // The handler is attached only when MEF constructs this part, so deletions raised
            // before construction are not seen.
            configurer.ConfigurationDeleted += OnConfigurationDeleted;
        }

        private void OnConfigurationDeleted(object sender, ConfigurationEventArgs e) =>
            UnmakeRoutesOfDevice(e.Device);

        private void UnmakeRoutesOfDevice(DanteDeviceDriver device)
        {
            PriroraAssert.Assert(device != null, "device != null");
            // The cast throws InvalidCastException if the device's NetHost is not a Domain.
            routesUnmaker.UnmakeAllRoutesWithinDomain(((Domain)device.NetHost).Address,
                message => StatusBar.SendMessage(new WarningMsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Long, default)));
        }
    }
}
