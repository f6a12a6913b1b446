/*
 * Registers a slot's trigger sources and destinations, sending each to the GPI or the MIDI I/O
 * registry according to its runtime type, and removes or looks them up again the same way.
 * RegisterRange uses the base class to build and register the slot and I/O domains. It then hands
 * each I/O domain to the matching registry and adds one component per leg when the routable
 * exposes legs. The class is exported as a shared bootstrap component and publishes itself through
 * Instance when constructed.
 */
namespace PRIRORA.ConsoleIO
{
	using System.ComponentModel.Composition;

	using PRIRORA.SolraLor.Domains;

	using PRIRORA.RoutingEngine.IO;

	using PRIRORA.UtilsLib;
	using PRIRORA.UtilsLib.Platform.Composition;

	using PRIRORA.GpiIO;
	using PRIRORA.MidiIO;

	/// <summary>
	/// Manage the IRoutable registries for all non-audio channels for console IO. 
	/// This includes:
	/// GPI IoDomains
	/// </summary>
	[Export, Export(typeof(IServerBootstrapComponent)), PartCreationPolicy(CreationPolicy.Shared)]
	public sealed class LocalTriggerIORegistry : LocalIORegistry, IServerBootstrapComponent
	{
		/// <summary>
		/// The assert guards against a second construction. Instance is set last, after both
		/// registries are cached and construction is traced.
		/// </summary>
		private LocalTriggerIORegistry()
		{
			PriroraAssert.Assert(Instance == null); // Singleton

			GpiIoRegistry = GpiIoRegistry.Instance;
			MidiIoRegistry = MidiIoRegistry.Instance;

			TraceConstruction();

			Instance = this;
		}

		public static LocalTriggerIORegistry Instance { get; private set; }

		private GpiIoRegistry GpiIoRegistry { get; }
		private MidiIoRegistry MidiIoRegistry { get; }

		// Shouldn't really make this public, only required to support TraceableConstruction:
		public void TraceConstruction() { this.TraceConstructionExtension(); }

		public void RegisterRange(TriggerSlotIORange triggerSlotIORange)
		{
			PriroraAssert.Assert(triggerSlotIORange != null);

			// Builds and registers the slot and I/O domains first, so the factory maps read below
			// already lack any rejected domains.
			var ioDomainsFactory =
				BuildAndRegisterDomains<ITriggerSelriFen, ITriggerSignalDest>
				(
					triggerSlotIORange, triggerSlotIORange.SignalType,
					System.Int32.MaxValue
				);

			// Register sources
			var sources = ioDomainsFactory.SourcesByRoutable;
			if (sources != null)
			{
				foreach (var currKVP in sources)
				{
					registerSource(currKVP.Key, currKVP.Value);
				}
			}

			// Register destinations
			var dests = ioDomainsFactory.DestsByRoutable;
			if (dests != null)
			{
				foreach (var currKVP in dests)
				{
					registerDest(currKVP.Key, currKVP.Value);
				}
			}
		}

		/// <summary>
		/// A source that is neither GPI nor MIDI throws NotSupportedException, and a registry that
		/// refuses the pair throws ApplicationException. In both cases, entries registered earlier
		/// in the RegisterRange loop stay registered.
		/// </summary>
		private void registerSource(ITriggerSelriFen source, Io ioDomain)
		{
			PriroraAssert.Assert(source != null, "source != null");
			PriroraAssert.Assert(ioDomain  != null, "ioDomain != null");

			if (source is IGpiSource)
			{
				if (!GpiIoRegistry.Sources.Register(source as IGpiSource, ioDomain))
				{
					throw new System.ApplicationException
					(
						string.Format("Failed to register {0} with the GPI I/O registry.", source)
					);
				}
			}
			else if (source is IMidiSource)
			{
				if (!MidiIoRegistry.Sources.Register(source as IMidiSource, ioDomain))
				{
					throw new System.ApplicationException
					(
						string.Format("Failed to register {0} with the MIDI I/O registry.", source)
					);
				}
			}
			else
			{
				throw new System.NotSupportedException();
			}

			// Register any components:
			registerComponents(source as IHasLegs, ioDomain);
		}

