/*
 * Keeps a client-side map from address to label id. The map is loaded in full from the net query
 * service at construction and on resync, and kept current from callback notifications.
 * Registration, change and deregistration notifications update the map under a write lock. They
 * then raise LabelAssociationChanged or LabelAssociationDeregistered outside the lock, and only
 * when the map actually changed. Readers call TryGetLabelId under a read lock, and invalidation
 * empties the map before the base class runs its own invalidation.
 */
namespace PRIRORA.SolraLor.Remote.Labelling
{
	using PRIRORA.SolraLor.Labelling;
	using PRIRORA.RemotingFramework;
	using PRIRORA.Severity;
	using PRIRORA.UtilsLib;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Threading;

	public sealed class LabellingCache : ServerDataCache<INetQueryService>
	{
		/// <summary>
		/// Subscribers are combined into _labelAssociationRegistered with a compare-and-swap loop.
		/// If another thread replaced the delegate between the read and the swap, CompareExchange
		/// returns the newer value and the loop retries, so no subscription is lost without taking
		/// a lock.
		/// </summary>
		public event EventHandler<LabelAssociationEventArgs> LabelAssociationChanged
		{
			add
			{
				EventHandler<LabelAssociationEventArgs> originalLabelAssociationRegistered;
				EventHandler<LabelAssociationEventArgs> expectedLabelAssociationRegistered;
				do
				{
					originalLabelAssociationRegistered = _labelAssociationRegistered;
					EventHandler<LabelAssociationEventArgs> newLabelAssociationRegistered =
						(EventHandler<LabelAssociationEventArgs>)Delegate.Combine(originalLabelAssociationRegistered, value);
					expectedLabelAssociationRegistered = Interlocked.CompareExchange(ref _labelAssociationRegistered,
						newLabelAssociationRegistered, originalLabelAssociationRegistered);
				}
				while (expectedLabelAssociationRegistered != originalLabelAssociationRegistered);
			}

			// Uses the same retry loop as add, with Delegate.Remove. Removing a handler that was
			// never added leaves the delegate unchanged.
			remove
			{
				EventHandler<LabelAssociationEventArgs> originalLabelAssociationRegistered;
				EventHandler<LabelAssociationEventArgs> expectedLabelAssociationRegistered;
				do
				{
					originalLabelAssociationRegistered = _labelAssociationRegistered;
					EventHandler<LabelAssociationEventArgs> newLabelAssociationRegistered =
						(EventHandler<LabelAssociationEventArgs>)Delegate.Remove(originalLabelAssociationRegistered, value);
					expectedLabelAssociationRegistered = Interlocked.CompareExchange(ref _labelAssociationRegistered,
						newLabelAssociationRegistered, originalLabelAssociationRegistered);
				}
				while (expectedLabelAssociationRegistered != originalLabelAssociationRegistered);
			}
		}

		private void OnLabelAssociationChanged(LabelAssociation labelAssociation)
		{
			// Raised for both new and changed associations, with a null sender. The
			// null-conditional call skips it when nobody has subscribed.
			_labelAssociationRegistered?.Invoke(null, new LabelAssociationEventArgs(labelAssociation));
		}

		/// <summary>
		/// Uses the same lock-free add and remove pattern as LabelAssociationChanged, on its own
		/// backing field.
		/// </summary>
		public event EventHandler<LabelAssociationEventArgs> LabelAssociationDeregistered
		{
			add
			{
				EventHandler<LabelAssociationEventArgs> originalLabelAssociationDeregistered;
				EventHandler<LabelAssociationEventArgs> expectedLabelAssociationDeregistered;
				do
				{
					originalLabelAssociationDeregistered = _labelAssociationDeregistered;
					EventHandler<LabelAssociationEventArgs> newLabelAssociationDeregistered =
						(EventHandler<LabelAssociationEventArgs>)Delegate.Combine(originalLabelAssociationDeregistered, value);
					expectedLabelAssociationDeregistered = Interlocked.CompareExchange(ref _labelAssociationDeregistered,
						newLabelAssociationDeregistered, originalLabelAssociationDeregistered);
				}
				while (expectedLabelAssociationDeregistered != originalLabelAssociationDeregistered);
			}

			remove
			{
				EventHandler<LabelAssociationEventArgs> originalLabelAssociationDeregistered;
				EventHandler<LabelAssociationEventArgs> expectedLabelAssociationDeregistered;
				do
				{
					originalLabelAssociationDeregistered = _labelAssociationDeregistered;
					EventHandler<LabelAssociationEventArgs> newLabelAssociationDeregistered =
						(EventHandler<LabelAssociationEventArgs>)Delegate.Remove(originalLabelAssociationDeregistered, value);
					expectedLabelAssociationDeregistered = Interlocked.CompareExchange(ref _labelAssociationDeregistered,
						newLabelAssociationDeregistered, originalLabelAssociationDeregistered);
				}
				while (expectedLabelAssociationDeregistered != originalLabelAssociationDeregistered);
			}
		}

		private void OnLabelAssociationDeregistered(LabelAssociation labelAssociation)
		{
			_labelAssociationDeregistered?.Invoke(null, new LabelAssociationEventArgs(labelAssociation));
		}

		private static readonly SeverityTraceSource tracer = new SeverityTraceSource("LabellingCache", SourceLevels.Verbose);

		/// <summary>
		/// Guards _labelAssociations. It is held for writing during sync, invalidation and every
		/// notification, and for reading in TryGetLabelId.
		/// </summary>
		private readonly ReaderWriterLockSlim _labelAssociationsLock = new ReaderWriterLockSlim();

