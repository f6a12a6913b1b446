/*
 * Provides a console command that prints one table row describing the ConMon client held by
 * DanteAPI.ConMonClient. The shared static Tabulator defines the columns once. Each column is a
 * lambda, so values are read from the client every time Tabulate runs, not when the table is
 * built.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;

    using PRIRORA.CmdInterp;
    using PRIRORA.CmdInterp.OutputFormatting;
    using PRIRORA.DanteDotNet;
    using PRIRORA.DanteDotNet.ConMon;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Development-time feature for ad-hoc technical testing.
    /// </summary>
    internal sealed class DirectoryInvoker : Command
    {
        public DirectoryInvoker() { }

        /// <summary>
        /// The columns read three parts of the client: ChannelRegistrar for control and monitoring
        /// channels, DeviceChannelSubscriber for the current subscription count next to
        /// MaxSubscriptions, and GlobalChannelSubscriber for global subscriptions.
        /// </summary>
        private static readonly Tabulator<Client> ClientTable = new Tabulator<Client>(
            new ColumnDefinition<Client>(
                "name",
                c => c.Name),
            new ColumnDefinition<Client>(
                "state",
                c => c.State),
            new ColumnDefinition<Client>(
                "rx ctrl?",
                c => c.ChannelRegistrar.ReceivingControlMessages.ToCheckMarkString()),
            new ColumnDefinition<Client>(
                "rx mon",
                c => c.ChannelRegistrar.InboundMonitoringChannels.AsString(false, false, @" ")),
            new ColumnDefinition<Client>(
                "tx mon",
                c => c.ChannelRegistrar.OutboundMonitoringChannels.AsString(false, false, @" ")),
            new ColumnDefinition<Client>(
                "num subs",
                c => c.DeviceChannelSubscriber.AllSubscriptions.Length),
            new ColumnDefinition<Client>(
                "max subs",
                c => c.DeviceChannelSubscriber.MaxSubscriptions),
            new ColumnDefinition<Client>(
                "global subs",
                c => c.GlobalChannelSubscriber.AllSubscriptions.AsString(false, false, @" ")));

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(
                    "STate",
                    "Show client state.",
                    this.ShowClientState);
            }
        }

        private void ShowClientState()
        {
            // The single client is wrapped in a one-element array because Tabulate takes a
            // sequence of rows.
            Console.WriteLine(ClientTable.Tabulate(new[] { DanteAPI.ConMonClient }, false));
        }
    }
}
