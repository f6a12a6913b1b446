/*
 * Contract for console diagnostics parts that each expose one interpreter command.
 */
using PRIRORA.CmdInterp;

namespace PRIRORA.ConsoleIO.Diagnostics
{
    public interface IConsoleIOCommand
    {
        CmdBase Cmd { get; }
    }
}
