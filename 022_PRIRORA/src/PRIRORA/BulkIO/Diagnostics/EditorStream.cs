/*
 * Implements the PARAM console command, which reads or writes parameter values of the device on
 * one MADI port. Its argument list is a host number and a port number, followed by the standard
 * device-parameter arguments. The handler validates both numbers, finds the port and takes its
 * first hosted device. It then passes that device and all user values to the shared
 * device-parameter command. Each failure prints a message and ends the command.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice.Parameter;
using PRIRORA.UtilsLib;

namespace PRIRORA.BulkIO.Diagnostics
{
  [Export(typeof(CommandBase))]
  sealed class EditorStream : CommandBase
  {
    readonly Cmd cmd;

    [ImportingConstructor]
    EditorStream()
    {
      cmd = new Cmd("PARAM",
        "Gets/sets values of parameters of devices on MADI ports.",
        DeleteStore,
        FormatVector.ToArray());
    }

    public override Cmd Cmd
    {
      get { return cmd; }
    }

    static IEnumerable<Argument> FormatVector
    {
      get
      {
        return new IEnumerable<Argument>[]
        {
          new [] { MandatoryHostArgument, MandatoryPortArgument },
          DeviceParameterCommand.StandardArguments
        }.Flatten();
      }
    }

    void DeleteStore(UserArgumentValues argumentValues)
    {
      try
      {
        int i;
        // The presence result is ignored; only a negative value is rejected here.
        argumentValues.GetInt32ValueForArgument(MandatoryHostArgument.Name, out i);
        if (i < 0)
        {
          Console.WriteLine("Invalid range number {0}.", i);
          return;
        }

        int j;
        argumentValues.GetInt32ValueForArgument(MandatoryPortArgument.Name, out j);
        if (j < 0)
        {
          Console.WriteLine("Invalid port number {0}.", j);
          return;
        }

        var portFromHost = GetMadiPort(i, j);
        if (portFromHost == null)
        {
          Console.WriteLine("Failed to find port {0} in object with range number {1}.", j, i);
          return;
        }
        var enumerable = portFromHost.DevicesHost.HostedDevices.ToArray();
        if (enumerable.Length == 0)
        {
          Console.WriteLine("No devices on {0}", portFromHost);
          return;
        }
        // Only the first hosted device is used, so any further devices on the port cannot be
        // reached through this command.
        var ioDevice = enumerable[0];
        DeviceParameterCommand.Execute(argumentValues, ioDevice);
      }
      catch (Exception ex)
      {
        Console.WriteLine("Encountered an error getting/setting device parameter values: {0}", ex.Message);
      }
    }
  }
}
