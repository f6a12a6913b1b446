namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using PRIRORA.CmdInterp;

    /// <summary>
    /// Represents types that can be added to a command
    /// </summary>
    public interface IOfflineSetupCommand
    {
        /// <summary>
        /// Called once when the command level is composed; the returned CmdBase is added as a
        /// subcommand.
        /// </summary>
        CmdBase BuildCmd();
    }
}
