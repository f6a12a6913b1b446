/*
 * Builds the "SerialConnection" command level for one serial-capable driver. The constructors of
 * the Status, GetCmd, SetCmd, Connect and Disconnect commands each register themselves on this
 * level. Callers then attach the level returned by CmdLevel to a parent level.
 */
using PRIRORA.CmdInterp;

namespace PRIRORA.TempestDante.IODevice
{
    internal class SerialConnectionDiagnostics
    {
        private readonly CmdLevel cmdLevel;

        internal SerialConnectionDiagnostics(AssistantStackEditorSerializer deviceDriver)
        {
            this.cmdLevel = new CmdLevel("SerialConnection", "Diagnostics for the SerialConnection on the device.");

            new SerialConnectionStatusCommand(deviceDriver, CmdLevel);
            new SerialConnectionGetCommand(deviceDriver, CmdLevel);
            new SerialConnectionSetCommand(deviceDriver, CmdLevel);
            new SerialConnectionConnectCommand(deviceDriver, CmdLevel);
            new SerialConnectionDisconnectCommand(deviceDriver, CmdLevel);
        }

        public CmdLevel CmdLevel
        {
            get { return cmdLevel; }
        }
    }
}
