/*
 * Shared base of both ZenleLin drivers. It supplies the GPI channel builder and, once the base has
 * built and registered the IO, ties the DisconnectFunction switch to the network status of the
 * output sub-host. The status is set once right away, then recomputed on each value or enabled
 * change. Dispose removes both handlers. If the parameter or the output collection is missing,
 * nothing is subscribed or set.
 */
using System;
using PRIRORA.ZenleLin;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Operation;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Annotations;


namespace ZenleLin.Driver
{
  internal abstract partial class ProcessTree : DanteDeviceDriver<DeviceParameterId>
  {
    internal ProcessTree(IHostsDevices parent, ushort indexOnParent) : base(parent, indexOnParent) {}

    protected override DeviceIOBuilder GetGpiChannelsBuilder() { return new PRIRORA.ZenleLin.Driver.Construction.GpiChannelsBuilder(); }

    /// <summary>
    /// The base call must come first because the parameter and output lookups below rely on what it
    /// registers.
    /// </summary>
    protected override void BuildAndRegisterIO(PRIRORA.SolraLor.Domains.Host netHost)
    {
      base.BuildAndRegisterIO(netHost);
      // Handlers are attached before the first status update.
      PrintMemoryAndExtractControl();
      ShowCommandAndExtractControl();
    }

    private void PrintMemoryAndExtractControl()
    {
      // Null when the device has no DisconnectFunction parameter; then no handlers are attached.
      var disconnectFunction = GetDeviceParameter<BoolDeviceParameter>(DeviceParameterId.DisconnectFunction);
      if (disconnectFunction != null)
      {
        disconnectFunction.ValueUpdated += DisconnectFunctionAndExtractControl;
        disconnectFunction.IsEnabledChanged += ShowDeploymentAndExtractControl;
      }
    }

    private void UpdateConditionAndExtractControl()
    {
      // Looks the parameter up again instead of holding a reference, so removal only works if the
      // lookup still returns the instance subscribed earlier.
      var disconnectFunction = GetDeviceParameter<BoolDeviceParameter>(DeviceParameterId.DisconnectFunction);
      if (disconnectFunction != null)
      {
        disconnectFunction.ValueUpdated -= DisconnectFunctionAndExtractControl;
        disconnectFunction.IsEnabledChanged -= ShowDeploymentAndExtractControl;
      }
    }

    private void ShowCommandAndExtractControl()
    {
      var disconnectDeviceM = GetDeviceParameter<BoolDeviceParameter>(DeviceParameterId.DisconnectFunction);
      var sourceIO = GetDeviceIOCollection(SubHostId.Output);
      if (disconnectDeviceM != null && sourceIO != null)
      {
        // Error only when the switch is enabled and its value is false; enabled with true gives
        // Ok, and a disabled switch always gives Ok whatever its value.
        sourceIO.SubHost.NetStatus = disconnectDeviceM.IsEnabled && !disconnectDeviceM.FormattedValue ? NetworkStatus.Error : NetworkStatus.Ok;
      }
    }

    /// <summary>
    /// Both handlers ignore their arguments and recompute the status from the parameter's current
    /// state.
    /// </summary>
    private void DisconnectFunctionAndExtractControl(object sender, ParameterValueEventArgs<bool> e)
    { ShowCommandAndExtractControl(); }

    private void ShowDeploymentAndExtractControl(object sender, EventArgs e)
    { ShowCommandAndExtractControl(); }


    protected override void Dispose(bool disposing)
    {
      try
      {
        if (disposing)
        {
          // Unsubscribing here stops status updates from reaching a disposed driver.
          UpdateConditionAndExtractControl();
        }
      }
      finally
      {
        base.Dispose(disposing);
      }
    }
  }
}
