/*
 * Reports failed route or settings transfers to Dante devices as warning messages on the status
 * bar, and nothing is returned to the caller.
 */
using System.ComponentModel.Composition;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.StatusBarLib;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    [Export(typeof(IHandlesAssignmentConflicts))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class StubScopeMethodTree : IHandlesAssignmentConflicts
    {
        #region IHandlesAssignmentConflicts Members

        void IHandlesAssignmentConflicts.HandleFailureToTransferRoute
            (AddressedRoutesSpecifier routes, Result result,
             DanteDeviceDriver driver)
        {
            // The warning names the routes, the driver and the description text of the result.
            StatusBar.SendMessage(
                new WarningMsgEventArgs(
                    string.Format("Failed to transfer route to {0} {1}: {2}.", routes, driver.Name,
                                  EnumExtensions.ToDescription(result))));
        }

        void IHandlesAssignmentConflicts.HandleFailureToTransferSettings
            (DeviceSettings settings, DanteDeviceDriver driver)
        {
            // The warning names only the driver and does not say which of the settings failed.
            StatusBar.SendMessage(
                new WarningMsgEventArgs(
                    string.Format("Failed to transfer all settings to {0}.", driver.Name)));
        }

        #endregion
    }
}
