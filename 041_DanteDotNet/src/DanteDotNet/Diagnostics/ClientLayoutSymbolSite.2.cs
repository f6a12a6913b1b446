/*
 * Groups six subscription commands under a SUBscriptions command level, which is built in the
 * constructor and returned by Cmd so that they act as its subcommands.
 */
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class ClientLayoutSymbolSite : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
    {
        private readonly CmdLevel level;

        internal ClientLayoutSymbolSite()
        {
            level = new CmdLevel(
                    keyword: "SUBscriptions",
                    description: "Commands that configure subscriptions");
            level.AddCmd(new ToolbarInvokerSymbolSite().Cmd);
            level.AddCmd(new ContextSymbolSite().Cmd);
            level.AddCmd(new PrintDeviceSubscriptionsCommand().Cmd);
            level.AddCmd(new PrintGlobalSubscriptionsCommand().Cmd);
            level.AddCmd(new SubscribeCommand().Cmd);
            level.AddCmd(new UnsubscribeCommand().Cmd);
        }

        /// <summary>
        /// Returns the same level on every access, whereas the leaf commands build a new Cmd each
        /// time.
        /// </summary>
        public override CmdBase Cmd => level;
    }
}
