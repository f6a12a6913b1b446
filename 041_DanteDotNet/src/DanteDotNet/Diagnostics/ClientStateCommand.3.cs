/*
 * Shows the state of the process's ConMon client as a one-row console table under the STate
 * command. The handler chain runs from OnStateCmd to DespatchStats, which feeds
 * DanteAPI.ConMonClient into a static column layout shared by every instance of the command.
 */
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class ClientStateCommand : Command
    {
        public ClientStateCommand()
        {
        }

        #region Query for ConMon clients

        public override CmdBase Cmd =>
            new Cmd("STate", "Show client state.", OnStateCmd);

        private void OnStateCmd() => DespatchStats();

        /// <summary>
        /// Each column holds a selector that runs against the client only when Tabulate is called,
        /// so the row shows values as they are at display time. The channel lists and global
        /// subscriptions are flattened to text with AsString.
        /// </summary>
        private static readonly Tabulator<Client> clientTable =
            new Tabulator<Client>(new ColumnDefinition<Client>("name", c => c.Name),
                                  new ColumnDefinition<Client>("state", c => c.State),
                                  new ColumnDefinition<Client>("rx ctrl?", c => c.ChannelRegistrar.ReceivingControlMessages.ToCheckMarkString()),
                                  new ColumnDefinition<Client>("rx mon", c => c.ChannelRegistrar.InboundMonitoringChannels.AsString()),
                                  new ColumnDefinition<Client>("tx mon", c => c.ChannelRegistrar.OutboundMonitoringChannels.AsString()),
                                  new ColumnDefinition<Client>("num subs", c => c.NumSubscriptions),
                                  new ColumnDefinition<Client>("max subs", c => c.MaxSubscriptions),
                                  new ColumnDefinition<Client>("global subs", c => c.GlobalChannelSubscriber.AllSubscriptions.AsString()));
        #region Display ConMon client records

        /// <summary>
        /// The single client is wrapped in a one-element array because the tabulator takes a
        /// collection of rows.
        /// </summary>
        private void DespatchStats() => 
            Console.WriteLine(clientTable.Tabulate(new[] {DanteAPI.ConMonClient}, false));

        #endregion

        #endregion
    }
}
