/*
 * Defines a console command that prints the current client's state as a one-row table. A static
 * Tabulator holds the column definitions, each a lambda that reads one value from the client, such
 * as its name, state, monitoring channels and subscription counts.
 */
using PRIRORA.DanteDotNet.Diagnostics;
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.DanteDotNet.Diagnostics
{
  internal sealed class EmulatorSerializer: Command
  {
    public EmulatorSerializer()
    {
    }

    /// <summary>
    /// Built once and shared by every instance. Each lambda runs only when Tabulate is called, so
    /// the table shows the client as it is at that moment.
    /// </summary>
    static readonly Tabulator<Client> clientTable = new Tabulator<Client>(
      new ColumnDefinition<Client>("name", client => client.Name),
      new ColumnDefinition<Client>("state", client => client.State),
      new ColumnDefinition<Client>("rx ctrl?", client => client.MessagingConfiguration.ReceivingControlMessages.ToCheckMarkString()),
      new ColumnDefinition<Client>("rx mon",
        client => client.MessagingConfiguration.InboundMonitoringChannels.AsString(false, false, " ")),
      new ColumnDefinition<Client>("tx mon",
        client => client.MessagingConfiguration.OutboundMonitoringChannels.AsString(false, false, " ")),
      new ColumnDefinition<Client>("num subs", client => client.ConfiguredChannelSubscriptions.AllSubscriptions.Length),
      new ColumnDefinition<Client>("max subs", client => client.ChannelsSubscriber.MaxSubscriptions),
      new ColumnDefinition<Client>("global subs",
        client => client.ConfiguredGlobalSubscriptions.AllSubscriptions.AsString(false, false, " "))
      );

    public override CmdBase Cmd
    {
      get
      {
        return new Cmd("STate", "Show client state.",
          ShowState);
      }
    }

    void ShowState()
    {
      // Wrapping the single client in an array gives a table with exactly one row.
      Console.WriteLine(clientTable.Tabulate(new[] {Client}, false));
    }
  }
}
