/*
 * Groups two receive-monitoring commands under an RXMONitoring command level, which is built once
 * in the constructor and returned unchanged by Cmd so that they appear as its subcommands.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class PartitionFactorySymbolSite : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
    {
        private readonly CmdLevel level;

        internal PartitionFactorySymbolSite()
        {
            level = new CmdLevel(
                keyword: "RXMONitoring",
                description: "Commands that configure the reception of monitoring messages.");
            level.AddCmd(new ServerProviderSymbolSite().Cmd);
            level.AddCmd(new PaneResolverSymbolSite().Cmd);
        }

        public override CmdBase Cmd => level;

    }
}
