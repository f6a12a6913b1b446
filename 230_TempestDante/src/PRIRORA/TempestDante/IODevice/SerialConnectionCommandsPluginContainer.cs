/*
 * Builds the SerialConnection command level for one device and creates its five serial commands
 * against it; the shown commands register themselves in their constructors.
 */
using PRIRORA.CmdInterp;
using System.IO.Ports;

namespace PRIRORA.TempestDante.IODevice
{
  internal class SerialConnectionCommandsPluginContainer
  {
    private readonly CmdLevel _cmdLevel;

    internal SerialConnectionCommandsPluginContainer(StoreServiceDirectoryManager device)
    {
      this._cmdLevel = new CmdLevel("SerialConnection", "Diagnostics for the SerialConnection on the device.");
      // The field has to be set first, because the CmdLevel property passed to each command reads
      // it.
      new StatusCommand(device, CmdLevel);
      new GetCmdCommand(device, CmdLevel);
      new SetCmdCommand(device, CmdLevel);
      new ConnectCommand(device, CmdLevel);
      new DisconnectCommand(device, CmdLevel);
    }

    public CmdLevel CmdLevel => this._cmdLevel;
  }
}
