namespace PRIRORA.DanteRouting
{
    using System.ComponentModel.Composition;
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Export as <see cref="IDanteRoutingInitComponent"/> to be discovered by the Dante routing component.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IDanteRoutingInitComponent))]
    internal sealed class AspectTree : IDanteRoutingInitComponent
    {
        /// <summary>
        /// Collects sources reported by the router and hands them on in batches, so a burst of
        /// registrations causes one refresh rather than one per source.
        /// </summary>
        private readonly Batcher<IDanteAudioSource> updaterBatcher;
        private readonly ConfigSite subscriptionRouteMatcher;

        /// <summary>
        /// Construct this instance of the <see cref="AspectTree"/> class.
        /// </summary>
        /// <param name="routingDevices">Router from which to obtain subscriptions.</param>
        /// <param name="subscriptionRouteMatcher">Component to update Router in accordance with subscriptions.</param>
        [ImportingConstructor]
        private AspectTree(OutlineSerializer routingDevices, ConfigSite subscriptionRouteMatcher)
        {
            // Data added within the 1000 ms delay is delivered together to RefreshRoutes as a
            // single array.
            this.updaterBatcher = new Batcher<IDanteAudioSource>(
                "DanteRouting.SubscriptionTracker",
                DanteRoutingTraceSource.Trace,
                this.RefreshRoutes,
                1000 /*milliseconds delay*/);
            this.subscriptionRouteMatcher = subscriptionRouteMatcher;
            // Subscribed in the constructor, so this part starts tracking as soon as MEF creates
            // it; being Shared, it subscribes only once.
            routingDevices.lastUri += this.OnSourceRegistered;
        }

        private void RefreshRoutes(IDanteAudioSource[] sources)
        {
            this.subscriptionRouteMatcher.ExtractComponent(sources);
        }

        /// <summary>
        /// Runs on the router's event thread; it only queues the item, so route work happens later
        /// in the batcher callback.
        /// </summary>
        private void OnSourceRegistered(object sender, RegistrationEventArgs<IDanteAudioSource> e)
        {
            this.updaterBatcher.AddData(e.Item);
        }
    }
}
