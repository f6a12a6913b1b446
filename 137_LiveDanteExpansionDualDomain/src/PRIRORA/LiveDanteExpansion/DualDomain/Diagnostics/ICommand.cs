using PRIRORA.CmdInterp;

namespace PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics
{
    /// <summary>
    /// Exposes a console command.
    /// </summary>
    public interface ICommand
    {
        /// <summary>The command interpreter base instance.</summary>
        CmdBase Cmd { get; }
    }
}
