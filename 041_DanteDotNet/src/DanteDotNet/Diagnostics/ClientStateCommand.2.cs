/*
 * Shows the state of the single ConMon client held by DanteAPI as a one-row console table. The
 * columns are built once in a static Tabulator. Each column pairs a heading with a lambda that
 * reads one value from a Client. The Cmd getter ties the "STate" command to ShowClientState, which
 * wraps the client in a one-element array and prints the result of Tabulate.
 */
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.DanteDotNet.Diagnostics
{
internal sealed class ClientStateCommand : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
{
	/// <summary>
	/// The three channel columns are read from the client's ChannelRegistrar and
	/// GlobalChannelSubscriber. Each one is joined into a single cell with spaces through AsString.
	/// The control-message flag is shown as a check mark.
	/// </summary>
	private static readonly Tabulator<PRIRORA.DanteDotNet.ConMon.Client> ClientTable = new Tabulator<PRIRORA.DanteDotNet.ConMon.Client>(new ColumnDefinition<PRIRORA.DanteDotNet.ConMon.Client>[] { new ColumnDefinition<PRIRORA.DanteDotNet.ConMon.Client>("name", (PRIRORA.DanteDotNet.ConMon.Client client) => client.Name), new ColumnDefinition<PRIRORA.DanteDotNet.ConMon.Client>("state", (PRIRORA.DanteDotNet.ConMon.Client client) => client.State), new ColumnDefinition<PRIRORA.DanteDotNet.ConMon.Client>("rx ctrl?", (PRIRORA.DanteDotNet.ConMon.Client client) => client.ChannelRegistrar.ReceivingControlMessages.ToCheckMarkString()), new ColumnDefinition<PRIRORA.DanteDotNet.ConMon.Client>("rx mon", (PRIRORA.DanteDotNet.ConMon.Client client) => client.ChannelRegistrar.InboundMonitoringChannels.AsString(false, false, " ")), new ColumnDefinition<PRIRORA.DanteDotNet.ConMon.Client>("tx mon", (PRIRORA.DanteDotNet.ConMon.Client client) => client.ChannelRegistrar.OutboundMonitoringChannels.AsString(false, false, " ")), new ColumnDefinition<PRIRORA.DanteDotNet.ConMon.Client>("num subs", (PRIRORA.DanteDotNet.ConMon.Client client) => client.NumSubscriptions), new ColumnDefinition<PRIRORA.DanteDotNet.ConMon.Client>("max subs", (PRIRORA.DanteDotNet.ConMon.Client client) => client.MaxSubscriptions), new ColumnDefinition<PRIRORA.DanteDotNet.ConMon.Client>("global subs", (PRIRORA.DanteDotNet.ConMon.Client client) => client.GlobalChannelSubscriber.AllSubscriptions.AsString(false, false, " ")) });

	public override PRIRORA.CmdInterp.CmdBase Cmd
	{
		get
		{
			// A new Cmd object is built each time this property is read.
			return new PRIRORA.CmdInterp.Cmd("STate", "Show client state.", ShowClientState);
		}
	}

	private void ShowClientState()
	{
		// Tabulate takes a collection, so the one shared client is wrapped in an array to produce
		// exactly one row.
		Console.WriteLine(ClientTable.Tabulate(new PRIRORA.DanteDotNet.ConMon.Client[1] { PRIRORA.DanteDotNet.DanteAPI.ConMonClient }, false));
	}
}
}
