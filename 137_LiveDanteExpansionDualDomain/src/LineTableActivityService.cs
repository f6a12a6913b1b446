/*
 * Abstract ICommand whose explicitly implemented Cmd property always throws NotSupportedException,
 * so reading Cmd through the interface fails.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System;

    using PRIRORA.CmdInterp;

    using PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics;

    internal abstract class LineTableActivityService : ICommand
    {
        CmdBase ICommand.Cmd
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }
}
