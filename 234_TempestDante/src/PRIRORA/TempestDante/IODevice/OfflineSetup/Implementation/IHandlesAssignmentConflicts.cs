#region Using Directives

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;

#endregion Using Directives

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary> Interface for resolves assignment conflict. </summary>
    public interface IHandlesAssignmentConflicts
    {
        /// <summary> Raises the event for assignment conflict failure for routes.
        /// <para></para></summary>
        /// <param name="routesSpecifier"> Specifier for the routes. </param>
        /// <param name="result">          The result. </param>
        /// <param name="targetDevice">    Target device for the all route transfer. </param>
        void HandleFailureToTransferRoute(AddressedRoutesSpecifier routesSpecifier, Result result, DanteDeviceDriver targetDevice);

        /// <summary> Raises the event for assignment conflict failure for settings.
        /// <para></para></summary>
        /// <param name="settings">     The settings. </param>
        /// <param name="targetDevice"> Target device for the all route transfer. </param>
        void HandleFailureToTransferSettings(DeviceSettings settings, DanteDeviceDriver targetDevice);
    }
}
