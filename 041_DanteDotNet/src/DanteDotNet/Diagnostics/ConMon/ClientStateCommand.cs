namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
    using System;
    using System.ComponentModel.Composition;

    using PRIRORA.CmdInterp;
    using PRIRORA.CmdInterp.OutputFormatting;
    using PRIRORA.DanteDotNet.ConMon;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// The client state.
    /// </summary>
    [Export(typeof(Command))]
    internal sealed class ClientStateCommand : Command
    {
        /// <summary>
        /// The formatter.
        /// </summary>
        private static readonly Tabulator<Client> formatter = new Tabulator<Client>(
            new ColumnDefinition<Client>("name", SelectName),
            new ColumnDefinition<Client>("state", SelectState),
            new ColumnDefinition<Client>("rx ctrl?", SelectReceivingControl),
            new ColumnDefinition<Client>("rx mon", SelectInboundMonitoring),
            new ColumnDefinition<Client>("tx mon", SelectOutboundMonitoring),
            new ColumnDefinition<Client>("num subs", SelectNumSubscriptions),
            new ColumnDefinition<Client>("max subs", SelectMaxSubscriptions),
            new ColumnDefinition<Client>("global subs", SelectGlobalSubscriptions));

        /// <summary>
        /// Gets the cmd.
        /// </summary>
        public override CmdBase Cmd
        {
            get
            {
                return new Cmd("STate", "Show client state.", this.PrintClientState);
            }
        }

        /// <summary>
        /// The print client state.
        /// </summary>
        private void PrintClientState()
        {
            // Tabulates a one-element array, so the output is always a single row for this
            // command's client.
            Console.WriteLine(formatter.Tabulate(new[] { this.Client }, false));
        }

        /// <summary>
        /// The select name.
        /// </summary>
        /// <param name="client">
        /// The client.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        private static object SelectName(Client client)
        {
            // Each selector returns object so it can feed a column definition; the tabulator
            // formats the value.
            return client.Name;
        }

        /// <summary>
        /// The select state.
        /// </summary>
        /// <param name="client">
        /// The client.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        private static object SelectState(Client client)
        {
            return client.State;
        }

        /// <summary>
        /// The select receiving control.
        /// </summary>
        /// <param name="client">
        /// The client.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        private static object SelectReceivingControl(Client client)
        {
            // Shows a check-mark string instead of the raw boolean.
            return client.MessagingConfiguration.ReceivingControlMessages.ToCheckMarkString();
        }

        /// <summary>
        /// The select inbound monitoring.
        /// </summary>
        /// <param name="client">
        /// The client.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        private static object SelectInboundMonitoring(Client client)
        {
            // Lists the inbound monitoring channels separated by spaces, so an empty set prints an
            // empty cell.
            return client.MessagingConfiguration.InboundMonitoringChannels.AsString(false, false, " ");
        }

        /// <summary>
        /// The select outbound monitoring.
        /// </summary>
        /// <param name="client">
        /// The client.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        private static object SelectOutboundMonitoring(Client client)
        {
            // Same space-separated format as the inbound column, so both columns read alike.
            return client.MessagingConfiguration.OutboundMonitoringChannels.AsString(false, false, " ");
        }

        /// <summary>
        /// The select num subscriptions.
        /// </summary>
        /// <param name="client">
        /// The client.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        private static object SelectNumSubscriptions(Client client)
        {
            // Counts configured subscriptions; this may differ from what the subscriber actually
            // holds.
            return client.ConfiguredChannelSubscriptions.AllSubscriptions.Length;
        }

        /// <summary>
        /// The select max subscriptions.
        /// </summary>
        /// <param name="client">
        /// The client.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        private static object SelectMaxSubscriptions(Client client)
        {
            // Read from the subscriber, not from the configuration, so it can be compared with the
            // configured count.
            return client.ChannelsSubscriber.MaxSubscriptions;
        }

        /// <summary>
        /// The select global subscriptions.
        /// </summary>
        /// <param name="client">
        /// The client.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        private static object SelectGlobalSubscriptions(Client client)
        {
            // Prints the global subscriptions space-separated rather than as a count.
            return client.ConfiguredGlobalSubscriptions.AllSubscriptions.AsString(false, false, " ");
        }
    }
}
