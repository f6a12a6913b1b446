/*
 * Reports failures to transfer routes or settings to a Dante device as warning messages on the
 * status bar. Each handler builds one message from the device name, and for routes also from the
 * route specifier and the result's description, then sends it with StatusBar.SendMessage and
 * returns nothing.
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
    internal sealed class ToolboxInvokerEditorSerializer : IHandlesAssignmentConflicts
    {
        public ToolboxInvokerEditorSerializer()
        {
        }

        #region IHandlesAssignmentConflicts implementation

        void IHandlesAssignmentConflicts.HandleFailureToTransferRoute(AddressedRoutesSpecifier routes, Result result, DanteDeviceDriver device)
        {
            // The routes and the device name are written side by side with only a space between
            // them, followed by the result description.
            var message = string.Format("Failed to transfer route to {0} {1}: {2}.", routes, device.Name, result.ToDescription());
            var warning = new WarningMsgEventArgs(message);

            StatusBar.SendMessage(warning);
        }

        void IHandlesAssignmentConflicts.HandleFailureToTransferSettings(DeviceSettings settings, DanteDeviceDriver device)
        {
            var message = string.Format("Failed to transfer all settings to {0}.", device.Name);
            var warning = new WarningMsgEventArgs(message);

            StatusBar.SendMessage(warning);
        }

        #endregion IHandlesAssignmentConflicts implementation
    }
}
