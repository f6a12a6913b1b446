/*
 * Drives a Dante device's switch parameter from GPO states. The constructor picks the DeviceIO's
 * first SwitchDeviceParameter. UpdateHardware logs the current states, then walks the pins and
 * acts only on pin 1. For pin 1 it requests the parameter be set to true when HIGH and false for
 * any other status.
 */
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
{ internal sealed class OutputDriver : OutputDriverBase
  {
    private static readonly SeverityTraceSource log = new SeverityTraceSource("TempestDante.IODevice.Gpio.OutputDriver", SourceLevels.Information);
    private readonly SwitchDeviceParameter stateParameter;
    private readonly DeviceIO deviceIO;

    public OutputDriver(DeviceIO deviceIO)
      : base(1)
    {
      this.deviceIO = deviceIO;
      // Null when the device has no switch parameter; updates are then still logged, but nothing
      // is requested.
      stateParameter = deviceIO.DeviceParameters.OfType<SwitchDeviceParameter>().FirstOrDefault();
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

    /// <summary>
    /// A device without a switch parameter ignores the states.
    /// </summary>
    protected override void UpdateHardware()
    {
      log.TraceInformation(
          $"Updating Dante device address '{NetManager.Instance.Domains.Lookup(DeviceIO.NetIO.Address)}' GPO states with {States}");

      // Null entries in the pin list are skipped before any index math.
      foreach (GpioPin state in States.GpioList.WhereNotNull())
      {
        // Pin numbers are 1-based, and the range check below accepts only index 0. Pin 1 gives 0
        // and is applied; pin 2 gives 1 and pin 0 gives -1, and both are ignored. Several pin-1
        // entries each issue a request in list order.
        int index = state.Number - 1;
        if (index >= 0 && index < 1 && StateParameter != null)
        {
          // The same mapping as the input side: HIGH requests true, so the two directions stay
          // symmetric.
          StateParameter.RequestSet(state.Status == GpioPin.State.HIGH);
        }
      }
    }
  }
}
