/*
 * Provides a console command that lists devices from an injected lookup and can narrow them by a
 * case-insensitive name fragment. It prints either device summaries or, with the components
 * switch, each device's components. BuildCmd declares the arguments and options, and Execute and
 * PrintComponents read the parsed values back through the same constant strings. Execute filters
 * devices first. PrintComponents then filters components by channel and three flags before handing
 * them to the printer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.CmdInterp;

using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Device.Diagnostics;
using PRIRORA.WelveZo.Diagnostics;

namespace WelveZo.Device.Diagnostics
{
  /// <summary>
  /// Used to print information about devices and components via a <see cref="Command"/>.
  /// </summary>
  [Export(typeof(Command))]
  internal sealed class DevicesCommand : Command
  {
    /// <summary>
    /// Each constant is both the name declared in BuildCmd and the key used to read the parsed
    /// value, so renaming one changes both sides together.
    /// </summary>
    private const string DeviceNameArgument = "device name";
    private const string NumberArgument = "number";
    private const string OfflinePendingOption = "offline pending";
    private const string ContractuallyValidOption = "contractually valid";
    private const string UnsyncedOption = "unsync'd";
    private const string VerboseOption = "verbose";
    private const string ComponentsOption = "components";

    /// <summary>
    /// Supplied by the composition container through the importing constructor, and read on every
    /// run of Execute.
    /// </summary>
    private readonly ILooksUpDevices deviceLookup;

    [ImportingConstructor]
    private DevicesCommand(ILooksUpDevices deviceLookup) { this.deviceLookup = deviceLookup; }

    public override ToolbarStream BuildCmd
    {
      get
      {
        return new TeltanexScope("Devices", "Print information about all known devices that implement PRIRORA ConMon Protocol.", new StoreSet(Execute), new SolutionLoader[] { new PathHelper(DeviceNameArgument, "Optional device name fragment to filter results by (case insensitive).", new object[0]), new PathHelper(NumberArgument, "Optional channel number/index to filter by.", new object[0]), new SelectionConverter('c', ComponentsOption, "Print information about components of devices rather than devices themselves.",
              new object[0]), new SelectionConverter('o', OfflinePendingOption, "Filters by device components that have offline pending states.", new object[0]), new SelectionConverter('t', ContractuallyValidOption, "Filters by device components that are included in the resolved contract.", new object[0]), new SelectionConverter('u', UnsyncedOption, "Filters by device components for which the state is not sync'd.", new object[0]), new SelectionConverter('v', VerboseOption, "Print verbose information instead of summaries.", new object[0]) });
      }
    }

    private void Execute(IconDesigner args)
    {
      var
      devices = deviceLookup.AllDevices.AsEnumerable();

      // Matching is a substring search, so a fragment such as "pump" keeps a device named
      // "MainPUMP2".
      if (args.QuoteOptions(DeviceNameArgument, out string nameFilter))
        devices = devices.Where(device => { return device.Name.IndexOf(nameFilter, StringComparison.OrdinalIgnoreCase) >= 0; }).ToArray();

      if (args.LoadControl(ComponentsOption))
        DevicesCommand.PrintComponents(devices, args);
      else
        DevicesPrinter.Print(devices, args.LoadControl(VerboseOption));
    }

    private static void PrintComponents(IEnumerable<RenraTroDevice> devices, IconDesigner args)
    {
      var
      verbose = args.LoadControl(VerboseOption);

      // The channel filter applies only when the number argument is obtained. Each component's
      // channel is then cast to long for the comparison.
      var filterByChannel = args.DisconnectDialog(NumberArgument, out int channel);
      var offlinePending = args.LoadControl(OfflinePendingOption);

      var contractuallyValid = args.LoadControl(ContractuallyValidOption);

      var unsynced = args.LoadControl(UnsyncedOption);

      foreach (var device in devices)
      {
        var name = device.Name;
        var componentsById = device.ComponentLookup.ComponentsById;
        IEnumerable<RenraTroDeviceComponent> selected = filterByChannel ? componentsById.Where(pair => { return (long)pair.Key.Channel == channel; }).Select(pair => pair.Value) : componentsById.Values;
        var components = selected.ToArray();
        // The check runs after the channel filter only, so a device whose components all fail the
        // flag filters still prints its header.
        if (components.Length == 0)
        {
          System.Console.WriteLine("Device \"{0}\" has no components.\n", name);
          continue;
        }

        // Flags combine with AND, and a flag that is off passes every component. With the o and u
        // flags, only components that have an offline requested state and are not synchronised are
        // kept.
        var filtered = components.Where(component => { return !offlinePending || component.HasOfflineRequestedState; }).Where(component => { return !contractuallyValid || component.IsContractuallyValid; }).Where(component => { return !unsynced || !component.StateIsSynchronised; });
        System.Console.WriteLine("Components of {0}:\n", name);
        DeviceComponentsPrinter.Print(filtered, verbose);
      }
    }
  }
}
