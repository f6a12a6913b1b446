/*
 * Implements the CLEAR console command, which removes devices from MADI ports through
 * DeviceManager.ClearDevice. Run checks the arguments in a fixed order: the all switch first, then
 * a required host number, then an optional port that chooses between one port and every primary
 * port of that host's range. Each clear addresses a port by its global index. Any exception from
 * parsing or clearing is printed rather than thrown.
 */
namespace BulkIO;

using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;

[Export(typeof(CommandBase))]
internal sealed class CmdClear : CommandBase
{
  private readonly Cmd cmd;

  [ImportingConstructor]
  private CmdClear()
  {
    cmd = new Cmd("CLEAR", "Clears device(s) from I/O ports.", Run, OptionalHostArgument, OptionalPortArgument, SwitchAllArgument);
  }

  public override Cmd Cmd => cmd;

  private void Run(UserArgumentValues arguments)
  {
    try
    {
      if (arguments.ArgumentIsPresent("all"))
      {
        ClearAll();
        return;
      }

      // Without the all switch a host is required, and a missing host stops the command before any
      // device is touched.
      var hasHost = arguments.GetInt32ValueForArgument(OptionalHostArgument.Name, out var host);
      if (!hasHost)
      {
        Console.WriteLine("You must specify a host number or use the \"all\" argument.");
        return;
      }

      var hasPort = arguments.GetInt32ValueForArgument(OptionalPortArgument.Name, out var port);
      if (hasPort)
      {
        ClearPort(host, port);
      } else
      {
        ClearPortRange(host);
      }
    }
    catch (Exception e)
    {
      Console.WriteLine("Encountered an error clearing devices: {0}", e.Message);
    }
  }

  private void ClearPortRange(int range)
  {
    var portRange = GetMadiPortRange(range);
    if (portRange != null)
    {
      // ClearDevice runs inside the Where filter, so the loop clears every primary port of the
      // range and prints only the ports that fail.
      foreach (var port in portRange.PrimaryMadiPortDrivers.Where(FailsToClear))
      {
        Console.WriteLine("Failed to clear port {0} of range", port.IndexOnHost);
      }
    }
  }

  private void ClearPort(int range, int port)
  {
    var madiPort = GetMadiPort(range, port);
    if (madiPort != null)
    {
      var location = string.Format("{0}.{1}", range, port);
      Console.WriteLine(DeviceManager.ClearDevice(madiPort.GlobalIndex, 0, DeviceCollection.RemovalPolicy.None) ? "Cleared device on {0}." : "Failed to device on {0}.", location);
    }
  }

  private void ClearAll()
  {
    // ClearAll ignores each result, so clearing every port prints nothing, even when a port fails
    // to clear.
    foreach (var port in DeviceManager.MadiPortRangeDrivers.SelectMany(static e => e.PrimaryMadiPortDrivers))
    {
      DeviceManager.ClearDevice(port.GlobalIndex, 0, DeviceCollection.RemovalPolicy.None);
    }
  }

  private bool FailsToClear(PrimaryMadiPortDriver port) => !DeviceManager.ClearDevice(port.GlobalIndex, 0, DeviceCollection.RemovalPolicy.None);
}
