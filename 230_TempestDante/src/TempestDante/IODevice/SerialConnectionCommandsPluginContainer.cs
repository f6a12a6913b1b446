/*
 * Builds a "SerialConnection" command level and registers the Status, GetCmd, SetCmd, Connect and
 * Disconnect commands on it, all bound to one driver.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Wrapper class to register SerialConnection plugin commands
    /// </summary>
    internal class SerialConnectionCommandsPluginContainer
    {
        internal SerialConnectionCommandsPluginContainer(TextFileMethodTree serialConnectionDriver)
        {
            // The field must be set first, because each command constructor reads the CmdLevel
            // property, which returns this field.
            cmdLevel = new CmdLevel("SerialConnection", "Diagnostics for the SerialConnection on the device.");
            // These objects are not stored here; the delegates held by their registered commands
            // keep them alive.
            new StatusCommand(serialConnectionDriver, CmdLevel);
            new GetCmdCommand(serialConnectionDriver, CmdLevel);
            new SetCmdCommand(serialConnectionDriver, CmdLevel);
            new ConnectCommand(serialConnectionDriver, CmdLevel);
            new DisconnectCommand(serialConnectionDriver, CmdLevel);
        }

        private readonly CmdLevel cmdLevel;

        public CmdLevel CmdLevel => cmdLevel;
    }
}
