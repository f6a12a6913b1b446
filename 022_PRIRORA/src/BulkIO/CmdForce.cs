/*
 * Implements the FORCE console command, which places an instance of a named device driver on MADI
 * ports through DeviceManager.ForceDevice. Run requires the device type first. The all switch then
 * takes precedence over host and port, and a host given without a port forces every primary port
 * of that range. Each path turns the type into settings with GetDeviceSettings once and stops
 * quietly if that gives null. Errors from any step are caught and printed.
 */
namespace BulkIO;

using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;

[Export(typeof(CommandBase))]
internal sealed class CmdForce : CommandBase
{
  private readonly Cmd cmd;

  [ImportingConstructor]
  private CmdForce()
  {
    // deviceType is the only mandatory argument; host, port and all are optional, so Run decides
    // which combinations are valid.
    cmd = new Cmd(
      "FORCE",
      "Forces instances of device drivers on I/O ports.",
      Run,
      new MandatoryArgument(
        "deviceType", "Type of device to configure (string - use \"supported\" switch to see valid " + "input)."),
      OptionalHostArgument, OptionalPortArgument, SwitchAllArgument);
  }

  public override Cmd Cmd => cmd;

  private void Run(UserArgumentValues arguments)
  {
    try
    {
      var hasDeviceType = arguments.GetValueForArgument("deviceType", out var deviceType);
      if (!hasDeviceType)
      {
        Console.WriteLine("You must specify the type of device in order to force an instance of the driver.");
        return;
      }

      var all = arguments.ArgumentIsPresent("all");
      // The all switch wins, and any host or port given alongside it is ignored.
      if (all)
      {
        ForceAll(deviceType);
        return;
      }

      var hasRange = arguments.GetInt32ValueForArgument(OptionalHostArgument.Name, out var range);
      if (!hasRange)
      {
        Console.WriteLine("You must specify a port range number or use the \"all\" argument.");
        return;
      }

      var hasPort = arguments.GetInt32ValueForArgument(OptionalPortArgument.Name, out var port);
      if (hasPort)
      {
        ForcePort(range, port, deviceType);
      } else
      {
        ForcePortRange(range, deviceType);
      }
    }
    catch (Exception e)
    {
      Console.WriteLine("Encountered an error forcing devices: {0}", e.Message);
    }
  }

  private void ForcePortRange(int range, string deviceType)
  {
    var portRange = GetMadiPortRange(range);
    if (portRange is null)
    {
      return;
    }

    var settings = GetDeviceSettings(deviceType);
    if (settings is null)
    {
      return;
    }

    foreach (var port in portRange.PrimaryMadiPortDrivers)
    {
      // The message shows the range number and the 1-based port position.
      var location = string.Format("{0}.{1}", range, port.IndexOnHost + 1);
      Console.WriteLine(DeviceManager.ForceDevice(settings, port.GlobalIndex) ? "Forced {0} on {1}." : "Failed to force {0} on {1}.", deviceType, location);
    }
  }

  private void ForcePort(int range, int port, string deviceType)
  {
    var madiPort = GetMadiPort(range, port);
    if (madiPort is null)
    {
      return;
    }

    var settings = GetDeviceSettings(deviceType);
    if (settings is null)
    {
      return;
    }

    // Here the port is shown exactly as the user typed it.
    var location = string.Format("{0}.{1}", range, port);
    Console.WriteLine(DeviceManager.ForceDevice(settings, madiPort.GlobalIndex) ? "Forced {0} on {1}." : "Failed to force {0} on {1}.", deviceType, location);
  }

  private void ForceAll(string deviceType)
  {
    var settings = GetDeviceSettings(deviceType);
    if (settings is null)
    {
      return;
    }

    // SelectMany pairs each primary port with its range so the message can name both. ForceDevice
    // runs as the filter, so every port is forced and only the failures are listed.
    foreach (var location in DeviceManager.MadiPortRangeDrivers
      .SelectMany(static c => c.PrimaryMadiPortDrivers, static (c, p) => new { portRange = c, port = p })
      .Where(p => !DeviceManager.ForceDevice(settings, p.port.GlobalIndex))
      .Select(static p => string.Format("{0}.{1}", p.portRange.GlobalIndex + 1, p.port.IndexOnHost + 1)))
    {
      Console.WriteLine("Failed to force device on {0}.", location);
    }
  }
}
