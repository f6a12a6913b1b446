/*
 * Registers a Disconnect command on a given command level; when run, it disconnects without
 * reconnecting, and does nothing at all if the device isn't connected.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.TempestDante.IODevice
{
  internal sealed class DisconnectCommand : SerialConnectionPluginCommand
  {
    public DisconnectCommand(StoreServiceDirectoryManager device, CmdLevel cmdLevel)
        : base(device)
    {
      cmdLevel.AddCmd(new Cmd("Disconnect", "Attempt to destroy a serial connection.", new CmdDelegate(Disconnect)));
    }

    private void Disconnect()
    {
      if (_device.IsConnected)
      {
        Console.WriteLine("Disconnecting from {0}:{1}", _device.ConnectionAddress, _device.ConnectionPort);
        _device.ProcessDirectoryAndReplaceDomain.Disconnect(reconnect: false);
      }
    }
  }
}
