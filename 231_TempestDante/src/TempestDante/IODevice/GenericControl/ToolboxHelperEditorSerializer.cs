/*
 * Keeps this function's output tied to the manufacturer versions status of the routing device
 * behind the current driver. When the driver changes, the routing-device-changed handler moves
 * from the old host to the new one, and the status subscription moves to the new routing device. A
 * routing device change or a status change both lead to Refresh. Output is allowed only when the
 * base allows it and a latest status exists.
 */
using System;

using PRIRORA.NetworkTypes;

using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;

using PRIRORA.DanteDotNet.Routing;

namespace TempestDante.IODevice.GenericControl
{
  internal abstract class ToolboxHelperEditorSerializer 
  : DeviceStatusAssignerFunction
  {
    #region INSTANCE MEMBERS
    /// <summary>
    /// Routing device whose status handler holds this object's subscription, kept so that
    /// subscription can be removed before the field is replaced.
    /// </summary>
    private RoutingDevice routingDevice;

    // Constructor:
    protected ToolboxHelperEditorSerializer(FunctionId functionId, DisplayAs displayAs, ValueEventArgs eventArgs = null)
    : base(functionId, displayAs, eventArgs)
    {  }

    protected override bool CanGenerateOutput
    {
      // ViewConfig yields false when there is no routing device or no latest status, so output
      // stays off until a status arrives.
      get => base.CanGenerateOutput ? 
        ViewConfig(scm => scm != null) :
        false; // Derived environment not valid
    }

    // Use it:
    protected override void HandleDeviceChanged(DanteDeviceDriver oldDeviceDriver)
    {
      UpdateHostSubscription(oldDeviceDriver);
      UpdateRoutingDeviceSubscription();
      base.HandleDeviceChanged(oldDeviceDriver);
    }

    private void UpdateHostSubscription(DanteDeviceDriver oldDeviceDriver)
    {
      if (oldDeviceDriver != null)
        oldDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged -= HandleRoutingDeviceChanged;
      if (DanteDeviceDriver != null)
        DanteDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged += HandleRoutingDeviceChanged;
    }

    private void UpdateRoutingDeviceSubscription()
    {
      if (routingDevice != null)
        ((TimeoutRetryDeviceStatusHandler)routingDevice.ManufacturerVersionsHandler).StatusChanged -= HandleManufacturerVersionsStatusChanged;

      // Null when there is no driver, in which case no status subscription is held.
      routingDevice = DanteDeviceDriver?.DanteRoutingDeviceHost.RoutingDevice;

      if (routingDevice != null)
        ((TimeoutRetryDeviceStatusHandler)routingDevice.ManufacturerVersionsHandler).StatusChanged += HandleManufacturerVersionsStatusChanged;
    }

    /// <summary>
    /// Default if <see cref="routingDevice"/> is null or it has no latest 
    /// manufacturer versions status.
    /// </summary>
    protected Type ViewConfig<Type>
        (Func<SolteRen.ConMon.DeviceManufacturerVersionsStatus, Type> selector)
    {
      // The selector is only called with a non-null status, so selectors need no null check.
      if (routingDevice == null)
        return default(Type);

      SolteRen.ConMon.DeviceManufacturerVersionsStatus status = routingDevice.ManufacturerVersionsHandler.LatestStatus;
      if (status == null)
        return default(Type);

      return selector(status);
    }

    // Respond to events:
    private void HandleRoutingDeviceChanged(object sender, EventArgs e)
    {
      // Subscribes to the new routing device before Refresh, so the refresh reads its status.
      UpdateRoutingDeviceSubscription();
      Refresh();
    }
    private void HandleManufacturerVersionsStatusChanged(object sender, EventArgs e)
    {
      Refresh();
    }
    #endregion
  }
}
