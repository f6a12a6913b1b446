/*
 * Registers a ConMon console command, exported through MEF, that prints a one-row table describing
 * the Client. The row shows its name, state, control and monitoring message settings, subscription
 * counts and global subscriptions. A static Tabulator defines the columns once. Each run passes a
 * single-element array holding the current Client to it and writes the rendered text to the
 * console.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.UtilsLib;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(ConMon.Command))]
    internal sealed class ClientStateCommand : ConMon.Command
    {
        public ClientStateCommand()
        {
        }

        /// <summary>
        /// Each column pairs a header with a selector that is evaluated per row, and the channel
        /// and subscription lists are joined with single spaces.
        /// </summary>
        private static readonly Tabulator<Client> ClientTable = new Tabulator<Client>(
            new ColumnDefinition<Client>("name", c => c.Name),
            new ColumnDefinition<Client>("state", c => c.State),
            new ColumnDefinition<Client>("rx ctrl?", c => c.MessagingConfiguration.ReceivingControlMessages.ToCheckMarkString()),
            new ColumnDefinition<Client>("rx mon", c => c.MessagingConfiguration.InboundMonitoringChannels.AsString(false, false, @" ")),
            new ColumnDefinition<Client>("tx mon", c => c.MessagingConfiguration.OutboundMonitoringChannels.AsString(false, false, @" ")),
            new ColumnDefinition<Client>("num subs", c => c.ConfiguredChannelSubscriptions.AllSubscriptions.Length),
            new ColumnDefinition<Client>("max subs", c => c.ChannelsSubscriber.MaxSubscriptions),
            new ColumnDefinition<Client>("global subs", c => c.ConfiguredGlobalSubscriptions.AllSubscriptions.AsString(false, false, @" ")));


        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(
                    "STate",
                    "Show client state.",
                    ShowState);
            }
        }

        private void ShowState()
        {
            Console.WriteLine(ClientTable.Tabulate(new[] { Client }, false));
        }
    }

}
