/*
 * Implements the PARAM console command, which gets or sets parameter values on the device hosted
 * on a MADI port. Run reads the host and port numbers and rejects negative values. It then finds
 * the port and passes the arguments, together with the first hosted device, to
 * DeviceParameterCommand.Execute.
 */
namespace BulkIO;

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.UtilsLib;

[Export(typeof(CommandBase))]
internal sealed class CmdPar : CommandBase
{
  private readonly Cmd cmd;

  [ImportingConstructor]
  private CmdPar() => cmd = new Cmd("PARAM", "Gets/sets values of parameters of devices on MADI ports.", Run, Arguments.ToArray());

  public override Cmd Cmd => cmd;

  /// <summary>
  /// Host and port come first, followed by the standard parameter arguments that
  /// DeviceParameterCommand defines.
  /// </summary>
  private static IEnumerable<Argument> Arguments => Enumerables.Flatten(new Argument[] { MandatoryHostArgument, MandatoryPortArgument }, DeviceParameterCommand.StandardArguments);

  private void Run(UserArgumentValues arguments)
  {
    try
    {
      // Range and port are only checked for being negative; a port that does not exist is reported
      // after the GetMadiPort lookup.
      arguments.GetInt32ValueForArgument(MandatoryHostArgument.Name, out var range);
      if (range < 0)
      {
        Console.WriteLine("Invalid range number {0}.", range);
        return;
      }

      arguments.GetInt32ValueForArgument(MandatoryPortArgument.Name, out var port);
      if (port < 0)
      {
        Console.WriteLine("Invalid port number {0}.", port);
        return;
      }

      var madiPort = GetMadiPort(range, port);
      if (madiPort is null)
      {
        Console.WriteLine("Failed to find port {0} in object with range number {1}.", port, range);
        return;
      }

      var devices = madiPort.DevicesHost.HostedDevices.ToArray();
      if (devices.Length == 0)
      {
        Console.WriteLine("No devices on {0}", madiPort);
        return;
      }

      // Only the first hosted device is used, even when the port hosts several.
      var device = devices[0];
      DeviceParameterCommand.Execute(arguments, device);
    }
    catch (Exception e)
    {
      Console.WriteLine("Encountered an error getting/setting device parameter values: {0}", e.Message);
    }
  }
}
