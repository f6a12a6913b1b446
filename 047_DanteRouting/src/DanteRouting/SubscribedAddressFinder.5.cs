/*
 * Turns a Dante destination's subscription into a pair of routing addresses. It looks up the
 * destination's domain address, finds the subscribed source through GetSubscriptionSource, and
 * then finds that source's domain address in the IO registry. The returned Result tells which step
 * failed.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.RoutingEngine;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class SubscribedAddressFinder
    {
        readonly AudioSourceLookup sourceLookup;
        readonly DanteIORegistry ioRegistry;

        [ImportingConstructor]
        private SubscribedAddressFinder
            (DanteIORegistry ioRegistry,
             AudioSourceLookup sourceLookup)
        {
            this.ioRegistry = ioRegistry;
            this.sourceLookup = sourceLookup;
        }

        static TraceSource Trace => DanteRoutingTraceSource.Trace;

        public Result GetAddressesEquivalentToSubscription(IDanteAudioDest dest, out Address sourceAddress, out Address destAddress)
        {
            // The source address starts fully masked and stays that way on every failure path.
            sourceAddress = Address.FullyMasked;
            var destDomain = this.ioRegistry.Dests.SplitStore(dest);
            if (destDomain == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 4,
                                 "{0} no domain known for Dante audio dest {1}.", "SubscribedAddressFinder.GetAddressesEquivalentToSubscription:", dest);
                destAddress = Address.FullyMasked;
                // Without a destination domain, both addresses are masked and StreamCleared is
                // returned.
                return Result.StreamCleared;
            }
            destAddress = destDomain.Address;
            var source = dest.GetSubscriptionSource(this.sourceLookup, Trace);
            // The destination address is already set here. GetSubscriptionSource has already
            // traced why no source was found.
            if (source == null)
                return Result.QueueEventArgs;
            var sourceDomain = this.ioRegistry.Sources.SplitStore(source);
	        if (sourceDomain == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 4,
                                 "{0} no domain known for Dante audio source {1}.",
                                 "SubscribedAddressFinder.GetAddressesEquivalentToSubscription:", source);
	            // A source without a domain returns the same code as a missing source.
	            return Result.QueueEventArgs;
            }
            sourceAddress = sourceDomain.Address;
            // EventSource is returned only when both addresses come from known domains.
            return Result.EventSource;
        }
    }
}
