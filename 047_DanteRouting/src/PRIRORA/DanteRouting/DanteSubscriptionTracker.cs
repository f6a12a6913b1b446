using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.DanteDotNet.Routing;

using PRIRORA.DanteRouting.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

using FacadeRxChannel = SolteRen.Routing.RxChannel;

namespace PRIRORA.DanteRouting
{
	/// <summary>
	///     Tracks the relationship between received Dante subscriptions and Dante receives.
	/// </summary>
	internal class DanteSubscriptionTracker
	{
		/// <summary>
		/// Lazy gives a single thread-safe instance, created on first use, which also subscribes to
		/// the registry at that point.
		/// </summary>
		public static DanteSubscriptionTracker Instance => instance.Value;

		/// <summary>
		///     Returns the dest whose received subscription is provided.
		/// </summary>
		/// <param name="rxChannel">Dante subscription on dest.</param>
		/// <returns>Dest on which received subscription is present; null iff no such dest known.</returns>
		public IDanteAudioDest GetDanteAudioDest(FacadeRxChannel rxChannel)
		{
			// Locked because registry events and subscription-change events can arrive on
			// different threads.
			lock (this.destsByRxChannel)
			{
				if (this.destsByRxChannel.TryGetValue(rxChannel, out IDanteAudioDest result))
				{
					return result;
				}
			}
			// Reached only when the channel is unknown, such as a change event racing with
			// deregistration.
			TraceSource.TraceEvent(
				TraceEventType.Information,
				0,
				"DanteSubscriptionTracker.GetDanteAudioDest: no domain known for dest {0}",
				rxChannel);
			return null;
		}

		private DanteSubscriptionTracker()
		{
			DanteIoRegistry registry = DanteIoRegistry.Instance;
			registry.Dests.ItemsRegistered += this.OnDestsRegistered;
			registry.Dests.ItemDeregistered += this.OnDestDeregistered;
		}

		private static readonly Lazy<DanteSubscriptionTracker> instance = new Lazy<DanteSubscriptionTracker>(() => new DanteSubscriptionTracker());

		/// <summary>
		/// Map from received subscriptions to dests.
		/// </summary>
		private readonly Dictionary<FacadeRxChannel, IDanteAudioDest> destsByRxChannel =
			new Dictionary<FacadeRxChannel, IDanteAudioDest>();

		private static TraceSource TraceSource => DanteRoutingTraceSource.Trace;

		/// <summary>
		///     Starts tracking the received subscription of a dest.
		/// </summary>
		/// <param name="audioDest">Dest being registered.</param>
		private void StartMonitoringDanteDestSubscriptions(IDanteAudioDest audioDest)
		{
			PriroraAssert.Assert(audioDest != null, "audioDest != null");
			RxChannel rxChannel = audioDest.RxChannel;
			PriroraAssert.Assert(rxChannel != null, "rxChannel != null");
			TraceSource.TraceEvent(
				TraceEventType.Information,
				0,
				"DanteSubscriptionTracker.StartMonitoringDanteDestSubscriptions({0})",
				audioDest);

			lock (this.destsByRxChannel)
			{
				// Indexer so re-registering the same channel replaces its dest instead of throwing
				// on a duplicate key.
				this.destsByRxChannel[(FacadeRxChannel)rxChannel] = audioDest;
			}
			// Raised after the map is updated so listeners can already resolve this channel back
			// to its dest.
			this.OnDestAdded(new RegistrationEventArgs<IDanteAudioDest>(audioDest));
		}

		private void StopMonitoringDanteDestSubscriptions(IDanteAudioDest audioDest)
		{
			RxChannel rxChannel = audioDest.RxChannel;
			PriroraAssert.Assert(rxChannel != null, "rxChannel != null");

			lock (this.destsByRxChannel)
			{
				// Removing an unknown channel is a no-op, and so is removing a channel that another
				// dest has since taken.
				if (this.destsByRxChannel.TryGetValue((FacadeRxChannel)rxChannel, out IDanteAudioDest current) && Equals(current, audioDest))
				{
					this.destsByRxChannel.Remove((FacadeRxChannel)rxChannel);
				}
			}

			// Raised after removal, so a subscription change that arrives afterwards finds no dest
			// and is ignored.
			this.OnDestRemoved(new RegistrationEventArgs<IDanteAudioDest>(audioDest));
		}

		/// <summary>
		///     Handles dest being registered.
		/// </summary>
		/// <param name="sender">Event source.</param>
		/// <param name="e">Event data.</param>
		private void OnDestsRegistered(object sender, RegistrationEventArgs<AddressedRoutables<IDanteAudioDest>> e)
		{
			// One registration event can carry several dests; each is tracked individually.
			foreach (AddressedRoutable<IDanteAudioDest> item in e.Item.All)
			{
				this.StartMonitoringDanteDestSubscriptions(item.Routable);
			}
		}

		private void OnDestDeregistered(object sender, RegistrationEventArgs<AddressedRoutable<IDanteAudioDest>> e) => this.StopMonitoringDanteDestSubscriptions(e.Item.Routable);

		public event EventHandler<RegistrationEventArgs<IDanteAudioDest>> DestAdded;

		private void OnDestAdded(RegistrationEventArgs<IDanteAudioDest> e)
		{
			this.DestAdded?.Invoke(this, e);
		}

		public event EventHandler<RegistrationEventArgs<IDanteAudioDest>> DestRemoved;

		private void OnDestRemoved(RegistrationEventArgs<IDanteAudioDest> e)
		{
			this.DestRemoved?.Invoke(this, e);
		}
	}
}
