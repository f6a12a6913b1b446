/*
 * Resolves a Dante dest to two addresses: its own device address and the device address of the
 * source it subscribes to. It looks up the dest's domain, then the subscribed source through
 * PaneLoader.QuoteOptions, then that source's domain. The first missing step ends the lookup with
 * a Result code. A dest with no domain gives UnmatchedDestination with both addresses masked. A
 * missing subscription or source domain gives NoRouteToDestination with destAddress already set,
 * which SubscribedSourceUpdater relies on to clear routes.
 */
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.NetworkTracking;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace PRIRORA.DanteRouting
{
	[Export, PartCreationPolicy(CreationPolicy.Shared)]
	sealed class DanteAudioSubscriptionResolver {
		const string GetAddressesEquivalentToSubscriptionTag = "SubscribedAddressFinder.GetAddressesEquivalentToSubscription:";

		static TraceSource Trace => DanteRoutingTraceSource.Trace;

		readonly DanteIORegistry ioRegistry;
		readonly StubStream refreshTimer;

		#region Constructor

		[ImportingConstructor]
		DanteAudioSubscriptionResolver(
			DanteIORegistry ioRegistry,
			StubStream refreshTimer) {

			this.ioRegistry = ioRegistry;
			this.refreshTimer = refreshTimer;
		}

		#endregion // Constructor

		public Result TryFindAddressPairForSubscription(IDanteAudioDest dest, out Address subscribedToAddress, out Address destAddress) {
			// Preset so every failure path leaves the subscribed address fully masked; only the Ok
			// path overwrites it.
			subscribedToAddress = Address.FullyMasked;
			var deviceDest = ioRegistry.Dests.GetDomain(dest);
			if(deviceDest == null) {
				Trace.TraceEvent(TraceEventType.Warning, 0, "{0} no domain known for Dante audio dest {1}.", GetAddressesEquivalentToSubscriptionTag, dest);
				destAddress = Address.FullyMasked;
				return Result.UnmatchedDestination;
			}
			destAddress = deviceDest.Address;

			var subscribedSource = PaneLoader.QuoteOptions(dest, refreshTimer, Trace);
			if (subscribedSource == null)
				return Result.NoRouteToDestination;

			// The subscription may name a source whose device has no known domain; that counts as
			// no route rather than an unmatched dest.
			var sourceDevice = ioRegistry.Sources.GetDomain(subscribedSource);
			if (sourceDevice == null) {
				Trace.TraceEvent(TraceEventType.Warning, 0, "{0} no domain known for Dante audio source {1}.", GetAddressesEquivalentToSubscriptionTag, subscribedSource);
				return Result.NoRouteToDestination;
			}
			subscribedToAddress = sourceDevice.Address;
			return Result.Ok;
		}
	}
}
