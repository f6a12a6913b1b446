/*
 * Provides the "STate" console command, which prints a table describing the ConMon client held by
 * DanteAPI. A static Tabulator defines the columns once. Execute puts the single client in a list
 * and writes the tabulated text.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.UtilsLib;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Domains;
using PRIRORA.DanteDotNet;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal sealed class ProcessFactoryOutlineAttribute : Command
	{
		#region private

		/// <summary>
		/// Each column pairs a header with a selector that is run on every client when the table is
		/// built. The monitoring and global-subscription columns join their collections into one
		/// string, and "rx ctrl?" shows the boolean as a check-mark string.
		/// </summary>
		private static readonly Tabulator<Client> tabulator = new Tabulator<Client>(
			  new ColumnDefinition<Client>("name", c => c.Name),
			  new ColumnDefinition<Client>("state", c => c.State),
			  new ColumnDefinition<Client>("rx ctrl?", c => c.ChannelRegistrar.ReceivingControlMessages.ToCheckMarkString()),
			  new ColumnDefinition<Client>("rx mon", c => EnumerableExtensions.AsString(c.ChannelRegistrar.InboundMonitoringChannels, false, false)),
			  new ColumnDefinition<Client>("tx mon", c => EnumerableExtensions.AsString(c.ChannelRegistrar.OutboundMonitoringChannels, false, false)),
			  new ColumnDefinition<Client>("num subs", c => c.NumSubscriptions),
			  new ColumnDefinition<Client>("max subs", c => c.MaxSubscriptions),
			  new ColumnDefinition<Client>("global subs", c => EnumerableExtensions.AsString(c.GlobalChannelSubscriber.AllSubscriptions, false, false))
				);

		private void Execute()
		{
			// Tabulate takes a collection, so the client is wrapped in a one-element list, which
			// gives one data row.
			Console.WriteLine(tabulator.Tabulate(new List<Client> { DanteAPI.ConMonClient }, false));
		}

		#endregion
		#region overridden

		public override CmdBase Cmd
		{
			get
			{
				return new Cmd("STate", "Show client state.", Execute);
			}
		}
		#endregion
	}
}
