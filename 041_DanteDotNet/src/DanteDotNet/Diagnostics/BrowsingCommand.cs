using System.ComponentModel.Composition;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// The top-level BROWsing command group.
    /// </summary>
    [Export(typeof(ICommand))]
    internal sealed class BrowsingCommand : ICommand
    {
        private readonly CmdLevel _browsing;

        /// <summary>
        /// Constructor
        /// </summary>
        public BrowsingCommand()
        {
            // The five child commands are registered in this order under one Browsing level.
            _browsing = new CmdLevel("Browsing", "Browsing commands");
            _browsing.AddCmd(new BrowsingDelayCommand().Cmd);
            _browsing.AddCmd(new DevicesCommand().Cmd);
            _browsing.AddCmd(new RediscoverCommand().Cmd);
            _browsing.AddCmd(new RestartCommand().Cmd);
            _browsing.AddCmd(new SummaryCommand().Cmd);
        }

        /// <summary>
        /// Implementation of the ICommand.AddToLevel method.
        /// This method adds the command object to the command level at which it should
        /// appear and adds the args to the argument table.
        /// </summary>
        /// <param name="level">The Level  object.</param>
        public void AddToLevel(CmdLevel level)
        {
            // Only the Browsing level is added; its children are reached through it.
            level.AddCmd(_browsing);
        }
    }
}
