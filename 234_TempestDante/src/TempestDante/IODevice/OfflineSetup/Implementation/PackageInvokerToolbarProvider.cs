/*
 * Removes every route within a device's domain whenever an offline device configuration is
 * deleted. The constructor subscribes to ConfigurationDeleted, and the handler passes the event's
 * device to UpdateToolbar. UpdateToolbar asserts the device is present, then hands its network
 * host address to the unmaker. Any messages produced are shown on the status bar as temporary
 * warnings.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System.ComponentModel.Composition;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    [Export(typeof (IOfflineSetupInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PackageInvokerToolbarProvider : IOfflineSetupInitComponent
    {
        private readonly LocalClientRoutesUnmaker _unmaker;

        [ImportingConstructor]
        private PackageInvokerToolbarProvider(IConfiguresOfflineDevices deviceManagement,
                                              LocalClientRoutesUnmaker unmaker)
        {
            _unmaker = unmaker;
            // Subscribing in the constructor means that building this part is enough to activate
            // it. Because the part is Shared, a container subscribes a single instance.
            deviceManagement.ConfigurationDeleted += OnDeviceConfigurationDeleted;
        }

        private void OnDeviceConfigurationDeleted(object sender, ConfigurationEventArgs e)
        {
            UpdateToolbar(e.Device);
        }

        private void UpdateToolbar(DanteDeviceDriver device)
        {
            PriroraAssert.Assert(device != null, "device != null");

            // The callback gives the unmaker a way to report device messages without knowing about
            // the status bar.
            _unmaker.UnmakeAllRoutesWithinDomain(device.NetHost.Address,
                deviceMessage =>
                    StatusBar.SendMessage(new WarningMsgEventArgs(deviceMessage,
                        MsgAssignerArgs.StatusMessageDuration.Temporary)));
        }
    }
}
