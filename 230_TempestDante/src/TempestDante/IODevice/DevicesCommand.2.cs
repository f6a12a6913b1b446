namespace PRIRORA.TempestDante.IODevice
{

  using System;
  using System.Collections.Generic;
  using System.ComponentModel.Composition;
  using System.Linq;

  using PRIRORA.CmdInterp;
  using PRIRORA.TempestDante.IODevice;
  using PRIRORA.TempestDante.IODevice.Diagnostics;

  /// <summary>
  /// Command to list the Dante IO devices.
  /// </summary>
  [Export(typeof(IDeviceCommand))]
  internal sealed class DevicesCommand : IDeviceCommand
  {

    /// <summary>
    /// Optional argument to filter (by name) output results.
    /// </summary>
    private const string NameArgument = "name";

    /// <summary>
    /// Switch argument to control whether output is brief or verbose.
    /// </summary>
    private const string VerboseArgument = "verbose";

    /// <summary>
    /// Builds a new <see cref="CmdBase"/> for this device command.
    /// </summary>
    public CmdBase BuildCmd()
    {
      return new Cmd
                 (
                   @"Devices",
                   @"Print information about Dante IO device drivers.",
                   Run,
                   new OptionalArgument(NameArgument, @"Optional device name fragment to filter results by (case insensitive).", new object[0]),
                   new SwitchArgument('v', VerboseArgument, @"Display verbose information about Dante IO devices instead of a basic summary.", new object[0])
                 );
    }

    /// <summary>
    /// Runs the command.
    /// </summary>
    /// <param name="arguments">
    /// The argument values to the command.
    /// </param>
    private void Run(UserArgumentValues arguments)
    {
      // Hosted devices that are not DanteDeviceDriver instances are skipped silently.
      IEnumerable<DanteDeviceDriver> drivers = DanteDevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>();

      // Apply any device-name filter.
      string name;
      // When the name argument is absent, every Dante driver is listed.
      if (arguments.GetValueForArgument(NameArgument, out name)) // Filter by device name.
      {
        NameFilter filter = new NameFilter();
        // Both the fragment and the device name are lowered, so matching ignores case. For
        // example, "mix" matches "Stage-MIX-1".
        filter.fragment = name.ToLower();
        drivers = drivers.Where(filter.Matches);
      }

      // Obtain an array of the devices to print information for.
      DanteDeviceDriver[] driverArray = drivers.ToArray();

      // Check if there is no device information to print.
      if (driverArray.Length == 0)
      {
        System.Console.WriteLine(@"No devices found.");
        return;
      }

      // Verbose output is chosen only by whether the switch is present, not by any value given
      // with it.
      DanteDeviceDriversPrinter.Print(driverArray, arguments.ArgumentIsPresent(VerboseArgument));
    }

    private sealed class NameFilter
    {
      public string fragment;
      internal bool Matches(DanteDeviceDriver driver)
      {
        // The fragment is compared against each driver's Name as a substring.
        return driver.Name.ToLower().Contains(fragment);
      }
    }
  }
}