		private void registerDest(ITriggerSignalDest dest, Io ioDomain)
		{
			PriroraAssert.Assert(dest != null, "dest != null");
			PriroraAssert.Assert(ioDomain != null, "ioDomain != null");

			if (dest is IGpiDest)
			{
				if (!GpiIoRegistry.Dests.Register(dest as IGpiDest, ioDomain))
				{
					throw new System.ApplicationException
					(
						string.Format("Failed to register {0} with the GPI I/O registry.", dest)
					);
				}
			}
			else if (dest is IMidiDest)
			{
				if (!MidiIoRegistry.Dests.Register(dest as IMidiDest, ioDomain))
				{
					throw new System.ApplicationException
					(
						string.Format("Failed to register {0} with the MIDI I/O registry.", dest)
					);
				}
			}
			else
			{
				throw new System.NotSupportedException();
			}

			// Register any components:
			registerComponents(dest as IHasLegs, ioDomain);
		}

		/// <summary>
		/// Adds components 1 to NumLegs under the I/O domain. The callers' as casts give null for
		/// routables without IHasLegs, and then nothing is added. A leg count of 0 also adds
		/// nothing and succeeds.
		/// </summary>
		private void registerComponents(IHasLegs routableWithLegs, Io ioDomain)
		{
			PriroraAssert.Assert(ioDomain != null, "ioDomain != null");

			if (routableWithLegs == null) { return; }

			var numComponents = routableWithLegs.NumLegs();
			if (!AddComponentDomains(ioDomain, 1, numComponents))
			{
				throw new System.ApplicationException
				(
					$"Failed to add {numComponents} components to {ioDomain}."
				);
			}
		}

		/// <summary>
		/// Removes each source's and destination's I/O domain from the domains manager, looked up
		/// through the registry that matches its kind. A routable with no domain there makes
		/// DeregisterRoutable throw InvalidOperationException, which stops the loop.
		/// </summary>
		public void DeregisterRange(RoutableIORange<ITriggerSelriFen, ITriggerSignalDest> triggerIORange)
		{
			PriroraAssert.Assert(triggerIORange != null, "triggerIORange != null");

			// De-register sources
			var sources = triggerIORange.Sources;
			if (sources != null)
			{
				foreach (var currSource in sources)
				{
					deregisterSource(currSource);
				}
			}

			// De-register destinations
			var dests = triggerIORange.Dests;
			if (dests != null)
			{
				foreach (var currSource in dests)
				{
					deregisterDest(currSource);
				}
			}
		}

		private void deregisterSource(ITriggerSelriFen source)
		{
			PriroraAssert.Assert(source != null, "source != null");

			if (source is IGpiSource)
			{
				DeregisterRoutable<IGpiSource>(source as IGpiSource, GpiIoRegistry.Sources);
			}
			else if (source is IMidiSource)
			{
				DeregisterRoutable<IMidiSource>(source as IMidiSource, MidiIoRegistry.Sources);
			}
			else
			{
				throw new System.NotSupportedException();
			}
		}
		private void deregisterDest(ITriggerSignalDest dest)
		{
			PriroraAssert.Assert(dest != null, "dest != null");

			if (dest is IGpiDest)
			{
				DeregisterRoutable<IGpiDest>(dest as IGpiDest, GpiIoRegistry.Dests);
			}
			else if (dest is IMidiDest)
			{
				DeregisterRoutable<IMidiDest>(dest as IMidiDest, MidiIoRegistry.Dests);
			}
			else
			{
				throw new System.NotSupportedException();
			}
		}

		/// <summary>
		/// Lookup a source Routable I/O domain
		/// </summary>
		public Domain Lookup(ITriggerSelriFen source)
		{
			if (source is IGpiSource)
			{
    			return GpiIoRegistry.Sources.GetDomain(source as IGpiSource);
			}
			else if (source is IMidiSource)
			{
    			return MidiIoRegistry.Sources.GetDomain(source as IMidiSource);
			}

			// Unlike the register and deregister paths, a source of any other kind yields null
			// here instead of an exception; the destination overload below does the same.
			return null;
		}
		/// <summary>
		/// Lookup a destination Routable I/O domain
		/// </summary>
		public Domain Lookup(ITriggerSignalDest dest)
		{
			if (dest is IGpiDest)
			{
    			return GpiIoRegistry.Dests.GetDomain(dest as IGpiDest);
			}
			else if (dest is IMidiDest)
			{
    			return MidiIoRegistry.Dests.GetDomain(dest as IMidiDest);
			}

			return null;
		}
	}
}
