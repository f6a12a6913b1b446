/*
 * Reports a single GPI input from a Dante device. The driver subscribes to the IO's first switch
 * parameter. On every value update it logs the event and passes a one-entry GPIO collection to
 * ApplyStates on the base driver.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Control;

namespace TempestDante.IODevice.Gpio
{
   sealed class InputDriver : InputDriverBase
   {
      static readonly SeverityTraceSource trace =
         new SeverityTraceSource($"{nameof(TempestDante)}.{nameof(IODevice)}.{nameof(Gpio)}.{nameof(InputDriver)}", SourceLevels.Information);

      readonly SwitchDeviceParameter stateParameter;
      readonly DeviceIO             deviceIO;

      public InputDriver(DeviceIO deviceIO) :
         base(1)
      {
         this.deviceIO = deviceIO;

         // Only the first SwitchDeviceParameter is used. If the IO has none, no handler is
         // attached and this input never reports a state.
         stateParameter = deviceIO.DeviceParameters.OfType<SwitchDeviceParameter>().FirstOrDefault();
         if(StateParameter != null)
            StateParameter.ValueUpdated += HandleStateValueUpdated;
      }

      SwitchDeviceParameter StateParameter => stateParameter;

      public DeviceIO DeviceIO => deviceIO;

      /// <summary>
      /// The index comes from the device's network IO, so the driver needs no numbering of its own.
      /// </summary>
      public override int Index => DeviceIO.NetIO.Index;

      void HandleStateValueUpdated(object sender, EventArgs e)
      {
         trace.TraceInformation($"Received GPI Input data from Dante device address '{DeviceIO.NetIO.Address}' {States}");

         ApplyStates(CreateGpioCollection());
      }

      GpioCollection CreateGpioCollection()
      {
         // Builds a collection holding GPIO number 1. A switch value of true becomes Closed and
         // false becomes Open.
         return new GpioCollection(new PRIRORA.NetworkTypes.GpioLib.Gpio(1, StateParameter.FormattedValue ? PRIRORA.NetworkTypes.GpioLib.Gpio.State.Closed : PRIRORA.NetworkTypes.GpioLib.Gpio.State.Open));
      }
   }
}
