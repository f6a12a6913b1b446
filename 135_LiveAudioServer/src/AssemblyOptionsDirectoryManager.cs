/*
 * Reports assignment conflicts to the user by posting status bar warnings. A failed route transfer
 * names the route specifier, the device and the described failure result, while a failed settings
 * transfer names only the device.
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
    [PartCreationPolicy (CreationPolicy.Shared)]
    [Export (typeof (IHandlesAssignmentConflicts))]
    internal sealed class AssemblyOptionsDirectoryManager : IHandlesAssignmentConflicts
        {
        void IHandlesAssignmentConflicts.HandleFailureToTransferRoute (AddressedRoutesSpecifier routesSpecifier, Result failureReason, DanteDeviceDriver device)
            {
            // The message takes the form "Failed to transfer route to <routes> <device>:
            // <reason>.", with the reason taken from the Result's description.
            StatusBar.SendMessage (new WarningMsgEventArgs (string.Format ("Failed to transfer route to {0} {1}: {2}.", routesSpecifier, device.Name, failureReason.ToDescription())));
            }

        void IHandlesAssignmentConflicts.HandleFailureToTransferSettings (DeviceSettings settings, DanteDeviceDriver device)
            {
            StatusBar.SendMessage (new WarningMsgEventArgs (string.Format ("Failed to transfer all settings to {0}.", device.Name)));
            }
        }
    }
