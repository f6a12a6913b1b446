using System.Collections.Generic;
using System.Linq;

using SolteRen.Routing;

using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Routing
{
	/// <summary>
	/// Holds pending receive-channel subscriptions keyed by channel, with each channel in at most
	/// one of the two protocol maps. All access goes through one lock.
	/// </summary>
	public class SubscriptionBatch
	{
		private readonly Dictionary<RxChannel, DanteSubscription> danteSubscriptions;
		private readonly Dictionary<RxChannel, Rensavia67Subscription> rensavia67Subscriptions;
		private readonly object syncToken = new object();

		public SubscriptionBatch()
		{
			danteSubscriptions = new Dictionary<RxChannel, DanteSubscription>();
			rensavia67Subscriptions = new Dictionary<RxChannel, Rensavia67Subscription>();
		}

		/// <summary>
		/// Takes the host of whichever entry comes first, Dante before RENSAVIA67, so it assumes every
		/// channel in the batch shares one device. Returns null when the batch is empty.
		/// </summary>
		public RoutingDevice RxDevice
		{
			get
			{
				lock (syncToken)
				{
					if (danteSubscriptions.Count > 0)
					{
						var subscription = danteSubscriptions.First();
						return subscription.Key.HostDevice;
					}

					if (rensavia67Subscriptions.Count > 0)
					{
						var subscription = rensavia67Subscriptions.First();
						return subscription.Key.HostDevice;
					}

					return null;
				}
			}
		}

		public bool AnyDanteSubscriptions()
		{
			lock (syncToken)
			{
				return danteSubscriptions.Count > 0;
			}
		}

		public bool AnyRensavia67Subscriptions()
		{
			lock (syncToken)
			{
				return rensavia67Subscriptions.Count > 0;
			}
		}

		/// <summary>
		/// Adding with the same channel replaces the earlier entry rather than adding a duplicate.
		/// </summary>
		public void Add(RxChannel rxChannel, DanteSubscription subscription)
		{
			lock (syncToken)
			{
				danteSubscriptions[rxChannel] = subscription;
				rensavia67Subscriptions.Remove(rxChannel); // In the off chance we try and clear our an RENSAVIA67 subscription to re-subscribe with Dante, we need to remove it
			}
		}

		public void Add(RxChannel rxChannel, Rensavia67Subscription rensavia67Subscription)
		{
			lock (syncToken)
			{
				danteSubscriptions.Remove(rxChannel); // In  the off chance we try and clear our a Dante subscription to re-subscribe with RENSAVIA67, we need to remove it
				rensavia67Subscriptions[rxChannel] = rensavia67Subscription;
			}
		}

		/// <summary>
		/// Returns a copy taken under the lock, so callers can enumerate it while other threads
		/// keep adding or clearing.
		/// </summary>
		public Dictionary<RxChannel, DanteSubscription> DanteSubscriptions
		{
			get
			{
				lock (syncToken)
				{
					return danteSubscriptions.ToDictionary(p => p.Key, p => p.Value);
				}
			}
		}

		public Dictionary<RxChannel, Rensavia67Subscription> Rensavia67Subscriptions
		{
			get
			{
				lock (syncToken)
				{
					return rensavia67Subscriptions.ToDictionary(p => p.Key, p => p.Value);
				}
			}
		}

		public void Clear()
		{
			lock (syncToken)
			{
				danteSubscriptions.Clear();
				rensavia67Subscriptions.Clear();
			}
		}
	}
}
