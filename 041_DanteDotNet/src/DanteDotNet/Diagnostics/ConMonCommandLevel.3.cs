/*
 * Builds a "Conmon" command level holding the ConMon diagnostic commands and exports it through
 * MEF as an ICommand, so a host can attach it under its own parser. The constructor fills the
 * level once, and AddToLevel then adds that same level object to the parser it is given.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(ICommand))]
    class ConMonCommandLevel : ICommand
    {
        /// <summary>
        /// Adds the level built in the constructor, not a fresh copy, so every caller receives the
        /// same command objects.
        /// </summary>
        public void AddToLevel(CmdLevel commandParser)
        {
            commandParser.AddCmd(level);
        }

        private ConMonCommandLevel()
        {
            this.level = new CmdLevel("Conmon", "ConMon commands");
            this.level.AddCmd(new StateCommand().Cmd);
            this.level.AddCmd(new DiagSummaryThreadCommand().Cmd);
            this.level.AddCmd(new ManagerCommand().Cmd);
            this.level.AddCmd(new MessageDelayCommand().Cmd);
            this.level.AddCmd(new ChannelDirectionCommand().Cmd);
            this.level.AddCmd(new ChannelTypeCommand().Cmd);
            this.level.AddCmd(new ProfilerCommand().Cmd);
            this.level.AddCmd(new TraceCommand().Cmd);
            this.level.AddCmd(new SelectionOptions().Cmd);
            this.level.AddCmd(new AspectToken().Cmd);
            this.level.AddCmd(new FormToken().Cmd);
        }

        private readonly CmdLevel level;
    }
}
