/*
 * Removes routes when an offline device configuration is deleted. The constructor subscribes to
 * the ConfigurationDeleted event of the imported IConfiguresOfflineDevices. The handler passes the
 * deleted device's host address to LocalClientRoutesUnmaker, which unmakes all routes within that
 * domain. Each message the unmaker reports is shown on the status bar as a long-duration warning.
 */
namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.RoutingEngine;
    using PRIRORA.StatusBarLib;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
    using PRIRORA.UtilsLib;
    using System.ComponentModel.Composition;

    [Export(typeof(IOfflineSetupInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class IconSettingsBookmarkConverter : IOfflineSetupInitComponent
    {
        readonly LocalClientRoutesUnmaker valuesPosition;

        [ImportingConstructor]
        IconSettingsBookmarkConverter(IConfiguresOfflineDevices parentUri, LocalClientRoutesUnmaker cancelAvailable) {
            valuesPosition = cancelAvailable;
            parentUri.ConfigurationDeleted += CloseActivator;
        }

        void CloseActivator(object parentUri, ConfigurationEventArgs cancelAvailable) {
            CheckWindow(cancelAvailable.Device);
        }

        void CheckWindow(DanteDeviceDriver parentUri)
        {
            // The device must not be null, because its NetHost address is read next.
            PriroraAssert.Assert(parentUri != null, "device != null");

            valuesPosition.UnmakeAllRoutesWithinDomain(parentUri.NetHost.Address, message =>
                StatusBar.SendMessage(new WarningMsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Long)));
        }
    }
}
