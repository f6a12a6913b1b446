/*
 * Reports Dante transfer failures as status-bar warnings, one warning per failed route or settings
 * transfer. A single shared instance is exported through MEF as IHandlesAssignmentConflicts. Both
 * handlers only format text and send it: they neither retry nor keep state.
 */
using System.ComponentModel.Composition;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;

namespace LiveAudioServer {
    [Export(typeof(IHandlesAssignmentConflicts))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AssignmentConflictHandler :
        IHandlesAssignmentConflicts {
        void IHandlesAssignmentConflicts.HandleFailureToTransferRoute(
            AddressedRoutesSpecifier routes, Result result,
            DanteDeviceDriver device) {
            // The text joins the route specifier's string form, the device name and the result
            // description. A null device throws when Name is read, before anything reaches the
            // status bar.
            StatusBar.SendMessage(
                                  new WarningMsgEventArgs(
                                      string.Format
                                          ("Failed to transfer route to {0} {1}: {2}.",
                                           routes,
                                           device.
                                               Name,
                                           result.ToDescription()
                                              )));
        }

        void IHandlesAssignmentConflicts.HandleFailureToTransferSettings(
            DeviceSettings settings,
            DanteDeviceDriver device) {
            // Only the device name goes into this warning, so it does not say which individual
            // settings failed to transfer.
            StatusBar.SendMessage(
                                  new WarningMsgEventArgs(
                                      string.Format
                                          ("Failed to transfer all settings to {0}.",
                                           device.Name)));
        }
    }
}
