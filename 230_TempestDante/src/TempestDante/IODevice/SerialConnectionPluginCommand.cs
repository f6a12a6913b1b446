/*
 * Holds the driver that each serial connection command acts on; the subclasses use it from their
 * command callbacks.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Base class for SerialConnection plugin commands.
    /// </summary>
    internal abstract class SerialConnectionPluginCommand
    {
        /// <summary>
        /// It is set once in the constructor and shared by all of one command's callbacks.
        /// </summary>
        protected readonly TextFileMethodTree serialConnectionDriver;

        protected SerialConnectionPluginCommand(TextFileMethodTree serialConnectionDriver)
        {
            this.serialConnectionDriver = serialConnectionDriver;
        }
    }
}
