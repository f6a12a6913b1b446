/*
 * Base for conflict handlers in which both transfer-failure handlers do nothing. They are
 * explicit, non-virtual interface implementations, reachable only through
 * IHandlesAssignmentConflicts; a subclass must re-implement the interface to change them.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.DraneNo.IODevice;
using PRIRORA.DraneNo.IODevice.OfflineSetup.Implementation;

namespace DraneNo.IODevice.OfflineSetup.Implementation
{
  internal abstract class ReferenceTableEditorSerializer : IHandlesAssignmentConflicts
  {
    protected ReferenceTableEditorSerializer() {}

    void IHandlesAssignmentConflicts.HandleFailureToTransferRoute(AddressedRoutesSpecifier routesSpecifier,   Result result,   
                                                                             DanteDeviceDriver device) {}

    void IHandlesAssignmentConflicts.HandleFailureToTransferSettings(DeviceSettings settings,   DanteDeviceDriver device) {}
  }
}
