/*
 * Turns a Dante device's switch parameter into GPI input state. The constructor picks the
 * DeviceIO's first SwitchDeviceParameter and subscribes to its updates. Each update is logged and
 * then applied as a one-pin collection. Index is taken from the device's network I/O.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using GpioPin = PRIRORA.NetworkTypes.GpioLib.Gpio;

namespace TempestDante.IODevice.Gpio
{
  internal sealed class InputDriver : InputDriverBase
  {
    private static readonly SeverityTraceSource log = new SeverityTraceSource("TempestDante.IODevice.Gpio.InputDriver", SourceLevels.Information);
    private readonly SwitchDeviceParameter stateParameter;
    private readonly DeviceIO deviceIO;

    public InputDriver(DeviceIO deviceIO)
      : base(1)
    {
      this.deviceIO = deviceIO;
      // FirstOrDefault yields null when the device has no switch parameter; then no handler is
      // attached and this driver never applies states.
      stateParameter = deviceIO.DeviceParameters.OfType<SwitchDeviceParameter>().FirstOrDefault();

      if (StateParameter != null)
        StateParameter.ValueUpdated += HandleStateValueUpdated;
    }

    private SwitchDeviceParameter StateParameter
    {
      get
      {
        return stateParameter;
      }
    }

    public DeviceIO DeviceIO
    {
      get
      {
        return deviceIO;
      }
    }

    public override int Index
    {
      get
      {
        return DeviceIO.NetIO.Index;
      }
    }

    private void HandleStateValueUpdated(object sender, EventArgs e)
    {
      log.TraceInformation($"Received GPI Input data from Dante device address '{NetManager.Instance.Domains.Lookup(DeviceIO.NetIO.Address)}' {States}");
      // The collection is rebuilt from the parameter's current value on every update, so it always
      // reflects the latest switch state.
      ApplyStates(CreateGpioCollection());
    }

    private GpioCollection CreateGpioCollection()
    {
      // The handler is attached only when the parameter exists, so StateParameter is non-null
      // here. For example, a FormattedValue of true gives pin 1 HIGH, and false gives pin 1 LOW.
      return
        new GpioCollection(new GpioPin(1,
            StateParameter.FormattedValue ? GpioPin.State.HIGH : GpioPin.State.LOW));
    }
  }
}
