/*
 * Abstract base command whose explicit Cmd property throws NotSupportedException. Reading Cmd
 * through the interface fails unless a subclass re-implements the interface.
 */
using PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics;
using PRIRORA.CmdInterp;
using System;

namespace LiveDanteExpansion.DualDomain
{
    #region Base Commands

    abstract class DockingPaneEventArgsMethodTree : ICommand
    {
        protected DockingPaneEventArgsMethodTree()
        {
        }

        #region ICommand Members

        CmdBase ICommand.Cmd
        {
            get { throw new NotSupportedException(); }
        }

        #endregion
    }

    #endregion
}
