namespace PRIRORA.DanteDotNet.Diagnostics
{
  using System;
  using System.Linq;

  using PRIRORA.CmdInterp;

  using PRIRORA.DanteDotNet.Diagnostics.Routing;

  using PRIRORA.DanteDotNet.Routing;

  using FacadeRoutingDevice = SolteRen.Routing.Device;

  /// <summary>
  /// Provides additional methods to support diagnostics commands for devices.
  /// </summary>
  internal sealed class DriveHelper : Command
  {
    /// <summary>
    /// Optional argument to filter printouts by the device name.
    /// </summary>
    private static readonly Argument nameFilter = new OptionalArgument(
      "name",
      "Partial name filter.");

    /// <summary>
    /// TX channels switch.
    /// </summary>
    private static readonly Argument txSwitch = new SwitchArgument(
      't',
      "TX",
      "Print information about the device's TX channels.");

    /// <summary>
    /// RX channels switch.
    /// </summary>
    private static readonly Argument rxSwitch = new SwitchArgument(
      'r',
      "RX",
      "Print information about the device's RX channels.");

    /// <summary>
    /// Connections switch.
    /// </summary>
    private static readonly Argument connectionsSwitch = new SwitchArgument(
      'c',
      "connections",
      "Print information about the device's network connections to the local host and its adapters.");

    /// <summary>
    /// Sample rate switch.
    /// </summary>
    private static readonly Argument sampleRateSwitch = new SwitchArgument(
      's',
      "samplerate",
      "Print information about each device's sample rate status.");

    /// <summary>
    /// Manufacturer versions switch.
    /// </summary>
    private static readonly Argument manufacturerSwitch = new SwitchArgument(
      'm',
      "manf",
      "Print information about each device's manufacturer versions status.");

    /// <summary>
    /// VLAN configuration switch.
    /// </summary>
    private static readonly Argument vlanSwitch = new SwitchArgument(
      'l',
      "vlan",
      "Print information about each device's switch VLAN configuration.");

    /// <summary>
    /// Verbose output switch.
    /// </summary>
    private static readonly Argument verboseSwitch = new SwitchArgument(
      'v',
      "verbose",
      "Print verbose information instead of summaries.");

    /// <summary>
    /// Query-Status switch.
    /// </summary>
    private static readonly Argument querySwitch = new SwitchArgument(
      'q',
      "query",
      "Print Query-Status information for each device.");

    /// <summary>
    /// Mark stale switch.
    /// </summary>
    private static readonly Argument staleSwitch = new SwitchArgument(
      'a',
      "stale",
      "Print mark stale information for each device.");

    /// <summary>
    /// Change flag switch.
    /// </summary>
    private static readonly Argument changeSwitch = new SwitchArgument(
      'h',
      "change",
      "Print change flag information for each device.");

    /// <summary>
    /// Zero (reset) switch.
    /// </summary>
    private static readonly Argument zeroSwitch = new SwitchArgument(
      'z',
      "zero",
      "Zero (reset) specified information for each device.");

    /// <summary>
    /// Gets the command for this helper.
    /// </summary>
    public override Cmd Cmd
    {
      // Builds a new Cmd on every read; the argument objects are static, so each instance
      // registers the same argument definitions.
      get
      {
        return new Cmd(
          "Devices",
          "Print information about all devices to which connections have been opened.",
          this.Run,
          nameFilter,
          txSwitch,
          rxSwitch,
          connectionsSwitch,
          sampleRateSwitch,
          manufacturerSwitch,
          vlanSwitch,
          verboseSwitch,
          querySwitch,
          staleSwitch,
          changeSwitch,
          zeroSwitch);
      }
    }

