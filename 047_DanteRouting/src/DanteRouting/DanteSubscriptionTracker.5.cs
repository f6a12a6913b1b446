/*
 * DanteSubscriptionTracker keeps a map from each Rx channel to the Dante dest that currently holds
 * it. The map is fed by the registry's dest registration and deregistration events, which the
 * importing constructor subscribes to. After each map update it raises its own
 * DestMonitoringStarted or DestMonitoringStopped event with the dest. GetDanteAudioDest answers
 * lookups from the same map, and every read and write of the map happens under a lock on the
 * dictionary itself. It is a shared MEF part, so importers share one instance and one map.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using SolteRen.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.DanteRouting
{
	using DanteRegistry = DanteIORegistry;

	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class DanteSubscriptionTracker
	{
		public event EventHandler<RegistrationEventArgs<IDanteAudioDest>> DestMonitoringStarted;
		public event EventHandler<RegistrationEventArgs<IDanteAudioDest>> DestMonitoringStopped;

		/// <summary>
		/// The dictionary doubles as the lock object for every access to it in this class.
		/// </summary>
		private readonly Dictionary<RxChannel, IDanteAudioDest> destsByChannel =
			new Dictionary<RxChannel, IDanteAudioDest>();

		[ImportingConstructor]
		private DanteSubscriptionTracker([Import] DanteRegistry registry)
		{
			registry.Dests.ItemRegistered += OnDestRegistered;
			registry.Dests.ItemDeregistered += OnDestDeregistered;
		}

		/// <summary>
		/// Query that discovers the Dante Dest associated with the specified Rx channel.
		/// </summary>
		public IDanteAudioDest GetDanteAudioDest(RxChannel rxChannel)
		{
			// The lock is held only for the lookup, so the miss trace below runs without it.
			lock (destsByChannel)
			{
				IDanteAudioDest danteAudioDest;
				if (destsByChannel.TryGetValue(rxChannel, out danteAudioDest))
					return danteAudioDest;
			}
			// A trace is written only when no dest is mapped, and null is then returned to the
			// caller.
			Trace.TraceEvent(
				System.Diagnostics.TraceEventType.Information,
				0,
				"DanteSubscriptionTracker.GetDanteAudioDest: no domain known for dest {0}",
				rxChannel);
			return null;
		}

		/// <summary>
		/// Start monitoring the specified dest.
		/// </summary>
		private void StartMonitoringDanteDestSubscriptions(IDanteAudioDest dest)
		{
			var rxChannel = dest.RxChannel;

			Trace.TraceEvent(
				System.Diagnostics.TraceEventType.Information,
				0,
				"DanteSubscriptionTracker.StartMonitoringDanteDestSubscriptions({0})",
				dest);

			// The indexer overwrites, so when a second dest registers the same channel it replaces
			// the first in the map.
			lock (destsByChannel)
				destsByChannel[rxChannel] = dest;
			// The event is raised after the lock is released, so handlers never run while holding
			// the map lock.
			OnDestMonitoringStarted(
				new RegistrationEventArgs<IDanteAudioDest>(
					dest));
		}

		private void StopMonitoringDanteDestSubscriptions(IDanteAudioDest dest)
		{
			var rxChannel = dest.RxChannel;

			// The entry is removed only while this dest still holds the channel, so a dest that has
			// since taken the channel keeps its entry.
			lock (destsByChannel)
			{
				IDanteAudioDest current;
				if (destsByChannel.TryGetValue(rxChannel, out current) && Equals(current, dest))
					destsByChannel.Remove(rxChannel);
			}
			// The stopped event is raised even when the entry was left in place because another
			// dest now holds the channel.
			OnDestMonitoringStopped(
				new RegistrationEventArgs<IDanteAudioDest>(
					dest));
		}

		private void OnDestMonitoringStarted(RegistrationEventArgs<IDanteAudioDest> args)
		{
			// The delegate is copied to a local first, so a handler that unsubscribes between the
			// null check and the call cannot cause a null invocation.
			var tmp = DestMonitoringStarted;
			if (tmp != null)
				tmp(this, args);
		}

		private void OnDestMonitoringStopped(RegistrationEventArgs<IDanteAudioDest> args)
		{
			var tmp = DestMonitoringStopped;
			if (tmp != null)
				tmp(this, args);
		}

		/// <summary>
		/// Start monitoring a newly registered dest.
		/// </summary>
		private void OnDestRegistered(object sender, RegistrationEventArgs<AddressedRoutable<IDanteAudioDest>> args)
		{
			// The registry wraps each dest in an AddressedRoutable, and only the inner dest is
			// tracked.
			StartMonitoringDanteDestSubscriptions(args.Item.Routable);
		}

		/// <summary>
		/// Stop monitoring a deregistered dest.
		/// </summary>
		private void OnDestDeregistered(object sender, RegistrationEventArgs<AddressedRoutable<IDanteAudioDest>> args)
		{
			StopMonitoringDanteDestSubscriptions(args.Item.Routable);
		}

		private System.Diagnostics.TraceSource Trace
		{
			get { return DanteRoutingTraceSource.Trace; }
		}
	}
}
