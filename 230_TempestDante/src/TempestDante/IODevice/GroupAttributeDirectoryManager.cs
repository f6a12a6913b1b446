/*
 * Exported as a device command that builds a Devices command. It prints the hosted Dante device
 * drivers, optionally filtered by a name fragment, as either a summary or verbose output.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice
{
  [Export(typeof(IDeviceCommand))]
  internal sealed class GroupAttributeDirectoryManager : IDeviceCommand
  {
    private const string _nameArg = "name";
    private const string _verboseArg = "verbose";

    public GroupAttributeDirectoryManager()
    {
    }

    public CmdBase BuildCmd()
    {
      return new Cmd(
        "Devices",
        "Print information about Dante IO device drivers.",
        this.PrintDevices,
        new OptionalArgument(_nameArg, "Optional device name fragment to filter results by (case insensitive)."),
        new SwitchArgument('v', _verboseArg, "Display verbose information about Dante IO devices instead of a basic summary."));
    }

    private void PrintDevices(UserArgumentValues a)
    {
      IEnumerable<DanteDeviceDriver> devices =
        PRIRORA.TempestDante.IODevice.DanteDevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>();

      string name;
      // Both sides are lowercased before matching, so "mix" matches a device named "MainMIXer".
      if (a.GetValueForArgument(_nameArg, out name))
      {
        string lowerName = name.ToLower();
        // The filter is lazy and runs only when the sequence is turned into an array below.
        devices = devices.Where(d => d.Name.ToLower().Contains(lowerName));
      }

      var deviceArr = devices.ToArray();

      // An empty result, from no devices or from no match, prints a message instead of calling the
      // printer.
      if (deviceArr.Length == 0)
      {
        Console.WriteLine("No devices found.");
      }
      else
      {
        PRIRORA.TempestDante.IODevice.Diagnostics.DanteDeviceDriversPrinter.Print(deviceArr, a.ArgumentIsPresent(_verboseArg));
      }
    }
  }
}
