/*
 * Registers the STate command, which prints a one-row table of the inherited Client's name, state,
 * messaging configuration, subscription counts and global subscriptions.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.ConMon;
using static PRIRORA.UtilsLib.EnumerableExtensions;

namespace PRIRORA.DanteDotNet.Diagnostics.ConMon {
  /// <summary>Command to show client state.</summary>
  [Export(typeof(Command))]
  sealed class StateCommand : Command {
    /// <summary>Create a new <see cref="StateCommand"/>.</summary>
    public StateCommand() {
    }

    /// <summary>
    /// The column layout is built once and shared by all instances; each column is a lambda
    /// evaluated against the client at print time, so every run shows current values. Channel lists
    /// are joined with spaces, without quotes or brackets; num subs counts every configured channel
    /// subscription, while max subs is the subscriber's limit.
    /// </summary>
    private static readonly Tabulator<Client> clientTable = new Tabulator<Client>(
      new ColumnDefinition<Client>(
        "name",
        client => client.Name),
      new ColumnDefinition<Client>(
        "state",
        client => client.State),
      new ColumnDefinition<Client>(
        "rx ctrl?",
        client => client.MessagingConfiguration.ReceivingControlMessages.ToCheckMarkString()),
      new ColumnDefinition<Client>(
        "rx mon",
        client => client.MessagingConfiguration.InboundMonitoringChannels.
          AsString(
            useQuotes: false,
            useBrackets: false,
            delimiter: " ")),
      new ColumnDefinition<Client>(
        "tx mon",
        client => client.MessagingConfiguration.OutboundMonitoringChannels.
          AsString(
            useQuotes: false,
            useBrackets: false,
            delimiter: " ")),
      new ColumnDefinition<Client>(
        "num subs",
        client => client.ConfiguredChannelSubscriptions.AllSubscriptions.Length),
      new ColumnDefinition<Client>(
        "max subs",
        client => client.ChannelsSubscriber.MaxSubscriptions),
      new ColumnDefinition<Client>
      (
        "global subs",
        client => client.ConfiguredGlobalSubscriptions.
          AllSubscriptions.
          AsString(
            useQuotes: false,
            useBrackets: false,
            delimiter: " "))
    );

    /// <inheritdoc/>
    public override CmdBase Cmd =>
      new Cmd(
        "STate",
        "Show client state.",
        ShowState);

    private void ShowState() {
      // The single client is wrapped in an array because Tabulate takes a collection of rows, and
      // a false showDetail asks for the summary form.
      Console.WriteLine(
        clientTable.Tabulate(
          new[] { Client },
          showDetail: false));
    }
  }
}
