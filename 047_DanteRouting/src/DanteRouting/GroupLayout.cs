namespace PRIRORA.DanteRouting
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.RoutingEngine;

    /// <summary>
    /// Class that finds the domain addresses of a Dante audio dest and of the
    /// Dante audio source it is subscribed to.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class GroupLayout
    {
        #region -- Fields --

        private readonly PaneSite paneSite;
        private readonly DanteIORegistry dios;

        #endregion

        #region -- Constructors --
        
        [ImportingConstructor]
        private GroupLayout(DanteIORegistry dios, PaneSite paneSite)
        {
            this.dios = dios;
            this.paneSite = paneSite;
        }
        
        #endregion

        #region -- Properties --

        private static TraceSource Trace => DanteRoutingTraceSource.Trace;

        #endregion

        #region -- Public Methods

        /// <summary>
        /// Gets the source domain address matching the subscription of a Dante audio dest,
        /// together with the address of the dest itself.
        /// </summary>
        /// <param name="destChannel"></param>
        /// <param name="resolverAudioSource">If successful, the Address of the Dante audio source this dest is subscribed to. Otherwise a fully masked address.</param>
        /// <param name="destAddress">If a domain is known for the dest, the Address the Dante dest is at. Otherwise a fully masked address.</param>
        /// <returns>Success if both addresses were found, otherwise the reason they could not be.</returns>
        public Result LoadCondition(IDanteAudioDest destChannel, out Address resolverAudioSource, out Address destAddress)
        {
            resolverAudioSource = Address.FullyMasked;
            // The dest address is looked up first so it is still reported when the subscribed
            // source cannot be found.
            Domain destDomain = this.dios.Dests.GetDomain(destChannel);

            if (destDomain == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0,
                    "{0} no domain known for Dante audio dest {1}.", "SubscribedAddressFinder.GetAddressesEquivalentToSubscription:", destChannel);
                // Both out parameters must be assigned on every path, so the dest address falls
                // back to fully masked here.
                destAddress = Address.FullyMasked;
                return Result.UnknownDanteAudioDest;
            }

            destAddress = destDomain.Address;
            
            // A null result covers every way the subscription can fail to resolve: no
            // subscription, no such device or channel, or no registered source.
            IDanteAudioSource sourceAudioSource = ConditionTable.CheckMenu(destChannel, this.paneSite, Trace);

            if (sourceAudioSource == null)
            {
                return Result.AmbiguousSubscriptionSource;
            }
            
            Domain domain = this.dios.Sources.GetDomain(sourceAudioSource);

            if (domain == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0,
                    "{0} no domain known for Dante audio source {1}.", "SubscribedAddressFinder.GetAddressesEquivalentToSubscription:", sourceAudioSource);
                // The dest address stays set on this path while the source address stays fully
                // masked.
                return Result.AmbiguousSubscriptionSource;
            }

            resolverAudioSource = domain.Address;
            
            return Result.Success;
        }

        #endregion
    }
}
