/*
 * Abstract base whose explicit IHandlesAssignmentConflicts members have empty bodies. A conflict
 * handler derived from it drops every settings or route transfer failure that
 * FunctionListToolboxSite reports, with no message and no exception.
 */
using System.Diagnostics.CodeAnalysis;

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "This is a stub class: the implementation is meaningless.")]
    internal abstract class OutlineEditorToolboxSite : IHandlesAssignmentConflicts
    {
        protected OutlineEditorToolboxSite()
        {
        }

        #region stubs

        void IHandlesAssignmentConflicts.HandleFailureToTransferSettings(DeviceSettings settings, DanteDeviceDriver device)
        {            
        }

        void IHandlesAssignmentConflicts.HandleFailureToTransferRoute(AddressedRoutesSpecifier routeSpecifier, Result result, DanteDeviceDriver device)
        {
        }
        #endregion
    }
}
