/*
 * Turns failed route and settings transfers to Dante devices into long-lasting warning messages on
 * the status bar, as the shared IHandlesAssignmentConflicts part. Neither handler retries or
 * returns a value; the status bar message is their only effect.
 */
using System.ComponentModel.Composition;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IHandlesAssignmentConflicts))]
    internal sealed class OutlineLayoutConditionSet : IHandlesAssignmentConflicts
    {
        public OutlineLayoutConditionSet() { }

        void IHandlesAssignmentConflicts.HandleFailureToTransferRoute(AddressedRoutesSpecifier routes, Result result,
            DanteDeviceDriver device)
        {
            // The text gives the routes, the device name and the result's description, in the form
            // "Failed to transfer route to {routes} {device}: {description}."
            StatusBar.SendMessage(
                new WarningMsgEventArgs(
                    string.Format("Failed to transfer route to {0} {1}: {2}.",
                        routes, device.Name,
                        result.ToDescription()), MsgAssignerArgs.StatusMessageDuration.Long));
        }

        void IHandlesAssignmentConflicts.HandleFailureToTransferSettings(DeviceSettings settings, DanteDeviceDriver device)
        {
            // Only the device name goes into this message, so it does not say which settings
            // failed.
            StatusBar.SendMessage(
                new WarningMsgEventArgs(
                    string.Format("Failed to transfer all settings to {0}.", device.Name),
                    MsgAssignerArgs.StatusMessageDuration.Long));
        }
    }
}
