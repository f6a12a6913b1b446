/*
 * Groups the four send commands under a command level named SEND, built once in the constructor.
 * The broadcast and status entries go through the shared monitoring-message base, while control
 * and identify send control messages to a named device.
 */
using PRIRORA.CmdInterp;
using ConMon = PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class PluginSiteDirectoryManager : ConMon.Command
    {
        internal PluginSiteDirectoryManager()
        {
            this.commandLevel = new CmdLevel("SEND", "Commands that send ConMon messages.");
            this.commandLevel.AddCmd(new ConMonSendBroadcastCommand().Cmd);
            this.commandLevel.AddCmd(new ConMonSendControlCommand().Cmd);
            this.commandLevel.AddCmd(new ConMonIdentifyCommand().Cmd);
            this.commandLevel.AddCmd(new ConMonSendStatusCommand().Cmd);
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
