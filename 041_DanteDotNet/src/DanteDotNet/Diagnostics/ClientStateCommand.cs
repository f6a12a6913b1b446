/*
 * Prints a one-row table describing the ConMon client held by DanteAPI. The static Tabulator
 * defines the columns once. Each run of the STate command passes the current client to it, so
 * every column is read from live state at print time.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
	using System;

	using PRIRORA.CmdInterp;
	using PRIRORA.CmdInterp.OutputFormatting;
	using PRIRORA.DanteDotNet;
	using PRIRORA.DanteDotNet.Diagnostics.ConMon;
	using PRIRORA.UtilsLib;

	using PRIRORA.DanteDotNet.ConMon;

	internal sealed class ClientStateCommand : Command
	{

		public ClientStateCommand()
		{
		}

		/// <summary>
		/// Column definitions are lambdas, so subscription counts and channel sets are read when
		/// Tabulate runs, not when this field is built.
		/// </summary>
		private static readonly Tabulator<Client> taskStats = new(
			new ColumnDefinition<Client>(
				"name",
				item => item.Name),
			new ColumnDefinition<Client>(
				"state",
				item => item.State),
			new ColumnDefinition<Client>(
				"rx ctrl?",
				item => item.ChannelRegistrar.ReceivingControlMessages.ToCheckMarkString()),
			new ColumnDefinition<Client>(
				"rx mon",
				item => item.ChannelRegistrar.InboundMonitoringChannels.AsString(false, false, " ")),
			new ColumnDefinition<Client>(
				"tx mon",
				item => item.ChannelRegistrar.OutboundMonitoringChannels.AsString(false, false, " ")),
			new ColumnDefinition<Client>(
				"num subs",
				item => item.NumSubscriptions),
			new ColumnDefinition<Client>(
				"max subs",
				item => item.MaxSubscriptions),
			new ColumnDefinition<Client>(
				"global subs",
				item => item.GlobalChannelSubscriber.AllSubscriptions.AsString(false, false, " ")));

		public override CmdBase Cmd
		{
			get
			{
				return new Cmd(
					keywords: "STate",
					description: "Show client state.",
					cmdDelegate: ShowClientState);
			}
		}

		private void ShowClientState()
		{
			// Wraps the single client in an array because Tabulate works on a sequence of items.
			Console.WriteLine(taskStats.Tabulate(new[] { DanteAPI.ConMonClient }, false));
		}
	}
}
