/*
 * Keeps a lock-guarded map from each receive channel to the dest that owns it, so a channel
 * raising an event can be resolved to its dest. The map is filled and emptied by the registry's
 * dest registration events, and each change is then re-announced through this class's own
 * registered and unregistered events. The single instance hooks the registry only when Instance is
 * first read.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

using SolteRen.Routing;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;
using RxChannel = SolteRen.Routing.RxChannel;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteRouting;

namespace PRIRORA.DanteRouting
{
	/// <summary>
	/// Maps <see cref="RxChannel">dest receive channels</see> to the <see cref="IDanteAudioDest">dests</see>
	/// to which they belong.
	/// </summary>
	internal class DanteSubscriptionTracker
	{
		/// <summary>
		/// Lazy builds the instance, and so hooks the registry events, once, on the first read of
		/// Instance.
		/// </summary>
		private static readonly Lazy<DanteSubscriptionTracker> instance = new Lazy<DanteSubscriptionTracker>(() => new DanteSubscriptionTracker());
		/// <summary>
		/// Holds one dest per channel. Every access locks this dictionary.
		/// </summary>
		private readonly Dictionary<RxChannel, IDanteAudioDest> destsByChannel = new Dictionary<RxChannel, IDanteAudioDest>();

		private DanteSubscriptionTracker()
		{
			var registry = DanteIoRegistry.Instance;

			registry.Dests.ItemsRegistered += OnDestsRegistered;
			registry.Dests.ItemDeregistered += OnDestDeregistered;
		}

		/// <summary>
		/// The trace source for this class to use.
		/// </summary>
		private static TraceSource Trace => DanteRoutingTraceSource.Trace;

		/// <summary>
		/// Gets the <see cref="IDanteAudioDest" /> associated with a <see cref="RxChannel" />, or null if there is none.
		/// </summary>
		/// <param name="rxChannel"></param>
		/// <returns></returns>
		public IDanteAudioDest GetDanteAudioDest(RxChannel rxChannel)
		{
			// Reads take the same lock as the updates, so a lookup never sees the dictionary while
			// it is changing.
			lock (destsByChannel)
			{
				if (destsByChannel.TryGetValue(rxChannel, out IDanteAudioDest? dest))
					return dest;
			}

			Trace.TraceEvent(TraceEventType.Information, id: 0, "DanteSubscriptionTracker.GetDanteAudioDest: no domain known for dest {0}", rxChannel);
			return null;
		}

		public static DanteSubscriptionTracker Instance => instance.Value;

		#region Private methods

		/// <summary>
		/// Adds the tracking of the given dest.
		/// </summary>
		/// <param name="audioDest"></param>
		private void StartMonitoringDanteDestSubscriptions(IDanteAudioDest audioDest)
		{
			PriroraAssert.Assert(audioDest != null, scope: "audioDest != null");
			var rxChannel = audioDest.RxChannel;
			PriroraAssert.Assert(rxChannel != null, scope: "rxChannel != null");

			Trace.TraceEvent(TraceEventType.Information, id: 0, "DanteSubscriptionTracker.StartMonitoringDanteDestSubscriptions({0})", audioDest);

			// The indexer replaces any dest already stored for the channel, where Add would throw
			// on a duplicate.
			lock (destsByChannel)
				destsByChannel[rxChannel] = audioDest;

			// Raised after the map is updated and outside the lock, so handlers that look the
			// channel up again find this dest.
			OnItemRegistered(new RegistrationEventArgs<IDanteAudioDest>(audioDest));
		}

		/// <summary>
		/// Stop tracking the given Dest.
		/// </summary>
		/// <param name="audioDest"></param>
		private void StopMonitoringDanteDestSubscriptions(IDanteAudioDest audioDest)
		{
			var rxChannel = audioDest.RxChannel;
			PriroraAssert.Assert(rxChannel != null, scope: "rxChannel != null");

			// Removes the entry only if it still holds this same dest. A dest that has since been
			// replaced for the channel therefore does not remove its successor. The unregistered
			// event is raised either way.
			lock (destsByChannel)
				if (destsByChannel.TryGetValue(rxChannel, out IDanteAudioDest? current) && Equals(current, audioDest))
					destsByChannel.Remove(rxChannel);

			OnItemUnregistered(new RegistrationEventArgs<IDanteAudioDest>(audioDest));
		}
		#endregion Private methods

		#region Defining events

		public event EventHandler<RegistrationEventArgs<IDanteAudioDest>>? ItemRegistered;

		private void OnItemRegistered(RegistrationEventArgs<IDanteAudioDest> e)
		{
			ItemRegistered?.Invoke(this, e);
		}

		public event EventHandler<RegistrationEventArgs<IDanteAudioDest>>? ItemUnregistered;

		private void OnItemUnregistered(RegistrationEventArgs<IDanteAudioDest> e)
		{
			ItemUnregistered?.Invoke(this, e);
		}
		#endregion Defining events
		#region Event Handling

		/// <summary>
		/// One registration event can carry several dests, and each is mapped and announced in
		/// turn.
		/// </summary>
		private void OnDestsRegistered(object sender, RegistrationEventArgs<AddressedRoutables<IDanteAudioDest>> e)
		{
			foreach (var destData in e.Item.All)
				StartMonitoringDanteDestSubscriptions(destData.Routable);
		}

		private void OnDestDeregistered(object sender, RegistrationEventArgs<AddressedRoutable<IDanteAudioDest>> e)
		{
			StopMonitoringDanteDestSubscriptions(e.Item.Routable);
		}
		#endregion Event Handling
	}
}
