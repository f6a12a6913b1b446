/*
 * Supplies the "Devices" diagnostics command, which prints the hosted Dante device drivers. The
 * optional name argument filters drivers whose name contains the fragment, ignoring case. The 'v'
 * switch selects verbose output instead of a summary. If nothing matches, a plain message is
 * printed instead.
 */
using PRIRORA.CmdInterp;
using PRIRORA.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice.Diagnostics
{
  [Export(typeof (IDeviceCommand))]
  internal sealed class DevicesDiagnosticsCommand : IDeviceCommand
  {
    private const string NameArgument = "name";
    private const string VerboseArgument = "verbose";

    public CmdBase BuildCmd()
    {
      return (CmdBase) new Cmd("Devices", "Print information about Dante IO device drivers.", new CmdArgsDelegate(this.PrintDevices), new Argument[2]
      {
        (Argument) new OptionalArgument(NameArgument, "Optional device name fragment to filter results by (case insensitive).", new object[0]),
        (Argument) new SwitchArgument('v', VerboseArgument, "Display verbose information about Dante IO devices instead of a basic summary.", new object[0])
      });
    }

    private void PrintDevices(UserArgumentValues arguments)
    {
      IEnumerable<PRIRORA.TempestDante.IODevice.DanteDeviceDriver> source = DanteDevicesHost.Instance.HostedDevices.OfType<PRIRORA.TempestDante.IODevice.DanteDeviceDriver>();
      string pattern;
      if (arguments.GetValueForArgument(NameArgument, out pattern))
      {
        // Both the fragment and each device name are lowered, so "MIX" matches a device named
        // "Mixer1".
        string fragment = pattern.ToLower();
        source = source.Where<PRIRORA.TempestDante.IODevice.DanteDeviceDriver>(deviceDriver => deviceDriver.Name.ToLower().Contains(fragment));
      }
      // Materialised once so the empty check and the printer use the same snapshot of drivers.
      PRIRORA.TempestDante.IODevice.DanteDeviceDriver[] array = source.ToArray<PRIRORA.TempestDante.IODevice.DanteDeviceDriver>();
      if (array.Length == 0)
      {
        Console.WriteLine("No devices found.");
      }
      else
      {
        DanteDeviceDriversPrinter.Print(array, arguments.ArgumentIsPresent(VerboseArgument));
      }
    }
  }
}
