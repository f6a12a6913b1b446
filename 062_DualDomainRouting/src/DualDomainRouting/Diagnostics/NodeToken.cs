/*
 * Gives ICommand an explicit Cmd that throws NotSupportedException on every read through the
 * interface.
 */
using System;
using PRIRORA.DualDomainRouting.Diagnostics;

namespace DualDomainRouting.Diagnostics
{
    internal abstract class NodeToken : ICommand
    {
        protected NodeToken()
        {
        }

        #region Implementation of ICommand

        PRIRORA.CmdInterp.CmdBase ICommand.Cmd
        {
            get { throw new NotSupportedException(); }
        }

        #endregion
    }
}
