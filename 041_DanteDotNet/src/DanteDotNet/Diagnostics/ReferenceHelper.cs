/*
 * Implements a console "Devices" command that selects routing devices, optionally narrowed by a
 * partial name, and prints one or more reports about them. RegistryHelper defines the switch
 * arguments; its _Execute gets the device array from AttachOptions, then calls the printer for
 * each switch present, in a fixed order. When no switch produced a report, it falls back to
 * MenuInvoker.JoinCommand. ReferenceConverter is the printer behind the manufacturer switch: it
 * formats each device's latest manufacturer versions status as a table built once in a static
 * field.
 */
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.DanteDotNet.Diagnostics
{
  /// <summary>
  /// Renders the manufacturer versions status report that RegistryHelper runs when the "manf"
  /// switch is present.
  /// </summary>
  internal static class ReferenceConverter
  {
    /// <summary>
    /// Built once for the class and shared by every call, so column changes affect all output of
    /// this report. It is given two column groups, and the verbose flag is handed to Tabulate with
    /// them. The "name" column casts the device to SolteRen.Routing.Device and throws
    /// InvalidCastException for any other RoutingDevice. Every other column reads its value from
    /// LatestStatus.
    /// </summary>
    private static readonly Tabulator<RoutingDevice> Table = new Tabulator<RoutingDevice>(
      new ColumnDefinition<RoutingDevice>[]
      {
        new ColumnDefinition<RoutingDevice>("name", device => ((SolteRen.Routing.Device)device).Names),
        ColumnDefinition<RoutingDevice>.Build("model", LatestStatus, status => status.ModelName),
        ColumnDefinition<RoutingDevice>.Build("manf", LatestStatus, status => status.ManufacturerName)
      },
      new ColumnDefinition<RoutingDevice>[]
      {
        ColumnDefinition<RoutingDevice>.Build("model ver", LatestStatus, status => status.ModelVersionString),
        ColumnDefinition<RoutingDevice>.Build("manf id", LatestStatus, status => status.ManufacturerId),
        ColumnDefinition<RoutingDevice>.Build("s/w", LatestStatus, FormatSoftwareVersion),
        ColumnDefinition<RoutingDevice>.Build("f/w", LatestStatus, FormatFirmwareVersion),
        ColumnDefinition<RoutingDevice>.Build("serial id", LatestStatus, status => status.SerialId),
        ColumnDefinition<RoutingDevice>.Build("caps", LatestStatus, status => status.Capabilities)
      });

    /// <summary>
    /// Every status column calls this separately. It reads the handler's current LatestStatus at
    /// that moment and does no null check of its own.
    /// </summary>
    private static SolteRen.ConMon.DeviceManufacturerVersionsStatus LatestStatus(RoutingDevice device)
    {
      return device.ManufacturerVersionsHandler.LatestStatus;
    }

    /// <summary>
    /// The null-conditional call turns a null SoftwareVersion into null, and string concatenation
    /// treats that null as empty. So a null version with build 7 gives " 7" rather than throwing,
    /// and the separating space is always present.
    /// </summary>
    private static object FormatSoftwareVersion(SolteRen.ConMon.DeviceManufacturerVersionsStatus status)
    {
      return status.SoftwareVersion?.ToString() + " " + status.SoftwareVersionBuild;
    }

    /// <summary>
    /// Same layout as FormatSoftwareVersion, using the firmware version and firmware build fields.
    /// </summary>
    private static object FormatFirmwareVersion(SolteRen.ConMon.DeviceManufacturerVersionsStatus status)
    {
      return status.FirmwareVersion?.ToString() + " " + status.FirmwareVersionBuild;
    }

    /// <summary>
    /// Writes the whole table to standard output in a single call, passing verbose through to
    /// Tabulate.
    /// </summary>
    public static void FreeCondition(IEnumerable<RoutingDevice> devices, bool verbose)
    {
      Console.WriteLine(Table.Tabulate(devices, verbose));
    }
  }

  /// <summary>
  /// Console command named "Devices". Each switch argument selects one report, and the optional
  /// name narrows which devices every report covers.
  /// </summary>
  internal sealed class RegistryHelper : Command
  {
    /// <summary>
    /// If this argument is absent, AttachOptions applies no filter and all devices are listed.
    /// </summary>
    private static readonly Argument nameArgument = new OptionalArgument("name", "Partial name filter.");
    private static readonly Argument txArgument =
      new SwitchArgument('t', "TX", "Print information about the device's TX channels.", new object[0]);
    private static readonly Argument rxArgument =
      new SwitchArgument('r', "RX", "Print information about the device's RX channels.", new object[0]);

    private static readonly Argument connectionsArgument = new SwitchArgument('c', "connections",
      "Print information about the device's network connections to the local host and its adapters.", new object[0]);

    private static readonly Argument sampleRateArgument = new SwitchArgument('s', "samplerate",
      "Print information about each device's sample rate status.", new object[0]);

    private static readonly Argument versionsArgument = new SwitchArgument('v', "ver",
      "Print information about each device's versions status.", new object[0]);

    private static readonly Argument manufacturerArgument = new SwitchArgument('m', "manf",
      "Print information about each device's manufacturer versions status.", new object[0]);

    private static readonly Argument vlanArgument = new SwitchArgument('l', "vlan",
      "Print information about each device's switch VLAN configuration.", new object[0]);

    private static readonly Argument verboseArgument = new SwitchArgument('b', "verbose",
      "Print verbose information instead of summaries.", new object[0]);

    private static readonly Argument queryArgument =
      new SwitchArgument('q', "query", "Print Query-Status information for each device.", new object[0]);

    private static readonly Argument staleArgument =
      new SwitchArgument('a', "stale", "Print mark stale information for each device.", new object[0]);

    private static readonly Argument changeArgument = new SwitchArgument('h', "change",
      "Print change flag information for each device.", new object[0]);

    private static readonly Argument preferredArgument = new SwitchArgument('p', "preferred",
      "Preferred Master setting for each device.", new object[0]);

    private static readonly Argument syncExternalArgument = new SwitchArgument('e', "syncext",
      "Sync To External setting for each device.", new object[0]);

    /// <summary>
    /// Only the stale and change reports receive this flag. The other switches ignore it.
    /// </summary>
    private static readonly Argument zeroArgument = new SwitchArgument('z', "zero",
      "Zero (reset) specified information for each device.", new object[0]);

    /// <summary>
    /// A new Cmd is built on each read of this property. It registers _Execute as the handler along
    /// with all fifteen arguments.
    /// </summary>
    public override Cmd Cmd => new Cmd("Devices",
      "Print information about all devices to which connections have been opened.", _Execute, nameArgument, txArgument,
      rxArgument, connectionsArgument, sampleRateArgument, versionsArgument, manufacturerArgument, vlanArgument,
      verboseArgument, queryArgument, staleArgument, changeArgument, preferredArgument, syncExternalArgument,
      zeroArgument);

    private void _Execute(UserArgumentValues arguments)
    {
      var routingDevices = AttachOptions(arguments);
      // With no devices, only this message is printed, and no report runs even if switches were
      // given.
      if (routingDevices.Length == 0)
      {
        Console.WriteLine("No devices.");
      }
      else
      {
        Console.WriteLine("Number of devices: " + routingDevices.Length);
        Console.WriteLine();
        // Records whether any switch-selected report ran, so the default summary is printed only
        // when none did.
        var printed = false;
        var verbose = arguments.ArgumentIsPresent(verboseArgument.Name);
        var zero = arguments.ArgumentIsPresent(zeroArgument.Name);
        // Reports run in the order of these checks, not in the order the switches appear on the
        // command line. Several switches in one call print several reports one after another.
        if (arguments.ArgumentIsPresent(txArgument.Name))
        {
          TxChannelsPrinter.Print(routingDevices, verbose);
          printed = true;
        }

        if (arguments.ArgumentIsPresent(rxArgument.Name))
        {
          RxChannelsPrinter.Print(routingDevices, verbose);
          printed = true;
        }

        if (arguments.ArgumentIsPresent(connectionsArgument.Name))
        {
          DeviceConnectionsPrinter.Print(routingDevices, verbose);
          printed = true;
        }

        if (arguments.ArgumentIsPresent(sampleRateArgument.Name))
        {
          BookmarkAttribute.BuildAssistant(routingDevices, verbose);
          printed = true;
        }

        if (arguments.ArgumentIsPresent(versionsArgument.Name))
        {
          PathStream.FreeCondition(routingDevices, verbose);
          printed = true;
        }

        if (arguments.ArgumentIsPresent(manufacturerArgument.Name))
        {
          ReferenceConverter.FreeCondition(routingDevices, verbose);
          printed = true;
        }

        if (arguments.ArgumentIsPresent(vlanArgument.Name))
        {
          DatabaseEditor.FindStore(routingDevices, verbose);
          printed = true;
        }

        if (arguments.ArgumentIsPresent(queryArgument.Name))
        {
          ViewManager.FindStore(routingDevices, verbose);
          printed = true;
        }

        if (arguments.ArgumentIsPresent(staleArgument.Name))
        {
          // The zero flag is forwarded so this report can reset the stale information it prints.
          FileToken.JoinCommand(routingDevices, verbose, zero);
          printed = true;
        }

        if (arguments.ArgumentIsPresent(changeArgument.Name))
        {
          PackageHelper.FindStore(routingDevices, verbose, zero);
          printed = true;
        }

        if (arguments.ArgumentIsPresent(preferredArgument.Name))
        {
          RegistryStack.FindStore(routingDevices, verbose);
          printed = true;
        }

        if (arguments.ArgumentIsPresent(syncExternalArgument.Name))
        {
          PageHelper.FindStore(routingDevices, verbose);
          printed = true;
        }

        // Default output when no report switch was given, still honouring the verbose flag.
        if (!printed)
        {
          MenuInvoker.JoinCommand(routingDevices, verbose);
        }
      }
    }

    /// <summary>
    /// Holds the filter text in a field so that Matches can be passed as a method group to Where.
    /// AttachOptions fills the field through an out parameter.
    /// </summary>
    private sealed class NameFilter
    {
      public string Text;

      internal bool Matches(RoutingDevice device)
      {
        // This is a case-insensitive substring match on either the display name or the actual
        // name, so "mix" matches "Mixer-1". An empty Text matches every device, because
        // IndexOf("") returns 0. The cast throws if a device is not a SolteRen.Routing.Device.
        return ((SolteRen.Routing.Device)device).Names.Name
                 .IndexOf(Text, StringComparison.OrdinalIgnoreCase) >= 0 ||
               ((SolteRen.Routing.Device)device).Names.ActualName
                 .IndexOf(Text, StringComparison.OrdinalIgnoreCase) >= 0;
      }
    }

    /// <summary>
    /// Returns a new array for each call, filtered and sorted. It can be empty, which _Execute
    /// checks for.
    /// </summary>
    public static RoutingDevice[] AttachOptions(UserArgumentValues arguments)
    {
      var nameFilter = new NameFilter();
      var enumerable = RoutingDevice.GetAllRoutingDevices().AsEnumerable();
      // The out argument writes straight into nameFilter.Text. The filter is attached only when
      // the argument is present.
      if (arguments.GetValueForArgument(nameArgument.Name, out nameFilter.Text))
      {
        // Where is lazy, but Text is already set here, before ToArray enumerates the sequence.
        enumerable = enumerable.Where(nameFilter.Matches);
      }

      // Sorting uses Names.ToString() with the natural-order comparer, so the printed order comes
      // from the displayed names. Every device is again cast to SolteRen.Routing.Device. ToArray
      // runs the filter and sort exactly once and gives _Execute a fixed Length to report.
      return enumerable
        .OrderBy(device => ((SolteRen.Routing.Device)device).Names.ToString(), NaturalSortComparer.Ascending)
        .ToArray();
    }
  }
}
