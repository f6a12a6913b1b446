/*
 * Builds a command level named RXMONitoring once in the constructor, adds the Cmd of two other
 * command objects to it, and returns that same level from Cmd on each read.
 */
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.CmdInterp;
using ConMon = PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class LineTreeDirectoryManager : ConMon.Command
    {
        internal LineTreeDirectoryManager()
        {
            this.commandLevel = new CmdLevel("RXMONitoring", "Commands that configure the reception of monitoring messages.");
            this.commandLevel.AddCmd(new BookmarkAttributeDirectoryManager().Cmd);
            this.commandLevel.AddCmd(new PathListDirectoryManager().Cmd);
        }
        public override CmdBase Cmd
        {
            get
            {
                return this.commandLevel;
            }
        }
        private readonly CmdLevel commandLevel;
    }
}
