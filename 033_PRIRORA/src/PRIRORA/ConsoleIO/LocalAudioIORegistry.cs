/*
 * Registers a range of DSP sources and destinations with the routing domains. Register builds I/O
 * domains for the range, records each routable in the shared DspIoRegistry, and sizes each domain
 * to its leg count. It then records a source-to-dest affinity for each of the range's pairs. After
 * registration, each routable's NumLegsChanged event rebuilds or resizes its domain. Source
 * changes also regenerate per-component affinities, while rebuilt dests have every leg routed to
 * silence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConsoleIO
{
	/// <summary>
	/// Registers local console I/O with the routing engine.
	/// </summary>
	public sealed class LocalAudioIORegistry : LocalIORegistry
	{
		// DSP host I/O registry.
		private readonly DspIoRegistry mDspIoRegistry;

		public LocalAudioIORegistry()
		{
			mDspIoRegistry = DspIoRegistry.Instance;
		}

		/// <summary>
		/// Lazy&lt;T&gt; with no arguments uses the public constructor and makes first creation
		/// thread-safe.
		/// </summary>
		private static readonly Lazy<LocalAudioIORegistry> mInstance = new Lazy<LocalAudioIORegistry>();

		public static LocalAudioIORegistry Instance
		{
			get { return mInstance.Value; }
		}

		public DspIoRegistry DspIoRegistry
		{
			get { return mDspIoRegistry; }
		}
		/// <summary>
		/// Sources and dests must be in mDspIoRegistry before RegisterAffinities runs, because it
		/// looks up each pair's addresses there and asserts that they are non-null.
		/// </summary>
		public void Register(AudioSlotIORange audioSlotIORange )
		{
			PriroraAssert.Assert(audioSlotIORange != null, "audioSlotIORange is null.");

			RoutableIoDomainsFactory<IDspSource, IDspDest> domains =
				BuildAndRegisterDomains<IDspSource, IDspDest>(
					audioSlotIORange, Signals.Audio,
					1u);

			// Build source I/O and destination I/O.
			IDictionary<IDspSource, Io> sourcesByRoutable = domains.SourcesByRoutable;
			// A null map means there are no routables of that kind, so the loop is skipped rather
			// than failing.
			if (sourcesByRoutable != null)
			{
				foreach (var sourceToIo in sourcesByRoutable)
				{
					RegisterSource(sourceToIo.Key, sourceToIo.Value);
				}
			}

			IDictionary<IDspDest, Io> destsByRoutable = domains.DestsByRoutable;
			if (destsByRoutable != null)
			{
				foreach (var destToIo in destsByRoutable)
				{
					RegisterDest(destToIo.Key, destToIo.Value);
				}
			}

			// Register source/dest affinities.
			IEnumerable<SourceDestPair> pairs = audioSlotIORange.Pairs;
			if (pairs != null)
			{
				RegisterAffinities(pairs);
			}
		}

		private void RegisterSource(IDspSource dspSource, Io io)
		{
			PriroraAssert.Assert(dspSource!= null, "dspSource is null.");
			PriroraAssert.Assert(io!= null, "io is null.");

			
			// A failure here throws before the event subscription and component domains are added.
			// Routables registered earlier in the same Register call stay registered.
			if (!mDspIoRegistry.Sources.Register(dspSource, io))
			{
				throw new ApplicationException(
					string.Format("Failed to register {0} with the DSP I/O registry.", dspSource));
			}

			// Listen for changes in the number of lines that the source provides.
			dspSource.NumLegsChanged += OnSourceLegsChanged;

			// Add components to the source I/O domain.
			if (!AddComponentDomains(io, 1, dspSource.NumLegs()))
			{
				throw new ApplicationException(
					string.Format("Failed to add {0} components to {1}.", dspSource.NumLegs(), io));
			}
			
			// Labels are applied only when the routable supplies a labeller; otherwise they stay
			// as AddComponentDomains left them.
			if (dspSource.FormatLabeller != null)
			{
				UpdateIODomainFormatLabels(io, dspSource.FormatLabeller);
			}
		}

		/// <summary>
		/// Mirrors RegisterSource for destinations, using the Dests side of the registry and
		/// OnDestLegsChanged.
		/// </summary>
		private void RegisterDest(IDspDest dspDest, Io io)
		{
			PriroraAssert.Assert(dspDest!= null, "dspDest is null.");
			PriroraAssert.Assert(io!= null, "io is null.");

			if (!mDspIoRegistry.Dests.Register(dspDest, io))
			{
				throw new ApplicationException(
					string.Format("Failed to register {0} with the DSP I/O registry.", dspDest));
			}

			// Listen for changes in the number of lines that the dest provides.
			dspDest.NumLegsChanged += OnDestLegsChanged;

			// Add components to the dest I/O domain.
			if (!AddComponentDomains(io, 1, dspDest.NumLegs()))
			{
				throw new ApplicationException(
					string.Format("Failed to add {0} components to {1}.", dspDest.NumLegs(), io));
			}
			if (dspDest.FormatLabeller != null)
			{
				UpdateIODomainFormatLabels(io, dspDest.FormatLabeller);
			}
		}

		/// <summary>
		/// Each pair becomes one top-level affinity from the source's address to the dest's
		/// address. Both must already be registered, or the address asserts fail.
		/// </summary>
		private void RegisterAffinities(IEnumerable<SourceDestPair> pairs)
		{
			PriroraAssert.Assert(pairs != null, "pairs is null.");
			PriroraAssert.Assert(PriroraAssert.ForAll(pairs, pair => pair != null));

			// Assume that the pairs are sorted correctly. 
			foreach (var pair in pairs)
			{
				Address sourceAddress = mDspIoRegistry.Sources.GetAddress(pair.Source);
				PriroraAssert.Assert(sourceAddress != null, "sourceAddress is null.");

				Address destAddress = mDspIoRegistry.Dests.GetAddress(pair.Dest);
				PriroraAssert.Assert(destAddress != null, "destAddress is null.");
				
				DomainsManager.AffinityRegistry.Register(sourceAddress, destAddress);
			}
		}

		/// <summary>
		/// Finds the sender's domain in the registry, then rebuilds the domain or adjusts its
		/// component count to Count, and finally re-registers per-component affinities for the new
		/// components.
		/// </summary>
		private void OnSourceLegsChanged(object sender, LegsConfigChangeEventArgs legsConfigChange)
		{
			IDspSource dspSource = (IDspSource)sender;

			Domain domain = mDspIoRegistry.Sources.GetDomain(dspSource);
			// An unregistered source only logs and returns, whereas a registered domain that is
			// not an Io throws below.
			if (domain == null)
			{
				Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "{0} is not registered.", dspSource);
				return;
			}

			Io io = domain as Io;
			if (io == null)
			{
				throw new ApplicationException(string.Format(
					"Domain associated with \"{0}\" is not \"{1}\"", dspSource, typeof(Io)));
			}

			// A failed rebuild or resize only logs, and control still reaches
			// RegisterComponentAffinities.
			switch (legsConfigChange.ChangeStyle)
			{
			case LegsConfigChangeStyle.Rebuilt:
				if (!RebuildIODomain(io, legsConfigChange.Count, dspSource.FormatLabeller))
				{
					Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to rebuild \"{0}\".", io);
				}

				break;

			case LegsConfigChangeStyle.Resized:
				if (!AdjustNumberOfComponentDomains(io, legsConfigChange.Count, dspSource.FormatLabeller))
				{
					Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to resize \"{0}\".", io);
				}

				break;

			default:
				// Any ChangeStyle other than Rebuilt or Resized throws before affinities are
				// touched.
				throw new ArgumentOutOfRangeException();
			}

			// Since IO has been remade, regenerate component affinities too
			RegisterComponentAffinities(io);
		}

		/// <summary>
		/// Like OnSourceLegsChanged but for dests. No component affinities are regenerated here,
		/// because RegisterComponentAffinities asserts that its Io is a source.
		/// </summary>
		private void OnDestLegsChanged(object sender, LegsConfigChangeEventArgs legsConfigChange)
		{
			IDspDest dspDest = (IDspDest)sender;

			Domain domain = mDspIoRegistry.Dests.GetDomain(dspDest);
			if (domain == null)
			{
				Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "{0} is not registered.", dspDest);
				return;
			}

			Io io = domain as Io;
			if (io == null)
			{
				throw new ApplicationException(string.Format(
					"Domain associated with \"{0}\" is not \"{1}\"", dspDest, typeof(Io)));
			}

			switch (legsConfigChange.ChangeStyle)
			{
			case LegsConfigChangeStyle.Rebuilt:
				var legs = legsConfigChange.Count;
				if (!RebuildIODomain(io, legs, dspDest.FormatLabeller))
				{
					Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to rebuild \"{0}\".", io);
				}

				// Make sure the new legs are routed somewhere. Route them to silence.
				for (var i = 0; i < legs; i++)
				{
					Trace.TraceEvent(
						System.Diagnostics.TraceEventType.Verbose, 0,
						"Routing silence into leg {0} of dest {1}.", i, dspDest);
					// This runs even if the rebuild failed. For example, Count 4 routes silence
					// into legs 0, 1, 2 and 3.
					dspDest.MakeInputRoute(FixedRoutes.SILENCE, i);
				}

				break;

			case LegsConfigChangeStyle.Resized:
				if (!AdjustNumberOfComponentDomains(io, legsConfigChange.Count, dspDest.FormatLabeller))
				{
					Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to resize \"{0}\".", io);
				}
				// Resizing routes no leg to silence and leaves existing routes alone.
				return;

			default:
				throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Pairs each component subdomain of a source Io with the same-index component of the dest
		/// it has an affinity with.
		/// </summary>
		private void RegisterComponentAffinities(Io sourceIo)
		{
			PriroraAssert.Assert(sourceIo.IOStyle == RoutingAssignerArgs.IoStyle.Source,
							 "sourceIo.IOStyle != IoStyle.Source");

			// The lookup on the source's own address returns the dest registered by
			// RegisterAffinities. Without one there is nothing to pair.
			Domain dest = DomainsManager.AffinityRegistry.Lookup(sourceIo.Address);
			if (dest == null)
			{
				Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
						   "RegisterComponentAffinities - No affinity for Source IO {0}",
						   mDspIoRegistry.Sources.GetByAddress(sourceIo.Address));
				return;
			}

			IDspSource source = mDspIoRegistry.Sources.GetByAddress(sourceIo.Address);
			IDspDest destination = mDspIoRegistry.Dests.GetByAddress(dest.Address);

			// Component i of the source is paired with component i of the dest, so both lists must
			// come back in matching order.
			Address[] sourceSubDomains = DomainsManager.GetSubDomains(mDspIoRegistry.Sources.GetAddress(source), default(RoutingAssignerArgs.IoStyle), default(Signals))
													   .Select(domain => domain.Address)
													   .ToArray();
			Address[] destSubDomains = DomainsManager.GetSubDomains(mDspIoRegistry.Dests.GetAddress(destination), default(RoutingAssignerArgs.IoStyle), default(Signals))
													   .Select(domain => domain.Address)
													   .ToArray();

			// Counts must match exactly. For example, 2 source components against 4 dest
			// components registers nothing and only logs.
			if (sourceSubDomains.Length != destSubDomains.Length)
			{
				Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
						   "RegisterComponentAffinities - Could not register component affinities as source {0} and dest {1} component counts did not match [{2} vs {3}].",
						   source, destination, sourceSubDomains.Length, destSubDomains.Length);
				return;
			}

			for (var i = 0; i < sourceSubDomains.Length; i++)
			{
				// An existing component affinity is kept rather than replaced; only components
				// without one get a new affinity.
				Domain check = DomainsManager.AffinityRegistry.Lookup(sourceSubDomains[i]);
				if (check != null)
				{
					Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
						   "RegisterComponentAffinities - Did not register affinity because the source domain {0} for {1} is already registered.",
						   sourceSubDomains[i], source);
					continue;
				}

				DomainsManager.AffinityRegistry.Register(sourceSubDomains[i], destSubDomains[i]);
			}
		}
	}
}
