/*
 * Implements the diagnostic PARAM command, which reads or writes the parameters of a device on a
 * MADI port. The constructor builds the Cmd from the host and port arguments plus the shared
 * standard parameter arguments, and binds OnCommand as its handler. OnCommand validates the range
 * and port numbers and finds the port through the base class. It then hands the arguments and the
 * port's first hosted device to DeviceParameterCommand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice.Parameter;
using PRIRORA.UtilsLib;

namespace PRIRORA.BulkIO.Diagnostics
{
  /// <summary>
  /// Command that gets or sets the values of device's parameters.
  /// </summary>
  [Export(typeof(CommandBase))]
  sealed class FunctionToken : CommandBase
  {
    [ImportingConstructor]
    private FunctionToken()
    {
      _cmd = new Cmd(@"PARAM", @"Gets/sets values of parameters of devices on MADI ports.", OnCommand, Arguments.ToArray());
    }

    public override Cmd Cmd => _cmd;

    #region Member variables

    private readonly Cmd _cmd;
    #endregion
    #region Methods

    /// <summary>
    /// Enumerates the parameters of the command.
    /// </summary>
    /// <value>Parameters of the command.</value>
    [NotNull]
    private static IEnumerable<Argument> Arguments
    {
      get
      {
        // Builds a new sequence on every read, joining the mandatory host and port arguments with
        // DeviceParameterCommand.StandardArguments; the constructor reads it once and copies it
        // with ToArray.
        return new IEnumerable<Argument>[]{new [] {MandatoryHostArgument, MandatoryPortArgument}, DeviceParameterCommand.StandardArguments}.Flatten();
      }
    }

    /// <summary>
    /// Gets or sets the values of parameters of the first device hosted on the specified MADI port.
    /// </summary>
    /// <param name="arguments">The arguments of the command.</param>
    private void OnCommand([NotNull] UserArgumentValues arguments)
    {
      try
      {
        int portRangeNumber;
        arguments.GetInt32ValueForArgument(MandatoryHostArgument.Name, out portRangeNumber);
        // Negative numbers are rejected before any lookup; for example, -1 prints "Invalid range
        // number -1." and nothing else runs.
        if (portRangeNumber < 0)
        {
          Console.WriteLine(@"Invalid range number {0}.", portRangeNumber);
          return;
        }
        int portNumber;
        arguments.GetInt32ValueForArgument(MandatoryPortArgument.Name, out portNumber);
        if (portNumber < 0)
        {
          Console.WriteLine(@"Invalid port number {0}.", portNumber);
          return;
        }
        var madiPort = GetMadiPort(portRangeNumber, portNumber);
        if (madiPort is null)
        {
          Console.WriteLine(@"Failed to find port {0} in object with range number {1}.", portNumber, portRangeNumber);
          return;
        }
        // Copying to an array makes the emptiness check and the index below read the same
        // snapshot. Only element 0 is passed on, so any other hosted devices are ignored.
        var hostedDevices = madiPort.DevicesHost.HostedDevices.ToArray();
        if (hostedDevices.Length == 0)
        {
          Console.WriteLine(@"No devices on {0}", madiPort);
          return;
        }
        var deviceDriverBase = hostedDevices[0];
        DeviceParameterCommand.Execute(arguments, deviceDriverBase);
      }
      catch (Exception exception)
      {
        Console.WriteLine("Encountered an error getting/setting device parameter values: {0}", exception.Message);
      }
    }

    #endregion
  }
}
