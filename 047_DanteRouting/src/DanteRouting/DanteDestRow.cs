/*
 * Pairs a component with a Dante audio dest so that one dest can be shown as one table row, and
 * builds the tabulator whose columns read from such rows.
 */
using System;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.DanteRouting
{
	/// <summary>
	/// Used to "tabulate" an individual <see cref="IDanteAudioDest" />.
	/// </summary>
	internal class DanteDestRow
	{
		private readonly Component component;
		private readonly IDanteAudioDest dest;

		public DanteDestRow(Component component, IDanteAudioDest dest)
		{
			this.component = component;
			this.dest = dest;
		}

		public static Tabulator<DanteDestRow> CreateTabulator(DomainsManager domains)
		{
			// The domain name and address columns cast Component to Domain, so every tabulated row
			// must hold a Domain. The other four columns all read from the dest's receive channel.
			return new Tabulator<DanteDestRow>
			(
				new ColumnDefinition<DanteDestRow>[]
				{
					new ColumnDefinition<DanteDestRow>("domain name", d => domains.Lookup(((Domain)d.Component).Address)),
					new ColumnDefinition<DanteDestRow>("address", d => ((Domain)d.Component).Address),
					ColumnDefinition<DanteDestRow>.Build<RxChannel>("device", d => d.Dest.RxChannel, c => c.HostDevice, null),
					ColumnDefinition<DanteDestRow>.Build<RxChannel>("rx idx", d => d.Dest.RxChannel, c => c.Index, null),
					ColumnDefinition<DanteDestRow>.Build<RxChannel>("chan name", d => d.Dest.RxChannel, c => c.Name, null),
					ColumnDefinition<DanteDestRow>.Build<RxChannel>("sub", d => d.Dest.RxChannel, c => c.SubscriptionName, null)
				}
			);
		}

		public Component Component => component;

		public IDanteAudioDest Dest => dest;
	}
}
