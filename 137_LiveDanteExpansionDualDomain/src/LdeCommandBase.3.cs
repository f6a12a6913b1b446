namespace LiveDanteExpansion.DualDomain
{
    using System;
    using PRIRORA.CmdInterp;
    using PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics;

    /// <summary>
    /// <see cref="ICommand"/> base class.
    /// </summary>
    internal abstract class LdeCommandBase : ICommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LdeCommandBase"/> class.
        /// </summary>
        protected LdeCommandBase()
        {
            // Nothing to do.
        }

        /// <inheritdoc/>
        CmdBase ICommand.Cmd => throw new NotSupportedException();
    }
}
