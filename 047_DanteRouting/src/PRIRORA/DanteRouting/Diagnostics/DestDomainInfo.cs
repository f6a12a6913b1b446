/*
 * Pairs an I/O Net component with the Dante audio destination registered at its address, and
 * defines the table layout that ROUTables prints for such pairs. The component and dest are fixed
 * at construction and exposed read-only.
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
	internal class DestDomainInfo
    {
	    private readonly Component component;

	    private readonly IDanteAudioDest dest;

	    public DestDomainInfo(Component component, IDanteAudioDest dest)
	    {
		    this.component = component;
		    this.dest = dest;
	    }

	    /// <summary>
	    /// The first two columns come from the component, with the domain name looked up through
	    /// the passed manager. The other four read the dest's RxChannel, so Dest must be non-null.
	    /// ShowDests guarantees this by dropping null lookups before tabulating.
	    /// </summary>
	    public static Tabulator<DestDomainInfo> CreateTabulator(DomainsManager domainsManager)
        {
            return new Tabulator<DestDomainInfo>(
                new ColumnDefinition<DestDomainInfo>[] { 
	                new ColumnDefinition<DestDomainInfo>(
		                "domain name", 
		                d => domainsManager.Lookup(d.Component.Address)),
	                new ColumnDefinition<DestDomainInfo>(
		                "address", 
		                d => d.Component.Address),
	                ColumnDefinition<DestDomainInfo>.Build<RxChannel>(
		                "device", 
		                d => d.Dest.RxChannel,
		                c => c.HostDevice, 
		                null),
	                ColumnDefinition<DestDomainInfo>.Build<RxChannel>(
		                "rx idx", 
		                d => d.Dest.RxChannel,
		                c => c.Index, 
		                null),
	                ColumnDefinition<DestDomainInfo>.Build<RxChannel>(
		                "chan name", 
		                d => d.Dest.RxChannel,
		                c => c.Name, 
		                null),
	                ColumnDefinition<DestDomainInfo>.Build<RxChannel>(
		                "labels", 
		                d => d.Dest.RxChannel,
		                c => ((IEnumerable<string>) c.Labels.Values).AsString(false), null)
                });
        }

	    public Component Component
	    {
		    get { return component; }
	    }

	    public IDanteAudioDest Dest
	    {
		    get { return dest; }
	    }
	}
}
