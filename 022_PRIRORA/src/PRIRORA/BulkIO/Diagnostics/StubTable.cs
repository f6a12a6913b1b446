/*
 * Implements the CLEAR diagnostic command, which removes devices from MADI ports through
 * DeviceManager.ClearDevice. OnCommand sends the "all" switch to ClearAllDevices, a host number
 * plus a port to ClearPort, and a host number alone to ClearPortRange. Every clear passes the
 * port's GlobalIndex together with 0 and RemovalPolicy.KnownBadDevice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice.DeviceCollection;

namespace PRIRORA.BulkIO.Diagnostics
{
  /// <summary>
  /// Implements the "CLEAR" command which clears devices from I/O ports.
  /// </summary>
  /// <seealso cref="PRIRORA.BulkIO.Diagnostics.CommandBase" />
  [Export(typeof(CommandBase))]
  sealed class StubTable : CommandBase
  {
    [ImportingConstructor]
    private StubTable()
    {
      const string name = @"CLEAR";
      const string description = @"Clears device(s) from I/O ports.";
      CmdArgsDelegate handle = OnCommand;
      var clearCmdParams = new Argument[] { CommandBase.OptionalHostArgument, OptionalPortArgument, CommandBase.SwitchAllArgument};
      _cmd = new Cmd(name, description, handle, clearCmdParams);
    }

    public override Cmd Cmd => _cmd;

    #region Member variables

    private readonly Cmd _cmd;
    #endregion
    #region Methods
    private void OnCommand([NotNull] UserArgumentValues arguments)
    {
      try
      {
        // "all" is tested first, so it overrides any host or port value given with it.
        if (arguments.ArgumentIsPresent(@"all"))
        {
          ClearAllDevices();
          return;
        }
        int hostNumber;
        // Without "all", the host number is required; the port number then decides between one
        // port and the whole range.
        if (!arguments.GetInt32ValueForArgument(CommandBase.OptionalHostArgument.Name, out hostNumber))
        {
          Console.WriteLine(@"You must specify a host number or use the ""all"" argument.");
          return;
        }
        int portNumber;
        if (arguments.GetInt32ValueForArgument(OptionalPortArgument.Name, out portNumber))
        {
          ClearPort(hostNumber, portNumber);
        }
        else
        {
          ClearPortRange(hostNumber);
        }
      }
      catch (Exception exception)
      {
        Console.WriteLine("Encountered an error clearing devices: {0}", exception.Message);
      }
    }

    private void ClearPortRange(int portRangeNumber)
    {
      var madiPortRange = GetMadiPortRange(portRangeNumber);
      if (madiPortRange != null)
      {
        // Where is lazy: FailsToClear calls ClearDevice for each port only as the foreach
        // enumerates it. The loop therefore clears every port and prints only those whose clear
        // returned false.
        var failedPorts = madiPortRange.PrimaryMadiPortDrivers.Where(FailsToClear);
        foreach (var primaryMadiPortDriver in failedPorts)
        {
          Console.WriteLine("Failed to clear port {0} of range", primaryMadiPortDriver.IndexOnHost);
        }
      }
    }

    private void ClearPort(int portRangeNumber, int portNumber)
    {
      var madiPort = GetMadiPort(portRangeNumber, portNumber);
      // A null port skips the clear and prints nothing further here.
      if (madiPort != null)
      {
        var portName = string.Format("{0}.{1}", portRangeNumber, portNumber);
        var cleared = DeviceManager.ClearDevice(madiPort.GlobalIndex, 0, RemovalPolicy.KnownBadDevice);
        Console.WriteLine(cleared ? "Cleared device on {0}." : "Failed to device on {0}.", portName);
      }
    }

    private void ClearAllDevices()
    {
      var madiPortRangeDrivers = DeviceManager.MadiPortRangeDrivers;
      // Flattens all ranges into one sequence of primary ports. Each port is cleared with no
      // console output, whether or not the clear succeeds.
      var allPorts = madiPortRangeDrivers.SelectMany(GetPortDrivers);
      foreach (var primaryMadiPortDriver in allPorts)
      {
        var cleared = DeviceManager.ClearDevice(primaryMadiPortDriver.GlobalIndex, 0, RemovalPolicy.KnownBadDevice);
      }
    }

    /// <summary>
    /// Returns true when the clear did not succeed, which lets the Where in ClearPortRange keep the
    /// failing ports.
    /// </summary>
    private bool FailsToClear(PrimaryMadiPortDriver portDriver)
    {
      return !DeviceManager.ClearDevice(portDriver.GlobalIndex, 0, RemovalPolicy.KnownBadDevice);
    }

    [NotNull]
    private static IEnumerable<PrimaryMadiPortDriver> GetPortDrivers([NotNull] MadiPortRangeDriver portRange)
    {
      return portRange.PrimaryMadiPortDrivers;
    }

    #endregion
  }
}
