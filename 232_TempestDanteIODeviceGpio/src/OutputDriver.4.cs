/*
 * Drives a single GPO on a Dante device. When the base driver calls UpdateHardware, each non-null
 * GPIO in the current States is written to the IO's first switch parameter. The parameter is
 * requested true for Closed and false for anything else.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice.Control;

namespace TempestDante.IODevice.Gpio
{
   sealed class OutputDriver : OutputDriverBase
   {
      static readonly SeverityTraceSource trace =
         new SeverityTraceSource($"{nameof(TempestDante)}.{nameof(IODevice)}.{nameof(Gpio)}.{nameof(OutputDriver)}", SourceLevels.Information);

      readonly SwitchDeviceParameter stateParameter;
      readonly DeviceIO             deviceIO;

      public OutputDriver(DeviceIO deviceIO) :
         base(1)
      {
         this.deviceIO = deviceIO;

         // This stays null if the IO has no SwitchDeviceParameter, and updates are then ignored.
         stateParameter = deviceIO.DeviceParameters.OfType<SwitchDeviceParameter>().FirstOrDefault();
      }

      SwitchDeviceParameter StateParameter => stateParameter;

      public DeviceIO DeviceIO => deviceIO;

      public override int Index => DeviceIO.NetIO.Index;

      protected override void UpdateHardware()
      {
         trace.TraceInformation($"Updating Dante device address '{DeviceIO.NetIO.Address}' GPO states with {States}");

         foreach(var gpio in States.GpioList.WhereNotNull())
         {
            // GPIO numbers are 1-based, so only number 1 maps to index 0 and is applied. For
            // example, GPIO 2 gives index 1 and GPIO 0 gives -1, and both are skipped.
            var index = (int)gpio.Number - 1;
            if(index >= 0 && index < 1 && StateParameter != null)
               StateParameter.RequestSet(gpio.Status == PRIRORA.NetworkTypes.GpioLib.Gpio.State.Closed);
         }
      }
   }
}