    /// <summary>
    /// Runs the command.
    /// </summary>
    /// <param name="argumentValues">
    /// Argument values for the command.
    /// </param>
    private void Run(UserArgumentValues argumentValues)
    {
      // Selection happens before any switch is checked, so the name filter applies to every
      // printout, including the default summary.
      var devices = DeploySelection(argumentValues);

      // An empty selection, whether no devices are open or the filter matched none, prints only
      // this line and skips every printer, so zero is never acted on.
      if (devices.Length == 0)
      {
        Console.WriteLine("No devices.");
        return;
      }

      Console.WriteLine("Number of devices: " + devices.Length);
      Console.WriteLine();

      // Records whether any switch produced output; the default summary below runs only when none
      // did.
      var anyDiagInfoPrinted = false;
      var verbose = argumentValues.ArgumentIsPresent(verboseSwitch.Name);
      // Zero is passed only to the stale and change printers; with any other switch alone it has
      // no effect.
      var zero = argumentValues.ArgumentIsPresent(zeroSwitch.Name);

      // Switches are independent and printed in this fixed order, so several switches give several
      // tables one after another for the same device array.
      if (argumentValues.ArgumentIsPresent(txSwitch.Name))
      {
        TxChannelsPrinter.Print(devices, verbose);
        anyDiagInfoPrinted = true;
      }

      if (argumentValues.ArgumentIsPresent(rxSwitch.Name))
      {
        RxChannelsPrinter.Print(devices, verbose);
        anyDiagInfoPrinted = true;
      }

      if (argumentValues.ArgumentIsPresent(connectionsSwitch.Name))
      {
        DeviceConnectionsPrinter.Print(devices, verbose);
        anyDiagInfoPrinted = true;
      }

      if (argumentValues.ArgumentIsPresent(sampleRateSwitch.Name))
      {
        DirectoryLayout.EnableQueue(devices, verbose);
        anyDiagInfoPrinted = true;
      }

      if (argumentValues.ArgumentIsPresent(manufacturerSwitch.Name))
      {
        BuilderSite.InsertXmlFile(devices, verbose);
        anyDiagInfoPrinted = true;
      }

      if (argumentValues.ArgumentIsPresent(vlanSwitch.Name))
      {
        AssistantDesigner.ExtractControl(devices, verbose);
        anyDiagInfoPrinted = true;
      }

      if (argumentValues.ArgumentIsPresent(querySwitch.Name))
      {
        BookmarkDictionary.ExtractControl(devices, verbose);
        anyDiagInfoPrinted = true;
      }

      if (argumentValues.ArgumentIsPresent(staleSwitch.Name))
      {
        // With zero present, this call also receives the reset request for the stale information
        // it prints.
        PartitionConverter.JoinCondition(devices, verbose, zero);
        anyDiagInfoPrinted = true;
      }

      if (argumentValues.ArgumentIsPresent(changeSwitch.Name))
      {
        DiskHelper.ExtractControl(devices, verbose, zero);
        anyDiagInfoPrinted = true;
      }

      // Any diagnostic switch suppresses the default summary, so verbose alone still reaches the
      // summary below.
      if (anyDiagInfoPrinted)
      {
        return;
      }

      // Default output when no diagnostic switch was given, shown in summary or verbose form.
      ProcessType.InsertXmlFile(devices, verbose);
    }

    /// <summary>
    /// Gets the selection of devices as indicated by the argument values.
    /// </summary>
    /// <param name="argumentValues">
    /// The argument values.
    /// </param>
    /// <returns>
    /// The selection of devices.
    /// </returns>
    public static RoutingDevice[] DeploySelection(UserArgumentValues argumentValues)
    {
      // A fresh matcher per call keeps the filter text out of shared state between command runs.
      var partialNameMatch = new PartialNameMatch();

      var selection = RoutingDevice.All.AsEnumerable();

      // The out parameter writes the filter text straight into the matcher field; the Where clause
      // is added only when a name was supplied.
      if (argumentValues.GetValueForArgument(nameFilter.Name, out partialNameMatch.partialName))
      {
        selection = selection.Where(partialNameMatch.Matches);
      }

      // Materialised once so every printer sees the same snapshot and the Where filter is not
      // re-run per printout.
      return selection.ToArray();
    }

    /// <summary>
    /// Provides partial name match by-value.
    /// </summary>
    private sealed class PartialNameMatch
    {
      /// <summary>
      /// The string to match in device names.
      /// </summary>
      public string partialName;

      /// <summary>
      /// Determines if the device name or actual name contains the partial name.
      /// </summary>
      /// <param name="device">
      /// The device to test.
      /// </param>
      /// <returns>
      /// True if the device matches; false otherwise.
      /// </returns>
      internal bool Matches(RoutingDevice device)
      {
        // Contains is ordinal and case-sensitive, so "mix" does not match "Mixer". Both Name and
        // ActualName are tried, and either one matching selects the device. The cast assumes every
        // RoutingDevice here is a facade device, and an invalid cast throws.
        return ((FacadeRoutingDevice)device).Names.Name.Contains(this.partialName) || ((FacadeRoutingDevice)device).Names.ActualName.Contains(this.partialName);
      }
    }
  }
}
