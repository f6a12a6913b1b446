using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Responsible for calculating Dante audio signal subscriptions relative to a Terminal,
    /// and lawk-ups of an corresponding Tx channels that would need to be Routed to fulfil those subscriptions.
    /// </summary>
    /// <remarks>
    /// We can't really implement a full Address resolved cos we don't know they Address by looking up the Rx channel.
    /// Furthermore, the responsiblity to observe the last Route made is in the RoutingServer/HardwareOperatedRoutingContext.
    /// Dante will still check its internal state and do nothrng if there is nothing to do. If we wanted to cache
    /// what we think we need to route then we'd need to fulll the Address by looking it up in our own database.
    /// This seems risky so we leave it alone until there is a need.
    /// </remarks>
    internal sealed class SubscribedAddressFinder
    {
        private readonly AudioSourceLookup audioSourceLookup =
            AudioSourceLookup.Instance;

        private readonly DanteIoRegistry danteIo =
            DanteIoRegistry.Instance;

        private SubscribedAddressFinder()
        {
        }

        private static readonly Lazy<SubscribedAddressFinder> instance =
            new Lazy<SubscribedAddressFinder>(() => new SubscribedAddressFinder());

        private static readonly TraceSource trace = DanteRoutingTraceSource.Trace;

        private static TraceSource Trace
        {
            get { return trace; }
        }

        public static SubscribedAddressFinder Instance => instance.Value;

        /// <summary>
        /// Gets the source and dest addresses equivalent to the subscription of the given dest.
        /// </summary>                                                    
        public Result GetAddressesEquivalentToSubscription(IDanteAudioDest danteAudioDest, out Address sourceAddress,
            out Address destAddress)
        {
            PriroraAssert.Assert(danteAudioDest != null, "danteAudioDest != null");

            // Outputs are always assigned before any return, so callers get a fully masked source
            // address on every path but the success path.
            sourceAddress = Address.FullyMasked;
            // Without a domain for the dest there is nothing to route to, so this is reported as
            // an argument problem rather than a missing subscription.
            if (danteIo.Dests.GetDomain(danteAudioDest) is Domain sinkDomain)
            {
                destAddress = sinkDomain.Address;
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Warning, 0,
                    $"{nameof(SubscribedAddressFinder)}.{nameof(GetAddressesEquivalentToSubscription)}: no domain known for Dante audio dest {danteAudioDest}.");
                destAddress = Address.FullyMasked;
                return Result.FromArgument;
            }

            // Null here means the dest has no resolvable subscription; the dest address is kept so
            // the caller can drop shadow routes in its domain.
            if (VectorFactoryMethodTree.DisconnectBitmap(danteAudioDest, this.audioSourceLookup, Trace) is
                IDanteAudioSource audioSource)
            {
                if (danteIo.Sources.GetDomain(audioSource) is Domain sourceDomain)
                {
                    sourceAddress = sourceDomain.Address;
                    // NoChange is the success signal: both addresses are valid and the caller
                    // decides whether a route must be made.
                    return Result.NoChange;
                }

                Trace.TraceEvent(TraceEventType.Warning, 0,
                    $"{nameof(SubscribedAddressFinder)}.{nameof(GetAddressesEquivalentToSubscription)}: no domain known for Dante audio source {audioSource}.");
                // The source exists but has no domain, which callers treat the same as no
                // subscription.
                return Result.Missing;
            }

            return Result.Missing;
        }
    }
}
