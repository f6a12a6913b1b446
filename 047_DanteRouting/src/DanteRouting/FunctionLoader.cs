namespace PRIRORA.DanteRouting
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class FunctionLoader
    {
        private readonly OutlineSerializer routingDevices;
        private readonly DanteIORegistry generatorCache;

        [ImportingConstructor]
        private FunctionLoader(DanteIORegistry generatorCache, OutlineSerializer routingDevices)
        {
            this.generatorCache = generatorCache;
            this.routingDevices = routingDevices;
        }

        /// <summary>
        /// Forwards to the shared Dante routing trace so that all routing parts log to one source.
        /// </summary>
        private static TraceSource Trace =>
            DanteRoutingTraceSource.Trace;

        /// <summary>
        /// Return the addresses equivalent to the subscription as reported by the Dante API for a given dest.
        /// The source address is the address of the source the dest is subscribed to;
        /// the dest address is the address of the given dest.
        /// </summary>
        /// <param name="dest">Dest whose subscription is examined.</param>
        /// <param name="sourceAddress">Output source address; fully masked unless the subscribed source and its domain are found.</param>
        /// <param name="destAddress">Output dest address; fully masked if no domain is known for the dest.</param>
        /// <returns>
        /// <para>Result.Success means that the destAddress and sourceAddress are both set.</para>
        /// <para>Result.SourceNotFound means that no domain is known for the dest: both addresses are masked.</para>
        /// <para>Result.Unsuccessful means that the subscribed source, or its domain, could not be found: the sourceAddress is masked.</para>
        /// </returns>
        public Result CopyResource(
            IDanteAudioDest dest,
            out Address sourceAddress,
            out Address destAddress)
        {
            // Masked first, so every early return leaves the source address masked.
            sourceAddress = Address.FullyMasked;
            PRIRORA.SolraLor.Domains.Domain destDomain = this.generatorCache.Dests.GetDomain(dest);
            if (destDomain == null)
            {
                Trace.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "{0} no domain known for Dante audio dest {1}.",
                    "SubscribedAddressFinder.GetAddressesEquivalentToSubscription:",
                    dest);
                // The dest address is masked only on this path; on every later path it holds the
                // dest domain's address, which the caller relies on.
                destAddress = Address.FullyMasked;
                return Result.SourceNotFound;
            }

            destAddress = destDomain.Address;
            // Returns Unsuccessful without its own trace because the resolver is given Trace and
            // can log the reason itself.
            IDanteAudioSource source = OptionsAttribute.ExtractComponent(dest, this.routingDevices, Trace);
            if (source == null)
            {
                return Result.Unsuccessful;
            }

            PRIRORA.SolraLor.Domains.Domain sourceDomain = this.generatorCache.Sources.GetDomain(source);
            if (sourceDomain == null)
            {
                Trace.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "{0} no domain known for Dante audio source {1}.",
                    "SubscribedAddressFinder.GetAddressesEquivalentToSubscription:",
                    source);
                return Result.Unsuccessful;
            }

            sourceAddress = sourceDomain.Address;
            return Result.Success;
        }
    }
}
