/*
 * Maps each registered IDanteAudioDest by its RxChannel, filled from the Dests events of
 * DanteIORegistry. Each registration is passed on through urlInstance and each deregistration
 * through generatorCache. CheckPath does the lookup under a lock on the dictionary itself, and
 * both events are raised after that lock is released.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SolteRen.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.DanteRouting
{
	/// <summary>
	/// Class to track registered Dante audio dests by their Rx channel
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed class ReferenceStack
	{
		[ImportingConstructor]
		private ReferenceStack([Import] DanteIORegistry ioRegistry)
		{
			ioRegistry.Dests.ItemsRegistered += OnDestsRegistered;
			ioRegistry.Dests.ItemDeregistered += OnDestDeregistered;
		}

		private readonly Dictionary<RxChannel, IDanteAudioDest> destsByRxChannel = new Dictionary<RxChannel, IDanteAudioDest>();
		private System.Diagnostics.TraceSource Trace { get { return DanteRoutingTraceSource.Trace; } }

		public IDanteAudioDest CheckPath(RxChannel dest)
		{
			lock (destsByRxChannel)
			{
				IDanteAudioDest danteAudioDest;
				if (destsByRxChannel.TryGetValue(dest, out danteAudioDest))
					return danteAudioDest;
			}

			Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "DanteSubscriptionTracker.GetDanteAudioDest: no domain known for dest {0}", dest);
			return null;
		}

		private void StartMonitoringDest(IDanteAudioDest dest)
		{
			var rxChannel = dest.RxChannel;

			Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "DanteSubscriptionTracker.StartMonitoringDanteDestSubscriptions({0})", dest);

			// Assigning through the indexer means a second dest on the same RxChannel replaces the
			// first instead of throwing.
			lock (destsByRxChannel)
				this.destsByRxChannel[rxChannel] = dest;

			OnItemRegistered(new RegistrationEventArgs<IDanteAudioDest>(dest));
		}

		private void StopMonitoringDest(IDanteAudioDest dest)
		{
			var rxChannel = dest.RxChannel;
			lock (destsByRxChannel)
			{
				IDanteAudioDest current;
				// Removes the entry only while it still belongs to this dest. For example, if A is
				// registered on channel C, then B on C, and then A is deregistered, C still maps
				// to B.
				if (destsByRxChannel.TryGetValue(rxChannel, out current) && Equals(current, dest))
					destsByRxChannel.Remove(rxChannel);
			}

			// Raised even when no entry was removed, so subscribers see every deregistration.
			OnItemDeregistered(new RegistrationEventArgs<IDanteAudioDest>(dest));
		}

		public event EventHandler<RegistrationEventArgs<PRIRORA.DanteRouting.IDanteAudioDest>> urlInstance;

		private void OnItemRegistered(RegistrationEventArgs<IDanteAudioDest> e)
		{
			if (this.urlInstance != null)
				this.urlInstance(this, e);
		}

		public event EventHandler<RegistrationEventArgs<PRIRORA.DanteRouting.IDanteAudioDest>> generatorCache;

		private void OnItemDeregistered(RegistrationEventArgs<IDanteAudioDest> e)
		{
			if (this.generatorCache != null)
				this.generatorCache(this, e);
		}

		private void OnDestsRegistered(object sender, RegistrationEventArgs<AddressedRoutables<IDanteAudioDest>> e)
		{
			// Each dest in the batch is mapped and announced in turn, before the next one is
			// handled.
			foreach (var addressed in e.Item.All)
				StartMonitoringDest(addressed.Routable);
		}

		private void OnDestDeregistered(object sender, RegistrationEventArgs<AddressedRoutable<IDanteAudioDest>> e)
		{
			StopMonitoringDest(e.Item.Routable);
		}
	}
}
