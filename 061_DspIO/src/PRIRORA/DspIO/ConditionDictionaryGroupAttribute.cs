/*
 * Looks up the DSP sources and destinations under an I/O Net domain address, for the commands
 * built on this base. The constructor binds one named factory to the registry's sources and one to
 * its dests. ResolvePartition and ShowAssembly get the nested domains of a non-fully-masked
 * address from the domains manager and keep those with component addresses. They turn each into a
 * domain-name and routable-leg pair through the matching factory and drop those with no registered
 * routable. The string constants name command arguments that subclasses share.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.DspIO
{
	/// Base class for commands querying DSP routables by I/O Net domain.
	internal abstract class ConditionDictionaryGroupAttribute
	{
		public const string handlerCount = "domainName",
						  generatorList = "sources",
						  propStoreLength = "dests";

		private readonly DspIoRegistry registry;
		private readonly GroupLoaderGroupAttribute<IDspSource>.DiskServiceGroupAttribute sourceFactory;
		private readonly GroupLoaderGroupAttribute<IDspDest>.DiskServiceGroupAttribute destFactory;

		/// Initializes this using the specified DSP I/O registry.
		protected ConditionDictionaryGroupAttribute(DspIoRegistry registry)
		{
			this.registry = registry;
			// DspIoRegistry here is the property that reads the field, so the field must be
			// assigned first, as on the line above.
			sourceFactory = new GroupLoaderGroupAttribute<IDspSource>.DiskServiceGroupAttribute(DspIoRegistry.Sources);
			destFactory = new GroupLoaderGroupAttribute<IDspDest>.DiskServiceGroupAttribute(DspIoRegistry.Dests);
		}

		/// Gets the DSP I/O registry.
		public DspIoRegistry DspIoRegistry
		{
			get { return registry; }
		}

		/// Gets the I/O Net domains manager.
		public DomainsManager ShowActivator
		{
			get { return DspIoRegistry.DomainsManager; }
		}

		/// Gets the named source factory.
		public GroupLoaderGroupAttribute<IDspSource>.DiskServiceGroupAttribute NamedSourceFactory
		{
			get { return sourceFactory; }
		}

		public GroupLoaderGroupAttribute<IDspDest>.DiskServiceGroupAttribute NamedDestFactory
		{
			get { return destFactory; }
		}

		/// Gets all partition sources.
		public IEnumerable<GroupLoaderGroupAttribute<IDspSource>> ResolvePartition(Address address)
		{
			PriroraAssert.Assert(!address.IsFullyMasked, "!address.IsFullyMasked");
			var domains = ShowActivator.GetNestedDomains(address, RoutingAssignerArgs.IoStyle.Src, Signals.Any);
			// Only component domains are passed on. The factory returns null for a domain whose
			// address maps to no registered routable, and WhereNotNull removes those.
			var components = domains.Where(domain => domain.Address.IsComponent);
			var entries = components.Select(NamedSourceFactory.AttachConnection);
			var found = entries.WhereNotNull();
			// Distinct relies on the pair's value equality over both the leg and the domain name.
			return found.Distinct();
		}

		/// Gets all partition destinations.
		public IEnumerable<GroupLoaderGroupAttribute<IDspDest>> ShowAssembly(Address address)
		{
			PriroraAssert.Assert(!address.IsFullyMasked, "!address.IsFullyMasked");
			var domains = ShowActivator.GetNestedDomains(address, RoutingAssignerArgs.IoStyle.Dest, Signals.Any);
			var components = domains.Where(domain => domain.Address.IsComponent);
			var entries = components.Select(NamedDestFactory.AttachConnection);
			var found = entries.WhereNotNull();
			return found.Distinct();
		}
	}
}
