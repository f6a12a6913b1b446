/*
 * Collects the ConMon diagnostic commands into one Conmon command level and hands it to a command
 * tree. The class is exported as an ICommand for MEF composition. Its constructor builds the level
 * once with ten subcommands, and AddToLevel attaches that same level object under the given root.
 */
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;


namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// This class is used to add the ConMon commands to a command tree.
    /// </summary>
    [Export(typeof(ICommand))]   
    internal class DiagnosticsAPI : ICommand
    {
        #region Constructors (1)

        private DiagnosticsAPI()
        {
            // Each subcommand object is created only to read its Cmd property, and the level keeps
            // the resulting Cmd.
            DiagnosticCommandsCmd = new CmdLevel("Conmon", "ConMon commands");
            DiagnosticCommandsCmd.AddCmd(new ClientStateCommand().Cmd);
            DiagnosticCommandsCmd.AddCmd(new DiagSummaryThreadCommand().Cmd);
            DiagnosticCommandsCmd.AddCmd(new ManagerCommand().Cmd);
            DiagnosticCommandsCmd.AddCmd(new ChannelDirectionsCommand().Cmd);
            DiagnosticCommandsCmd.AddCmd(new ChannelTypesCommand().Cmd);
            DiagnosticCommandsCmd.AddCmd(new ProfilerCommand().Cmd);
            DiagnosticCommandsCmd.AddCmd(new TeltanexSiteDirectoryManager().Cmd);
            DiagnosticCommandsCmd.AddCmd(new LineTreeDirectoryManager().Cmd);
            DiagnosticCommandsCmd.AddCmd(new PluginSiteDirectoryManager().Cmd);
            DiagnosticCommandsCmd.AddCmd(new DatabaseStackDirectoryManager().Cmd);
        }

        #endregion Constructors

        #region Fields (1)

        private readonly CmdLevel DiagnosticCommandsCmd;

        #endregion Fields

        #region ICommand-related Members

        /// <summary>
        /// This is an explicit interface implementation, so it can be reached only through an
        /// ICommand reference.
        /// </summary>
        void ICommand.AddToLevel(CmdLevel root)
        {
            root.AddCmd(DiagnosticCommandsCmd);
        }

        #endregion ICommand-related Members
    }
}
