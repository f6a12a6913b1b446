/*
 * Registers a Connect command on a given command level and, when it runs, connects the shared
 * device to the address and port given by the -a and -p switches. Either one falls back to the
 * value the device already holds. Any existing connection is dropped first, and the target is
 * written to the device before Connect is called.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.TempestDante.IODevice
{
  internal sealed class ConnectCommand : SerialConnectionPluginCommand
  {
    public const string AddressLongFlag = "serverAddress";
    public const string PortLongFlag = "serverPort";
    private static readonly SwitchValueArgument AddressFlag = new SwitchValueArgument('a', AddressLongFlag, "Address of the Server");
    private static readonly SwitchValueArgument PortFlag = new SwitchValueArgument('p', PortLongFlag, "Port of the Server");

    public ConnectCommand(StoreServiceDirectoryManager device, CmdLevel cmdLevel)
        : base(device)
    {
      cmdLevel.AddCmd(new Cmd("Connect", "Attempt to make a serial connection.", Connect, AddressFlag, PortFlag));
    }

    private void Connect(UserArgumentValues args)
    {
      // The long flag names are the keys for reading switch values, so an absent -a keeps the
      // device's current address.
      if (!args.GetValueForArgument(AddressLongFlag, out string currentAddressToConnectTo))
      {
        currentAddressToConnectTo = _device.ConnectionAddress;
      }

      // A port that is absent or is not an integer, such as "-p abc", falls back to the stored
      // port without any message.
      if (!args.GetValueForArgument(PortLongFlag, out string str) || !int.TryParse(str, out int currentPortToConnectTo))
      {
        currentPortToConnectTo = _device.ConnectionPort;
      }

      if (_device.IsConnected)
      {
        Console.WriteLine("Disconnecting from {0}:{1}", _device.ConnectionAddress, _device.ConnectionPort);
        _device.ProcessDirectoryAndReplaceDomain.Disconnect(reconnect: false);
      }

      Console.WriteLine("Connecting to {0}:{1}.", currentAddressToConnectTo, currentPortToConnectTo);
      _device.ConnectionAddress = currentAddressToConnectTo;
      _device.ConnectionPort = currentPortToConnectTo;
      _device.ProcessDirectoryAndReplaceDomain.Connect(currentAddressToConnectTo, currentPortToConnectTo);
    }
  }
}
