/*
 * Reports assignment conflicts to the user. When routes or a device's settings cannot be
 * transferred to a Dante device, it sends a status bar warning that names the device. It is
 * exported as the single shared implementation of the conflict-handling interface.
 */
namespace LiveAudioServer
{
    using System.ComponentModel.Composition;
    using PRIRORA.RoutingEngine;
    using PRIRORA.StatusBarLib;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
    using PRIRORA.UtilsLib;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.NetworkTypes;

    [Export(typeof(IHandlesAssignmentConflicts)),
     PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ContextEventArgsBuilderType:IHandlesAssignmentConflicts
    {
        void IHandlesAssignmentConflicts.HandleFailureToTransferRoute(AddressedRoutesSpecifier routes, Result result, DanteDeviceDriver driver)
        {
            // The routes, the driver name and the result's description are formatted into one
            // warning, in that order.
            StatusBar.SendMessage(new WarningMsgEventArgs(string.Format("Failed to transfer route to {0} {1}: {2}.", routes, driver.Name, result.ToDescription())));
        }

        void IHandlesAssignmentConflicts.HandleFailureToTransferSettings(DeviceSettings settings, DanteDeviceDriver driver)
        {
            // Only the driver name is reported here; the settings that failed are not included in
            // the message.
            StatusBar.SendMessage(new WarningMsgEventArgs(string.Format("Failed to transfer all settings to {0}.", driver.Name)));
        }
    }
}
