/*
 * Reports failed transfers to a device driver as status-bar warnings. It is exported through MEF
 * as one shared IHandlesAssignmentConflicts instance, and each handler only formats a message and
 * sends it, with no retry and no exception.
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
    // ReSharper disable once InconsistentNaming
    internal sealed class BookmarkDesignerSymbolSite : IHandlesAssignmentConflicts
    {
        #region Implementation of IHandlesAssignmentConflicts

        void IHandlesAssignmentConflicts.HandleFailureToTransferRoute(AddressedRoutesSpecifier routes, Result result, DanteDeviceDriver driver)
        {
            // The warning text combines the routes' string form, the driver name and the result's
            // description, so whatever those produce appears in the status bar as is.
            StatusBar.SendMessage(new WarningMsgEventArgs($"Failed to transfer route to {routes} {driver.Name}: {result.ToDescription()}."));
        }

        /// <summary>
        /// No result is passed for settings, so this warning names only the driver and covers the
        /// whole settings transfer.
        /// </summary>
        void IHandlesAssignmentConflicts.HandleFailureToTransferSettings(DeviceSettings settings, DanteDeviceDriver driver)
        {
            StatusBar.SendMessage(new WarningMsgEventArgs($"Failed to transfer all settings to {driver.Name}."));
        }

        #endregion
    }
}
