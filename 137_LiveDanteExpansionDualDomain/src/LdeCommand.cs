/*
 * Abstract base for the dual-domain LDE commands. Reading Cmd through ICommand on this base throws
 * NotSupportedException, so a usable command needs its own ICommand.Cmd.
 */
namespace LiveDanteExpansion.DualDomain
{
    using PRIRORA.CmdInterp;
    using PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics;

    /// <summary>
    /// Dual Domain LDE commands.
    /// </summary>
    internal abstract class LdeCommand : ICommand
    {
        #region Methods

        CmdBase ICommand.Cmd
        {
            get
            {
                throw new System.NotSupportedException();
            }
        }

        #endregion
    }
}
