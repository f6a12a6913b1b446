/*
 * Implements the Devices command. It starts from either the valid or the invalidated device set,
 * then narrows that set with optional name, device ID and Dante-enabled filters. It sorts the
 * result by name and hands the array to DevicesPrinter. Each filter is a deferred LINQ Where, so
 * nothing is evaluated until the ToArray call just before printing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen.Browsing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics {
	internal class DevicesCommand : Command {
    public DevicesCommand() {}

    /// <summary>
    /// A new Cmd is built on every access; its argument names come from the constants below, which
    /// ListDevices uses to read the values back.
    /// </summary>
    public override Cmd Cmd => new Cmd("Devices", "Print information about devices discovered on the Dante network",
      ListDevices,
      new OptionalArgument(nameArg, "Partial or whole device name to filter by (case insensitive)."),
      new
        SwitchValueArgument('d', deviceIdArg, "Partial or whole device ID to filter by (case insensitive on hex characters)."),
      new SwitchArgument('a', allArg, "All devices (not just Dante-enabled)."),
      new SwitchArgument('v', verboseArg, "Display verbose information about devices."),
      new SwitchArgument('i', invalidatedArg,
        "Invalidated devices, i.e. once valid but since reported missing by the browser.")
    );

    const string nameArg = "name";
    const string deviceIdArg = "deviceId";
    const string allArg = "all";
    const string verboseArg = "verbose";
    const string invalidatedArg = "invalidated";

    private void ListDevices(UserArgumentValues args) {
      IEnumerable<Device> deviceStack;
      if (args.ArgumentIsPresent(invalidatedArg)) {
        Console.WriteLine("Filtering by invalidation status.");
        deviceStack = Device.GetAllInvalidatedDevices();
      } else
        deviceStack = Device.GetAllValidDevices();

      if (args.GetValueForArgument(nameArg, out string name)) {
        string nameFilter = name.ToLower();
        Console.WriteLine("Filtering by device name \"{0}\".", nameFilter);
        // Both sides are lowercased, so "AMP" matches a device named "Stage-Amp-1".
        deviceStack = deviceStack.Where(d => d.Name.ToLower().Contains(nameFilter));
      }

      if (args.GetValueForArgument(deviceIdArg, out string deviceId)) {
        string idFilter = deviceId.ToLower();
        Console.WriteLine("Filtering by partial device ID \"{0}\".", idFilter);
        // Devices whose ID comes back null are dropped only when an ID filter is given; the ID is
        // matched against its lowercased string form.
        deviceStack = deviceStack.Where(d => { var id = d.SafelyGetDeviceId(); return id != null && id.ToString().ToLower().Contains(idFilter); });
      }

      // This filter is applied last and is skipped only by the -a switch, so by default any name
      // or ID match must also be Dante-enabled.
      if (!args.ArgumentIsPresent(allArg))
        deviceStack = deviceStack.Where(d => d.IsDanteEnabled);

      var formatted = args.ArgumentIsPresent(verboseArg);
      DevicesPrinter.PrintDevices(deviceStack.OrderBy(d => d.Name, NaturalSortComparer.Ascending).ToArray(), formatted);
    }
  }
}
