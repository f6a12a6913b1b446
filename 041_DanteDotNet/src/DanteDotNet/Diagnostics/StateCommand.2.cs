/*
 * Adds an STate console command that prints the current ConMon client as a one-row table of its
 * name, state, messaging configuration and subscription figures.
 */
using System;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;
using Client = PRIRORA.DanteDotNet.ConMon.Client;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class StateCommand : Command
    {
        /// <summary>
        /// Eight columns, built once and shared by all instances; each column reads its cell from
        /// the client it is given, so values are taken at each Tabulate call.
        /// </summary>
        private static readonly Tabulator<Client> ClientTable = new Tabulator<Client>(new ColumnDefinition<Client>("name", client => client.Name), new ColumnDefinition<Client>("state", client => client.State), new ColumnDefinition<Client>("rx ctrl?", client => client.MessagingConfiguration.ReceivingControlMessages.ToCheckMarkString()), new ColumnDefinition<Client>("rx mon", client => client.MessagingConfiguration.InboundMonitoringChannels.AsString(false, false, " ")), new ColumnDefinition<Client>("tx mon", client => client.MessagingConfiguration.OutboundMonitoringChannels.AsString(false, false, " ")), new ColumnDefinition<Client>("num subs", client => client.ConfiguredChannelSubscriptions.AllSubscriptions.Length), new ColumnDefinition<Client>("max subs", client => client.ChannelsSubscriber.MaxSubscriptions), new ColumnDefinition<Client>("global subs", client => client.ConfiguredGlobalSubscriptions.AllSubscriptions.AsString(false, false, " ")));

        public StateCommand()
        {
        }

        public override CmdBase Cmd => new Cmd("STate", "Show client state.", ShowState);

        private void ShowState()
        {
            // Wraps the single client in an array because the tabulator works on a sequence of
            // rows.
            Console.WriteLine(ClientTable.Tabulate(new[] {Client}, false));
        }
    }
}
