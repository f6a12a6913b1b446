/*
 * Base for ICommand components that have no interpreter entry: reading Cmd throws
 * NotSupportedException.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics;

namespace LiveDanteExpansion.DualDomain
{
    abstract class NonInteractiveCommand : ICommand
    {
        #region ICommand Members

        CmdBase ICommand.Cmd
        {
            get { throw new NotSupportedException(); }
        }

        #endregion
    }
}
