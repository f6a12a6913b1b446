/*
 * Abstract base for console IO commands. Reading Cmd through IConsoleIOCommand throws
 * NotSupportedException unless a subclass re-implements the interface.
 */
using PRIRORA.CmdInterp;
using PRIRORA.ConsoleIO.Diagnostics;

namespace PRIRORA.ConsoleIO
{
    internal abstract class SelectionSerializer : IConsoleIOCommand
    {
        protected SelectionSerializer()
        {
        }

        CmdBase IConsoleIOCommand.Cmd
        {
            get { throw new System.NotSupportedException(); }
        }
    }
}
