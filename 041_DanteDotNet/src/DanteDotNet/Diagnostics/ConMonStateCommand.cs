/*
 * Prints a one-row table for the current ConMon client: its name, state, whether it receives
 * control messages, its inbound and outbound monitoring channels, its subscription counts and its
 * global subscriptions. The column layout is a static Tabulator shared by all instances. ShowState
 * feeds it an array holding only DanteAPI.ConMonClient.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class ConMonStateCommand : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
    {
        /// <summary>
        /// Each ColumnDefinition pairs a header with a selector that runs per client when Tabulate
        /// is called, so the printed values reflect the client at print time, not when this field
        /// was built.
        /// </summary>
        static readonly Tabulator<Client> clientTabulator =
            new Tabulator<Client>(
                new ColumnDefinition<Client>("name", client => client.Name),
                new ColumnDefinition<Client>("state", client => client.State),
                new ColumnDefinition<Client>("rx ctrl?", client => client.ChannelRegistrar.ReceivingControlMessages.ToCheckMarkString()),
                new ColumnDefinition<Client>("rx mon", client => client.ChannelRegistrar.InboundMonitoringChannels.AsString(false, false, " ")),
                new ColumnDefinition<Client>("tx mon", client => client.ChannelRegistrar.OutboundMonitoringChannels.AsString(false, false, " ")),
                new ColumnDefinition<Client>("num subs", client => client.NumSubscriptions),
                new ColumnDefinition<Client>("max subs", client => client.MaxSubscriptions),
                new ColumnDefinition<Client>("global subs", client => client.GlobalChannelSubscriber.AllSubscriptions.AsString(false, false, " "))
            );


        public ConMonStateCommand()
        {
        }

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd("STate", "Show client state.", ShowState);
            }
        }


        void ShowState()
        {
            // The single client is wrapped in a one-element array because Tabulate takes an array
            // of rows.
            Console.WriteLine(clientTabulator.Tabulate(new Client[] { DanteAPI.ConMonClient }, false));
        }
    }
}
