/*
 * Collects the routing diagnostic commands into one "Routing" command level and exports it through
 * MEF as an ICommand. The constructor creates each command object once, reads its Cmd and adds it
 * to the private level. AddToLevel then attaches that whole level beneath whichever parent level
 * the host passes in.
 */
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// The MEF Export attribute lets a composition container find this class as an ICommand without
    /// a direct reference to it.
    /// </summary>
    [Export(typeof(ICommand))]
    internal sealed class RoutingCommands : ICommand
    {
        private readonly PRIRORA.CmdInterp.CmdLevel m_level;

        /// <summary>
        /// Each Cmd property is read once here, and the Cmd objects it returns belong to this level
        /// from then on.
        /// </summary>
        public RoutingCommands()
        {
            m_level = new CmdLevel("Routing", "Routing commands");
            m_level.AddCmd(new SelectionLayout().Cmd);
            m_level.AddCmd(new ReferenceInvoker().Cmd);
            m_level.AddCmd(new PartitionLoaderSymbolSite().Cmd);
            m_level.AddCmd(new PageEventArgs().Cmd);
            m_level.AddCmd(new SystemResetCommand().Cmd);
            m_level.AddCmd(new DisplayStatsCommand().Cmd);
            m_level.AddCmd(new OpenRemoteCommand().Cmd);
            m_level.AddCmd(new PingCommand().Cmd);
            m_level.AddCmd(new RenameDeviceCommand().Cmd);
            m_level.AddCmd(new RequestsCommand().Cmd);
            m_level.AddCmd(new ResetStatsCommand().Cmd);
            m_level.AddCmd(new RxFlowsCommand().Cmd);
            m_level.AddCmd(new SetSampleRateCommand().Cmd);
            m_level.AddCmd(new SetClockingStatusPreferredMasterCommand().Cmd);
            m_level.AddCmd(new SetClockingStatusSyncExternalCommand().Cmd);
            m_level.AddCmd(new SubscribeCommand().Cmd);
            m_level.AddCmd(new XmlFileConverterSymbolSite().Cmd);
            m_level.AddCmd(new SetRequestLimitCommand().Cmd);
            m_level.AddCmd(new SetVerboseFilterCommand().Cmd);
        }

        /// <summary>
        /// This is an explicit interface implementation, so AddToLevel can be reached only through
        /// an ICommand reference.
        /// </summary>
        void ICommand.AddToLevel(CmdLevel level)
        {
            level.AddCmd(m_level);
        }
    }
}
