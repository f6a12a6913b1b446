using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Console commands for browsing Dante devices
    /// </summary>
    [Export(typeof(PRIRORA.DanteDotNet.Diagnostics.ICommand))]
    internal sealed class BrowsingCommands : PRIRORA.DanteDotNet.Diagnostics.ICommand
    {
        /// <summary>
        /// Built once in the constructor and reused for every level this group is added to.
        /// </summary>
        private readonly CmdLevel browsingLevel;

        /// <summary>
        /// Creates set of commands for browsing Dante devices
        /// </summary>
        public BrowsingCommands()
        {
            // All browsing commands sit under this one nested level rather than directly in the
            // caller's level.
            this.browsingLevel = new CmdLevel("Browsing", "Browsing commands");

            // Commands are added in this order, which may set their listing order in the level.
            browsingLevel.AddCmd(new DevicesCommand().Cmd);
            browsingLevel.AddCmd(new RediscoverCommand().Cmd);
            browsingLevel.AddCmd(new RestartCommand().Cmd);
            browsingLevel.AddCmd(new SummaryCommand().Cmd);
        }


        /// <summary>
        /// Adds browsing commands to menu level
        /// </summary>
        /// <param name="level">Menu level to be added to</param>
        public void AddToLevel(CmdLevel level)
        {
            // Adds the whole nested level as a single entry of the given level.
            level.AddCmd(this.browsingLevel);
        }

    }
}
