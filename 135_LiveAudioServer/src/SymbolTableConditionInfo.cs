/*
 * Turns route and settings transfer failures for device drivers into warning messages on the
 * status bar. Neither handler retries or rethrows. Each one only formats text and sends it.
 */
namespace LiveAudioServer
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.RoutingEngine;
    using PRIRORA.StatusBarLib;
    using System.ComponentModel.Composition;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
    using PRIRORA.UtilsLib;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IHandlesAssignmentConflicts))]
    internal sealed class SymbolTableConditionInfo : IHandlesAssignmentConflicts
    {
        void IHandlesAssignmentConflicts.HandleFailureToTransferRoute(AddressedRoutesSpecifier routes, Result result, DanteDeviceDriver driver)
        {
            // The routes object is formatted through its ToString, followed by the driver name and
            // the result's description, giving a message of the form "Failed to transfer route to
            // routes name: description.".
            StatusBar.SendMessage(new WarningMsgEventArgs(string.Format(
                                        "Failed to transfer route to {0} {1}: {2}.",
                                        routes, driver.Name, result.ToDescription())));
        }

        void IHandlesAssignmentConflicts.HandleFailureToTransferSettings(DeviceSettings settings, DanteDeviceDriver driver)
        {
            StatusBar.SendMessage(new WarningMsgEventArgs(string.Format(
                                        "Failed to transfer all settings to {0}.",
                                        driver.Name)));
        }
    }
}
