/*
 * Abstract ICommand base whose explicit Cmd implementation always throws NotSupportedException.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DualDomainRouting.Diagnostics;

namespace PRIRORA.DualDomainRouting.Diagnostics
{
    internal abstract class ComponentSite : ICommand
    {
        #region ICommand

        CmdBase ICommand.Cmd => throw new NotSupportedException();

        #endregion
    }
}
