/*
 * Registers a GetCmd command that takes one mandatory parameter name and, when run, passes that
 * string unchanged to the device's SendGetMessage; the command prints nothing itself.
 */
using System.IO.Ports;
using PRIRORA.CmdInterp;
using PRIRORA;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.TempestDante.IODevice
{
  internal sealed class GetCmdCommand : SerialConnectionPluginCommand
  {
    private static readonly MandatoryArgument ParameterArgument = new MandatoryArgument("parameter", "Parameter to query");

    public const string ParameterArgumentName = "parameter";

    public GetCmdCommand(StoreServiceDirectoryManager device, CmdLevel cmdLevel)
        : base(device)
    {
      cmdLevel.AddCmd(new Cmd("GetCmd", "Send a Get Command to the serial connection. (Response data should be on SerialConnection Verbose trace)", SendGetCommand, ParameterArgument));
    }

    private void SendGetCommand(UserArgumentValues args)
    {
      // If the parser supplied no value, the command returns without sending anything.
      if (!args.GetValueForArgument(ParameterArgumentName, out string parameter))
        return;

      _device.SendGetMessage(parameter);
    }
  }
}
