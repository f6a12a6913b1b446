/*
 * Moves an offline device configuration to a new device driver when its ConfigurationUpdated event
 * fires. The steps run in a fixed order: build templated route specifiers from the old address to
 * the new one, copy the old device's basic settings, unmake the old device's routes, then make the
 * specified routes. While the routes are being made, the new device's host is published as
 * RoutesTransferTarget, and it is cleared afterwards. Route and settings failures go to an
 * optional conflict handler and are ignored when none is imported.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Templating;
using PRIRORA.StatusBarLib;
using PRIRORA.DraneNo.IODevice;
using PRIRORA.DraneNo.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;

namespace DraneNo.IODevice.OfflineSetup.Implementation
{
  [Export(typeof(IOfflineSetupInitComponent))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(ITransfersRoutesUponReassignment))]
  internal sealed class NetworkTreeEditorSerializer : IOfflineSetupInitComponent, ITransfersRoutesUponReassignment
  {
    private readonly Router                       router;
    private readonly LocalClientRoutesUnmaker     routesUnmaker;
    private readonly IHandlesAssignmentConflicts  conflictHandler;
    /// <summary>
    /// Non-null only while TransferRoutes is running; read through RoutesTransferTarget by
    /// ownership inhibitors.
    /// </summary>
    private HostID? routesTransferTarget;

    [ImportingConstructor]
    private NetworkTreeEditorSerializer(IConfiguresOfflineDevices   offlineDevices,
                                        Router                   router,
                                        LocalClientRoutesUnmaker   routesUnmaker,
                                        [Import(AllowDefault=true)]
                                        IHandlesAssignmentConflicts     conflictHandler)
    {
      this.router      = router;
      this.routesUnmaker = routesUnmaker;
      this.conflictHandler  = conflictHandler;
      offlineDevices.ConfigurationUpdated += OnConfigurationUpdated;
    }
    /// <summary>
    /// Transferred routes override earlier ones on failure and replace all existing routes.
    /// </summary>
    private static readonly RoutingBehaviour TransferBehaviour = new RoutingBehaviour(FailurePolicy.OverridePrevious, ReplaceMode.All, false);
    public HostID? RoutesTransferTarget
    {
      get => routesTransferTarget;
      private set
      { 
        // Assigning the current value does nothing, so the change event fires only on a real
        // transition, for example from a host to null.
        if (routesTransferTarget == value)
        {
          return; 
        }
        routesTransferTarget = value;

        OnRoutesTransferTargetChanged();
      }
    }
    public event EventHandler RoutesTransferTargetChanged;
    private void OnRoutesTransferTargetChanged()
    {
      RoutesTransferTargetChanged?.Invoke(this, EventArgs.Empty);
    }

    private static Address GetAddress(DanteDeviceDriver device)
    {
      PriroraAssert.Assert(device != null);

      return device.NetHost.Address;
    }
    private AddressedRoutesSpecifier[] SpecifyRoutesTransfer(DanteDeviceDriver oldDevice,   DanteDeviceDriver newDevice)
    {
      PriroraAssert.Assert(oldDevice != null);
      PriroraAssert.Assert(newDevice != null);


      // ReassignDevice calls this before UnmakeRoutes, so the specifiers are built while the old
      // device's routes are still in place.
      return router.SpecifyTemplatedRoutes(NetManager.Instance.LocalId, GetAddress(oldDevice), GetAddress(newDevice),
                                                                     TransferBehaviour, NetManager.Instance.LocalId);
    }
    private void TransferRoutes(AddressedRoutesSpecifier[] destinations,   DanteDeviceDriver newDevice)
    {
      PriroraAssert.Assert(destinations != null);
      PriroraAssert.Assert(newDevice != null);
      

      // The target is set for the whole loop, and the finally block clears it even if MakeRoutes
      // throws.
      RoutesTransferTarget = GetAddress(newDevice).HostID;
      try
      {
        foreach (AddressedRoutesSpecifier destination in destinations)
        {
          Result[] results = router.RoutingServer.MakeRoutes(destination);
          // TfErrAlreadyRouted does not count as a failure. Only the first other result for each
          // destination is reported, so results {AlreadyRouted, X, Y} report X.
          if (results.Any(result => result != Result.TfErrAlreadyRouted) && conflictHandler != null)
          {
            conflictHandler.HandleFailureToTransferRoute(destination, results.First(result => result != Result.TfErrAlreadyRouted), newDevice);
          }
        }
      }
      finally
      {
        RoutesTransferTarget = null;
      }
    }
    private void ReassignDevice(DanteDeviceDriver oldDevice,   DanteDeviceDriver newDevice)
    {
      // A configuration with no previous device has nothing to move. When the new device is null,
      // the old routes are still unmade but nothing is transferred.
      if (oldDevice == null)
      {
        return;
      }
      AddressedRoutesSpecifier[] destinations = null;
      if (newDevice != null)
      {
        destinations = SpecifyRoutesTransfer(oldDevice, newDevice);

        TransferSettings(oldDevice, newDevice);
      }
      UnmakeRoutes(oldDevice);
      if (destinations != null)
      {
        TransferRoutes(destinations, newDevice);
      }
    }
    private void TransferSettings(DanteDeviceDriver oldDevice,   DanteDeviceDriver newDevice)
    {
      PriroraAssert.Assert(oldDevice != null);
      PriroraAssert.Assert(newDevice != null);


      DeviceSettings settings = oldDevice.Settings;

      if (settings == null)
      {
        return;
      }
      // The old device's name is not carried over: Name is set to null on the settings object
      // before it is applied.
      settings.Name = null;

      if (!newDevice.ApplySettings(DeviceApplyMode.BasicOnly, settings) && conflictHandler != null)
      {
        conflictHandler.HandleFailureToTransferSettings(settings, newDevice);
      }
    }
    private void UnmakeRoutes(DanteDeviceDriver device)
    {
      PriroraAssert.Assert(device != null);

      // Warnings from unmaking are shown as long-lived status bar messages.
      routesUnmaker.UnmakeAllRoutesWithinDomain(GetAddress(device), 
                                                        message => StatusBar.SendMessage(new WarningMsgEventArgs(message,  MsgAssignerArgs.StatusMessageDuration.Long)));
    }
    private void OnConfigurationUpdated(object sender,   ConfigurationChangeEventArgs e)
    {
      ReassignDevice(e.OldDevice, e.Device);
    }
  }
}
