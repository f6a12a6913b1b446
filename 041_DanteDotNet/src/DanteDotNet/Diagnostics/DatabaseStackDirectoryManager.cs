/*
 * Groups subscription-related commands into one command level named SUBscriptions. The level and
 * its six child commands are built once in the constructor, and the Cmd property returns that same
 * instance on each read. Each child's Cmd is read only once, here.
 */
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.CmdInterp;
using ConMon = PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class DatabaseStackDirectoryManager : ConMon.Command
    {
        internal DatabaseStackDirectoryManager()
        {
            this.commandLevel = new CmdLevel("SUBscriptions", "Commands that configure subscriptions");
            this.commandLevel.AddCmd(new BookmarkDesignerDirectoryManager().Cmd);
            this.commandLevel.AddCmd(new ActionSerializerDirectoryManager().Cmd);
            this.commandLevel.AddCmd(new ConMonPrintDeviceCommand().Cmd);
            this.commandLevel.AddCmd(new ConMonPrintGlobalCommand().Cmd);
            this.commandLevel.AddCmd(new ConMonSubscribeCommand().Cmd);
            this.commandLevel.AddCmd(new ConMonUnsubscribeCommand().Cmd);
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
