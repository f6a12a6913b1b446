/*
 * Gathers the ConMon diagnostic commands into one command level and exports it through MEF as an
 * ICommand, so a host that imports ICommand parts can attach the whole group under one of its own
 * levels.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using ICommand = PRIRORA.DanteDotNet.Diagnostics.ICommand;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(ICommand))]
    internal class ConMonCommandLevel : ICommand
    {
        private readonly CmdLevel level;

        /// <summary>
        /// Builds the level once, with eleven sub-commands, each taking the Cmd object of a freshly
        /// made command instance.
        /// </summary>
        private ConMonCommandLevel()
        {
            level = new CmdLevel("Conmon", "ConMon commands");
            level.AddCmd(new StateCommand().Cmd);
            level.AddCmd(new DiagSummaryThreadCommand().Cmd);
            level.AddCmd(new ManagerCommand().Cmd);
            level.AddCmd(new MsgDelayCommand().Cmd);
            level.AddCmd(new ChannelDirectionsCommand().Cmd);
            level.AddCmd(new ChannelTypesCommand().Cmd);
            level.AddCmd(new ProfilerCommand().Cmd);
            level.AddCmd(new TraceCommand().Cmd);
            level.AddCmd(new FunctionDesigner().Cmd);
            level.AddCmd(new TemplateSettings().Cmd);
            level.AddCmd(new StubSite().Cmd);
        }

        /// <summary>
        /// Adds the level built in the constructor rather than a new one, so repeated calls attach
        /// the same instance.
        /// </summary>
        void ICommand.AddToLevel(CmdLevel parent)
        {
            parent.AddCmd(level);
        }
    }
}
