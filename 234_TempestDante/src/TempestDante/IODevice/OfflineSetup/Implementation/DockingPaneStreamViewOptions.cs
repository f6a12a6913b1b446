#region Using Directives

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

#endregion Using Directives

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary> A DockingPaneStream Options for handling assignment conflicts.
    /// <para></para></summary>
    internal abstract class DockingPaneStreamViewOptions : IHandlesAssignmentConflicts
    {
        /// <summary> Initializes a new instance of the DockingPaneStreamViewOptions class.
        /// <para></para></summary>
        protected DockingPaneStreamViewOptions()
        {
        }

        /// <summary> Ignores a failure to transfer routes.
        /// <para></para></summary>
        /// <param name="routesSpecifier"> Specifier for the routes. </param>
        /// <param name="result">          The result. </param>
        /// <param name="targetDevice">    Target device for the all route transfer. </param>
        void IHandlesAssignmentConflicts.HandleFailureToTransferRoute(AddressedRoutesSpecifier routesSpecifier, Result result, DanteDeviceDriver targetDevice)
        {
        }

        /// <summary> Ignores a failure to transfer settings.
        /// <para></para></summary>
        /// <param name="settings">     The settings. </param>
        /// <param name="targetDevice"> Target device for the all route transfer. </param>
        void IHandlesAssignmentConflicts.HandleFailureToTransferSettings(DeviceSettings settings, DanteDeviceDriver targetDevice)
        {
        }
    }
}
