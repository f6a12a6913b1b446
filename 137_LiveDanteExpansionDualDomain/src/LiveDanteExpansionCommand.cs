/*
 * Abstract ICommand base whose explicitly implemented Cmd always throws NotSupportedException
 * unless a subclass re-implements ICommand.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics;

namespace LiveDanteExpansion.DualDomain
{
    internal abstract class LiveDanteExpansionCommand :
        ICommand
    {
        protected LiveDanteExpansionCommand()
        {
        }

        CmdBase ICommand.Cmd => throw new NotSupportedException();
    }
}
