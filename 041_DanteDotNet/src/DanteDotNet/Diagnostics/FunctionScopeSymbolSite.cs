/*
 * Groups four message-sending commands under a SEND command level, which is built once in the
 * constructor and returned unchanged by Cmd so that they appear as its subcommands.
 */
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class FunctionScopeSymbolSite : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
    {
        private readonly CmdLevel level;

        internal FunctionScopeSymbolSite()
        {
            level = new CmdLevel(
                    keyword: "SEND",
                    description: "Commands that send ConMon messages.");
            level.AddCmd(new BroadcastCommand().Cmd);
            level.AddCmd(new SendControlCommand().Cmd);
            level.AddCmd(new IdentifyCommand().Cmd);
            level.AddCmd(new StatusCommand().Cmd);
        }

        public override CmdBase Cmd => level;
    }
}
