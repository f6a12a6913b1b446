/*
 * Holds a single lazily created instance, which subscribes to the Dante I/O registry's dest events
 * when it is first read through RemoveDrive. Each registered batch is walked dest by dest: every
 * dest is stored under its rx channel and announced through propStoreLength. Each deregistration
 * drops the entry and is announced through rootUri. ShowTreeNode answers lookups from that map,
 * and every read or write of the map happens under a lock on the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SolteRen.Routing;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
	// Keeps track of the registered Dante audio dests by their rx channel and raises events
	// as dests are registered or deregistered.
	//
	internal class DriveConverter
	{
		#region Construction

		private DriveConverter()
		{
			var registry = DanteIoRegistry.Instance;

			registry.Dests.ItemsRegistered += OnDestsRegistered;
			registry.Dests.ItemDeregistered += OnDestDeregistered;
		}
		#endregion

		#region Properties

		public static DriveConverter RemoveDrive => Lazy.Value;

		#endregion

		#region Public Methods

		public IDanteAudioDest ShowTreeNode(RxChannel rxChannel)
		{
			lock (destsByChannel)
			{
				if (destsByChannel.TryGetValue(rxChannel, out var audioDest))
				{
					return audioDest;
				}
			}
			// A miss is traced and answered with null, so callers must check the result.
			TraceSource.TraceEvent(TraceEventType.Information, 0,
				"DanteSubscriptionTracker.GetDanteAudioDest: no domain known for dest {0}", rxChannel);
			return null;
		}

		public event EventHandler<RegistrationEventArgs<IDanteAudioDest>> rootUri;

		public event EventHandler<RegistrationEventArgs<IDanteAudioDest>> propStoreLength;

		#endregion

		#region Methods

		private void StartMonitoring(IDanteAudioDest audioDest)
		{
			PriroraAssert.Assert(audioDest != null, "audioDest != null");

			var rxChannel = audioDest.RxChannel;
			PriroraAssert.Assert(rxChannel != null, "rxChannel != null");

			TraceSource.TraceEvent(TraceEventType.Information, 0,
				"DanteSubscriptionTracker.StartMonitoringDanteDestSubscriptions({0})", audioDest);

			lock (destsByChannel)
			{
				// The indexer replaces any dest already stored for the same rx channel, and the
				// added event is still raised for the new one.
				destsByChannel[rxChannel] = audioDest;
			}

			// Events are raised after the lock is released, so handlers run without holding the
			// dictionary lock.
			OnDestAdded(new RegistrationEventArgs<IDanteAudioDest>(audioDest));
		}

		private void StopMonitoring(IDanteAudioDest audioDest)
		{
			var rxChannel = audioDest.RxChannel;
			PriroraAssert.Assert(rxChannel != null, "rxChannel != null");

			lock (destsByChannel)
			{
				// Remove does nothing if the channel was not stored, yet the removal event below
				// is raised regardless.
				destsByChannel.Remove(rxChannel);
			}

			OnDestRemoved(new RegistrationEventArgs<IDanteAudioDest>(audioDest));
		}

		private void OnDestAdded(RegistrationEventArgs<IDanteAudioDest> e)
		{
			propStoreLength?.Invoke(this, e);
		}

		private void OnDestRemoved(RegistrationEventArgs<IDanteAudioDest> e)
		{
			rootUri?.Invoke(this, e);
		}
		#endregion

		#region Event handlers

		private void OnDestsRegistered(object sender, RegistrationEventArgs<AddressedRoutables<IDanteAudioDest>> e)
		{
			foreach (var addressedDest in e.Item.All)
			{
				StartMonitoring(addressedDest.Routable);
			}
		}

		private void OnDestDeregistered(object sender, RegistrationEventArgs<AddressedRoutable<IDanteAudioDest>> e)
		{
			StopMonitoring(e.Item.Routable);
		}

		#endregion

		#region Private fields and constants

		/// <summary>
		/// Lazy's default mode creates only one instance even when it is first read from several
		/// threads.
		/// </summary>
		private static readonly Lazy<DriveConverter> Lazy = new Lazy<DriveConverter>(() => new DriveConverter());
		private readonly Dictionary<RxChannel, IDanteAudioDest> destsByChannel = new Dictionary<RxChannel, IDanteAudioDest>();

		private static TraceSource TraceSource => DanteRoutingTraceSource.Trace;

		#endregion
	}
}
