/*
 * Pairs a domain component with the Dante audio source registered at the same address, for display
 * as one table row. CreateTabulator defines the columns once. The domain-name column resolves the
 * component's address through the given DomainsManager, and the other four columns read fields of
 * the source's TxChannel.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
	internal class DanteSourceRow
	{
		private readonly Component			component;
		private readonly IDanteAudioSource	source;



		public DanteSourceRow(Component component, IDanteAudioSource source)
		{
			this.component	 = component;
			this.source	 = source;
		}



		/// <summary>
		/// The DomainsManager is captured by the domain-name lambda, so the names are looked up
		/// when a table is rendered, not when the tabulator is built.
		/// </summary>
		public static Tabulator<DanteSourceRow> CreateTabulator(DomainsManager domainsManager)
		{
			return new Tabulator<DanteSourceRow>(
				new ColumnDefinition<DanteSourceRow>("domain name",
					self => domainsManager.Lookup(self.DomainComponent.Address)),
				new ColumnDefinition<DanteSourceRow>("address",
					self => self.DomainComponent.Address),
				ColumnDefinition<DanteSourceRow>.Build<PRIRORA.DanteDotNet.Routing.TxChannel>("device",
					self => self.Source.TxChannel, channel => channel.HostDevice),
				ColumnDefinition<DanteSourceRow>.Build<PRIRORA.DanteDotNet.Routing.TxChannel>("tx idx",
					self => self.Source.TxChannel, channel => channel.Index),
				ColumnDefinition<DanteSourceRow>.Build<PRIRORA.DanteDotNet.Routing.TxChannel>("chan name",
					self => self.Source.TxChannel, channel => channel.Name),
				ColumnDefinition<DanteSourceRow>.Build<PRIRORA.DanteDotNet.Routing.TxChannel>("labels",
					self => self.Source.TxChannel, channel => channel.Labels.Values.AsString(false, false, ",")));
		}



		public Component DomainComponent
		{
			get {  return component;  }
		}



		public IDanteAudioSource Source
		{
			get {  return source;  }
		}
	}
}
