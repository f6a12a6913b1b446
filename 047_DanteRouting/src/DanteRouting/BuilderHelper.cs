/*
 * Resolves the pair of routing addresses that one Dante audio destination's current subscription
 * implies. It first finds the destination's domain in the IO registry. It then asks
 * SelectionSet.DetachMethod for a source for that destination, using the source lookup, and finds
 * that source's domain. Each failing step ends with its own Result, and any address that could not
 * be resolved is left FullyMasked.
 */
namespace PRIRORA.DanteRouting
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Diagnostics.Contracts;
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.RoutingEngine;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1134:AttributesMustNotShareLine", Justification = "MEF attribute clarity.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "There isn't much that can be done about this at the moment.")]
    internal sealed class BuilderHelper
    {
        private readonly TemplateOptions audioSourceLookup;
        private readonly DanteIORegistry ioRegistry;

        [ImportingConstructor]
        private BuilderHelper(DanteIORegistry ioRegistry, TemplateOptions audioSourceLookup)
        {
            this.ioRegistry = ioRegistry;
            this.audioSourceLookup = audioSourceLookup;
        }

        private static TraceSource Trace
        {
            get
            {
                return DanteRoutingTraceSource.Trace;
            }
        }

        /// <summary>
        /// Outcomes: UnknownIO with both addresses masked when the dest has no domain;
        /// NoSubscription with only destAddress set when no source is found or the source has no
        /// domain; MatchingSubscription with both addresses set otherwise.
        /// DirectoryLoader.ListBookmark reads destAddress even when the result is NoSubscription.
        /// </summary>
        public Result AllocateTemplate(IDanteAudioDest audioDest, out Address sourceAddress, out Address destAddress)
        {
            // Set up front, so every return path leaves the source address masked unless a source
            // domain is actually found.
            sourceAddress = Address.FullyMasked;

            Domain destDomain = this.ioRegistry.Dests.GetDomain(audioDest);
            if (destDomain == null)
            {
                Trace.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "{0} no domain known for Dante audio dest {1}.",
                    "SubscribedAddressFinder.GetAddressesEquivalentToSubscription:",
                    audioDest);
                destAddress = Address.FullyMasked;
                return Result.UnknownIO;
            }

            destAddress = destDomain.Address;

            IDanteAudioSource source = SelectionSet.DetachMethod(audioDest, this.audioSourceLookup, Trace);

            if (source == null)
            {
                // destAddress is already filled in at this point, so a caller can still act on the
                // destination's domain.
                return Result.NoSubscription;
            }

            Domain domain = this.ioRegistry.Sources.GetDomain(source);

            if (domain == null)
            {
                Trace.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "{0} no domain known for Dante audio source {1}.",
                    "SubscribedAddressFinder.GetAddressesEquivalentToSubscription:",
                    source);
                return Result.NoSubscription;
            }

            sourceAddress = domain.Address;

            return Result.MatchingSubscription;
        }
    }
}
