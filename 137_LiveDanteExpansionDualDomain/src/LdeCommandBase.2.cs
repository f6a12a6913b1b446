/*
 * Abstract base for commands implementing ICommand; its explicit Cmd getter throws
 * NotSupportedException on every read.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics;

namespace LiveDanteExpansion.DualDomain
{
    abstract class LdeCommandBase : ICommand
    {
        protected LdeCommandBase()
        {
        }

        CmdBase ICommand.Cmd
        {
            get { throw new NotSupportedException(); }
        }
    }
}