		/// <summary>
		/// Holds one label id per address. A second registration for a cached address is rejected,
		/// not written over the first.
		/// </summary>
		private readonly Dictionary<Address, UInt16> _labelAssociations = new Dictionary<Address, UInt16>();

		private EventHandler<LabelAssociationEventArgs> _labelAssociationRegistered;

		private EventHandler<LabelAssociationEventArgs> _labelAssociationDeregistered;

		public LabellingCache(IAccessesService<INetQueryService> netQueryServiceAccessor, NetQueryServiceCallback netQueryServiceCallback)
			: base(netQueryServiceAccessor, netQueryServiceCallback)
		{
			PriroraAssert.Assert(netQueryServiceAccessor != null);
			PriroraAssert.Assert(netQueryServiceCallback != null);

			netQueryServiceCallback.LabelAssociationRegistered += RHandleLabelAssociationRegistered;
			netQueryServiceCallback.LabelAssociationChanged += RHandleLabelAssociationChanged;
			netQueryServiceCallback.LabelAssociationDeregistered += RHandleLabelAssociationDeregistered;

			// Handlers are attached before the initial load, so notifications that arrive during
			// the load wait on the write lock and are not missed.
			SyncCacheWithService();
		}

		#region Public Methods

		/// <summary>
		/// Returns false and sets the id to 0 when the address has no association.
		/// </summary>
		public Boolean TryGetLabelId(Address address, out UInt16 tslUmdId)
		{
			using (_labelAssociationsLock.Read())
			{
				return _labelAssociations.TryGetValue(address, out tslUmdId);
			}
		}

		#endregion

		#region Protected Methods

		protected override void SyncCacheWithService()
		{
			using (_labelAssociationsLock.Write())
			{
				// The map is cleared and refilled inside one write lock, so readers see either the
				// old map or the complete new one. A null or empty reply leaves it empty, and a
				// reply that names an address twice makes Add throw.
				_labelAssociations.Clear();
				LabelAssociation[] labelAssociations = ServiceAccessor.AccessService(netQueryService =>
					netQueryService.GetLabelAssociations());
				if (labelAssociations != null && labelAssociations.Length > 0)
				{
					labelAssociations.ForEach(CreateLabelAssociation);
				}
			}
		}

		protected override void InvalidateCachedData()
		{
			try
			{
				using (_labelAssociationsLock.Write())
				{
					_labelAssociations.Clear();
				}
			}
			finally
			{
				// This runs in finally, so the base invalidation runs even if clearing fails.
				base.InvalidateCachedData();
			}
		}

		#endregion

		#region Private Methods

		private void RHandleLabelAssociationRegistered(Object sender, RegistrationEventArgs<LabelAssociation> e)
		{
			if (e == null) return;

			using (_labelAssociationsLock.Write())
			{
				// A registration for an address already present is logged as an error and dropped,
				// and the existing label is kept.
				if (!_labelAssociations.ContainsKey(e.Item.Address))
				{
					_labelAssociations.Add(e.Item.Address, e.Item.LabelId);
				}
				else
				{
					// There was an inconsistency that shouldn't happen when listening
					// to a live service. e.g. User registers the same Tag twice.
					tracer.TraceEvent(TraceEventType.Error, 0,
						String.Format("Attempted to register existing address {0}.", e.Item.Address));
					return;
				}
			}

			// Only trigger the event for changes that will actually take effect.
			OnLabelAssociationChanged(e.Item);

			tracer.TraceEvent(TraceEventType.Verbose, 0,
				"Registered LabelAssociation");
		}

		private void RHandleLabelAssociationChanged(Object sender, RegistrationEventArgs<LabelAssociation> e)
		{
			if (e == null) return;

			using (_labelAssociationsLock.Write())
			{
				if (!_labelAssociations.ContainsKey(e.Item.Address))
				{
					// Can't change an association that isn't registered.
					return;
				}
				// For example, if the address maps to 5, a change to 5 returns here with no event.
				// A change to 7 writes over the entry and raises LabelAssociationChanged after the
				// lock is released.
				if (_labelAssociations[e.Item.Address] == e.Item.LabelId)
				{
					// Don't raise an event when not actually changing the association.
					return;
				}

				_labelAssociations[e.Item.Address] = e.Item.LabelId;
			}

			OnLabelAssociationChanged(e.Item);

			tracer.TraceEvent(TraceEventType.Verbose, 0,
				"Changed LabelAssociation");
		}

		private void RHandleLabelAssociationDeregistered(Object sender, RegistrationEventArgs<Address> e)
		{
			if (e.Item == Address.FullyMasked)
			{
				// LabelAssociations cannot be assigned to fully masked addresses.
				return;
			}

			using (_labelAssociationsLock.Write())
			{
				// Remove both tests for the address and deletes it, so a missing address is traced
				// as an error and raises no event.
				if (!_labelAssociations.Remove(e.Item))
				{
					// There was an inconsistency that shouldn't happen when listening
					// to a live service. e.g. User deregisters a Tag that was never
					// registered.
					tracer.TraceEvent(TraceEventType.Error, 0,
						String.Format("Attempting to de-register association with address {0} that doesn't exist.", e.Item));
					return;
				}
			}

			// Synthesise the default-constructed (unregistered) label id as the new id.
			OnLabelAssociationDeregistered(new LabelAssociation(e.Item, 0));

			tracer.TraceEvent(TraceEventType.Verbose, 0,
				"De-registered LabelAssociation");
		}

		/// <summary>
		/// Called only from SyncCacheWithService while the write lock is held. Add throws on a
		/// duplicate address.
		/// </summary>
		private void CreateLabelAssociation(LabelAssociation labelAssociation)
		{
			_labelAssociations.Add(labelAssociation.Address, labelAssociation.LabelId);
		}

		#endregion
	}
}
