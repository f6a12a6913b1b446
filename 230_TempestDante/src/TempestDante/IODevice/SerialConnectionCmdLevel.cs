/*
 * Builds a "SerialConnection" command level holding the status, get, set, connect and disconnect
 * commands for one serial connection host; the caller adds CmdLevel to a parent level.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using PRIRORA.CmdInterp;

    internal class SerialConnectionCmdLevel
    {
        private readonly CmdLevel cmdLevel;

        internal SerialConnectionCmdLevel(NodeListOutlineAttribute serialConnectionHost)
        {
            this.cmdLevel = new CmdLevel("SerialConnection", 
                "Diagnostics for the SerialConnection on the device.");

            // Each command adds itself to the level in its constructor, so the created objects
            // need not be kept.
            new SerialPortCmdStatus(serialConnectionHost, this.CmdLevel);
            new SerialPortCmdGet(serialConnectionHost, this.CmdLevel);
            new SerialPortCmdSet(serialConnectionHost, this.CmdLevel);
            new SerialPortCmdConnect(serialConnectionHost, this.CmdLevel);
            new SerialPortCmdDisconnect(serialConnectionHost, this.CmdLevel);
        }

        public CmdLevel CmdLevel => this.cmdLevel;
    }
}
