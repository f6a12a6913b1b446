/*
 * Abstract base that implements IConsoleIOCommand explicitly, but its Cmd getter always throws
 * NotSupportedException, so it provides no command.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.ConsoleIO.Diagnostics;

namespace ConsoleIO
{
    abstract class ActionContext : IConsoleIOCommand
    {
        protected ActionContext()
        {
        }

        CmdBase PRIRORA.ConsoleIO.Diagnostics.IConsoleIOCommand.Cmd
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }
}
