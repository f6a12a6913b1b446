/*
 * Pairs an I/O Net component with the Dante audio source registered at its address, and defines
 * the table layout that ROUTables prints for such pairs. It mirrors the destination version, but
 * uses TxChannel instead of RxChannel.
 */
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;

namespace PRIRORA.DanteRouting.Diagnostics
{
	internal class SourceDomainInfo
    {
		private readonly Component component;

	    private readonly IDanteAudioSource source;

        public SourceDomainInfo(Component component, IDanteAudioSource source)
        {
	        this.component = component;
	        this.source = source;
        }

        /// <summary>
        /// Domain name and address columns read the component, and the name is resolved through the
        /// captured manager. Device, index, name and labels read the source's TxChannel. A null
        /// Source would break those four columns, which ShowSources avoids by filtering null
        /// lookups first.
        /// </summary>
        public static Tabulator<SourceDomainInfo> CreateTabulator(DomainsManager domainsManager)
        {
            return new Tabulator<SourceDomainInfo>(
                new ColumnDefinition<SourceDomainInfo>[] { 
	                new ColumnDefinition<SourceDomainInfo>(
		                "domain name",
		                s => domainsManager.Lookup(s.Component.Address)),
	                new ColumnDefinition<SourceDomainInfo>(
		                "address", 
		                s => s.Component.Address),
	                ColumnDefinition<SourceDomainInfo>.Build<TxChannel>(
		                "device", 
		                s => s.Source.TxChannel,
		                c => c.HostDevice, 
		                null),
	                ColumnDefinition<SourceDomainInfo>.Build<TxChannel>(
		                "tx idx",
		                s => s.Source.TxChannel,
		                c => c.Index, null),
	                ColumnDefinition<SourceDomainInfo>.Build<TxChannel>(
		                "chan name", 
		                s => s.Source.TxChannel,
		                c => c.Name, null),
	                ColumnDefinition<SourceDomainInfo>.Build<TxChannel>(
		                "labels", 
		                s => s.Source.TxChannel,
		                c => ((IEnumerable<string>) c.Labels.Values).AsString(false), 
		                null)
                });
        }

        public Component Component
        {
	        get { return component; }
        }

		public IDanteAudioSource Source 
		{
			get { return source; }
		}
	}
}
