/*
 * Abstract base that implements the diagnostics ICommand interface explicitly, with a Cmd getter
 * that throws NotSupportedException.
 */
using System;
using PRIRORA.CmdInterp;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Provides a base for exporting <see cref="PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics.ICommand"/>s.
    /// </summary>
    internal abstract class CommandExportBase : PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics.ICommand
    {
        protected CommandExportBase()
        {
        }

        CmdBase PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics.ICommand.Cmd
        {
            // Reading Cmd through the interface fails here unless a derived class re-implements
            // ICommand.
            get { throw new NotSupportedException(); }
        }
    }
}
