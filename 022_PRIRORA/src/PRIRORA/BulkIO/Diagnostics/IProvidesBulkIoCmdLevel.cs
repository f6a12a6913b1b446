using PRIRORA.CmdInterp;

namespace PRIRORA.BulkIO.Diagnostics
{
    /// <summary>
    /// Interface contract for an object which provide the root command name token for this
    /// assembly.
    /// </summary>
    public interface IProvidesBulkIoCmdLevel
    {
        /// <summary>
        /// Gets the command level for this interface implementation.
        /// </summary>
        CmdLevel CmdLevel { get; }
    }
}
