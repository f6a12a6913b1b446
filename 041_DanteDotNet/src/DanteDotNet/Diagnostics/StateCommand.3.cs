/*
 * Provides an STate command that prints the current client as a one-row table. A single static
 * Tabulator defines the columns, each a lambda read against the client at print time. The columns
 * cover name, state, control-message reception, monitoring channels in each direction,
 * subscription counts and global subscriptions.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;
    using PRIRORA.CmdInterp;
    using PRIRORA.CmdInterp.OutputFormatting;
    using PRIRORA.DanteDotNet.ConMon;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;
    using PRIRORA.UtilsLib;

    sealed class StateCommand : Command
    {
        public StateCommand()
        {
        }

        public override CmdBase Cmd => new Cmd("STate", "Show client state.", this.ShowState);

        void ShowState()
        {
            // The client is wrapped in a one-element array because the tabulator works on a
            // sequence of rows.
            Console.WriteLine(stateTable.Tabulate(new[] { base.Client }, false));
        }

        /// <summary>
        /// Being static, the column definitions are built once and shared by every StateCommand
        /// instance; they hold no client, only accessors applied to whichever client is passed in.
        /// </summary>
        private static readonly Tabulator<Client> stateTable = new Tabulator<Client>(new[]
        {
            new ColumnDefinition<Client>(
                "name",
                x => x.Name),
            new ColumnDefinition<Client>(
                "state",
                x => x.State),
            new ColumnDefinition<Client>(
                "rx ctrl?",
                x => x.MessagingConfiguration.ReceivingControlMessages.ToCheckMarkString()),
            new ColumnDefinition<Client>(
                "rx mon",
                x =>
                {
                    // Channel collections are flattened to text with AsString so each fits into
                    // one cell.
                    var channels = x.MessagingConfiguration.InboundMonitoringChannels;
                    return EnumerableExtensions.AsString(channels);
                }),
            new ColumnDefinition<Client>(
                "tx mon",
                x =>
                {
                    var channels = x.MessagingConfiguration.OutboundMonitoringChannels;
                    return EnumerableExtensions.AsString(channels);
                }),
            new ColumnDefinition<Client>(
                "num subs",
                x => x.ConfiguredChannelSubscriptions.AllSubscriptions.Length),
            new ColumnDefinition<Client>(
                "max subs",
                x => x.ChannelsSubscriber.MaxSubscriptions),
            new ColumnDefinition<Client>(
                "global subs",
                x =>
                {
                    var subscriptions = x.ConfiguredGlobalSubscriptions.AllSubscriptions;
                    return EnumerableExtensions.AsString(subscriptions);
                }),
        });
    }
}
